/*
 * Kinds of step a patch can contain, with Unknown as the zero default.
 */
namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    internal enum PatchOperationType
    {
        Unknown,
        Delete,
        New,
        Patch,
        CreateDirectory,
        Symlink,
        UpdateFlags
    }
}
