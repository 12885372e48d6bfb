using PRILALIO.SDK.Internal.Enums;

namespace PRILALIO.SDK.Internal.Util
{
    internal class FileIOStatus
    {
        /// <summary>
        /// Indicates the success of the IO operation. If unsuccessful, an error code is available.
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Holds a value only when Success is false; otherwise it carries no meaning for the
        /// caller.
        /// </summary>
        public DiskIOError ErrorCode { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Generic type acting as a return container. 
    /// If your method was called Update(), then Status contains Update.Success and Update.ErrorCode; Result is a T return object.
    /// </summary>
    internal class OperationResult<T>
    {
        /// <summary>
        /// Check Status.Success before reading Result, which may be unset on failure.
        /// </summary>
        public FileIOStatus Status { get; set; }
        public T Result { get; set; }
    }
}
