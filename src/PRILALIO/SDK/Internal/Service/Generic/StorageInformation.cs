using PRILALIO.SDK.Contracts.Service.Generic;

namespace PRILALIO.SDK.Internal.Service.Generic
{
    /// <summary>
    /// Holds a storage size snapshot in bytes; both values are plain settable longs, so nothing
    /// here keeps free bytes at or below total.
    /// </summary>
    internal class StorageInformation : IStorageInformation
    {
        /// <summary>
        /// Available free bytes.
        /// </summary>
        public long AvailableFreeBytes { get; set; }

        /// <summary>
        /// Total bytes.
        /// </summary>
        public long TotalBytes { get; set; }
    }
}
