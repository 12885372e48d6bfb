/*
 * Exposes a transfer status as a sub-progress chunk, reading Max and Current from the status on
 * every access, so recorded increments have no effect.
 */
using PRILALIO.SDK.Contracts.Network;

namespace PRILALIO.SDK.Internal.Util.Progress
{
    internal class TransferStatusToSubProgressChunk: ISubProgressChunk
    {
        private readonly ITransferStatus _transferStatus;

        public TransferStatusToSubProgressChunk(ITransferStatus transferStatus)
        {
            _transferStatus = transferStatus;
        }

        public ulong Max => _transferStatus.Size;
        /// <summary>
        /// Current is Progress times Size, truncated toward zero; for example, 0.25 and 400 give
        /// 100.
        /// </summary>
        public ulong Current => (ulong)(_transferStatus.Progress * _transferStatus.Size);

        public void RecordProgress(ulong increment)
        {
        }
    }
}
