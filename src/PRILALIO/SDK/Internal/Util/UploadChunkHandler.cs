/*
 * Reports upload progress to a transfer status while chunks are sent. Initialize marks it ongoing
 * and starts it, each chunk adds its size to the processed bytes, and Done marks it successful.
 * With no transfer status every step does nothing.
 */
using System.IO;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Network;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Util
{
    internal class UploadChunkHandler : ChunkHandler
    {
        public UploadChunkHandler(ITransferStatus transfer, int bufSize, Stream fileStream, string fileAbsolutePath) : base(transfer, bufSize, fileStream, fileAbsolutePath)
        {
        }

        public override void Initialize()
        {
            if (TransferStatus == null)
            {
                return;
            }
            (TransferStatus as TransferStatus).State = ETransferState.Ongoing;
            (TransferStatus as TransferStatus).Start();
        }

        public override bool HandleBytes(byte[] chunk, int size)
        {
            // Negative sizes count as zero so the cast to ulong cannot wrap. The method always
            // returns true.
            if (TransferStatus != null)
            {
                (TransferStatus as TransferStatus).AddToProcessedBytes((ulong) (size < 0 ? 0 : size));
            }

            return true;
        }

        public override void Done()
        {
            if (TransferStatus != null)
            {
                (TransferStatus as TransferStatus).State = ETransferState.Successful;
            }
        }
    }
}
