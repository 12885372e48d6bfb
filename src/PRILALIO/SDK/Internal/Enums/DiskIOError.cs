/*
 * Categories of disk failure, ranging from generic I/O errors to space, permission and file-size
 * limits.
 */
namespace PRILALIO.SDK.Internal.Enums
{
    public enum DiskIOError
    {
        IOError,
        OutOfSpace,
        NotAllowed,
        FileNotFound,
        Error,
        MaximumFileSizeReached
    }
}
