/*
 * Event contract that carries the ITransferStatus of one upload or download transfer.
 */
using PRILALIO.SDK.Contracts.Events;
using PRILALIO.SDK.Contracts.Network;

namespace PRILALIO.SDK.Contracts.Events.Download
{
    public interface ITransferStatusUpdated : IEventBase
    {
        ITransferStatus TransferStatus { get; }
    }
}
