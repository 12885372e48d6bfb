/*
 * Adapts Unity's scripted download handler to a chunk handler. The constructor initializes it,
 * each received block goes to it, its transfer status supplies progress, and completion calls
 * Done.
 */
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Network.Models;
using System;
using UnityEngine.Networking;

namespace PRILALIO.SDK.Network.Unity
{
    internal class PRILALIODownloadHandler : DownloadHandlerScript
    {
        IChunkHandler ChunkHandler;

        public PRILALIODownloadHandler(IChunkHandler chunkHandler) : base()
        {
            ChunkHandler = chunkHandler;
            ChunkHandler.Initialize();
        }

        protected override void CompleteContent()
        {
            ChunkHandler.Done();
        }

        protected override float GetProgress()
        {
            return ChunkHandler.TransferStatus.Progress;
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            // The chunk handler's return value goes straight back to Unity, where false stops the
            // download.
            return ChunkHandler.HandleBytes(data, dataLength);
        }

        protected override void ReceiveContentLengthHeader(ulong contentLength)
        {
            // The size is recorded only when the status is the concrete TransferStatus type; any
            // other implementation gets just the base call.
            base.ReceiveContentLengthHeader(contentLength);
            (ChunkHandler.TransferStatus as TransferStatus)?.SetSize(contentLength);
        }
    }
}
