using PRILALIO.SDK.Contracts.Enums;
using System;

namespace PRILALIO.SDK.Contracts.Network
{
    /// <summary>
    /// Progress snapshot of an upload or download. ProcessedBytes and Size are unsigned byte
    /// counts; Progress is a separate float.
    /// </summary>
    public interface ITransferStatus
    {
        /// <summary>
        /// Type of the transfer (Upload vs Download)
        /// </summary>
        ETransferType Type { get; }
        /// <summary>
        /// Service of the transfer (CloudSave or Mods)
        /// </summary>
        ETransferServiceType ServiceType { get; }
        /// <summary>
        /// The type, service and state values come from enums that are not declared in these files.
        /// </summary>
        ETransferState State { get; }
        string Id { get; }
        ulong ProcessedBytes { get; }
        ulong Size { get; }
        float Progress { get; }
        DateTime StartTime { get; }
    }
}
