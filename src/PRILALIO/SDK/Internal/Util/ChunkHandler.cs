namespace PRILALIO.SDK.Internal.Util
{
    using System;
    using System.IO;
    using Contracts.Network;
    using Contracts.Util;

    /// <summary>
    /// This class will be called every time the http client receives a new chunk of byte, and will 
    /// be responsible for handling the reception of that chunk of data (saving in memory or on disk).
    /// </summary>
    internal abstract class ChunkHandler : IChunkHandler
    {
        public abstract void Initialize();
        public abstract bool HandleBytes(byte[] chunk, int size);
        public abstract void Done();

        public ITransferStatus TransferStatus { get; set; }
        public int BufferSize { get; }
        public Stream Stream { get; }
        public string FileAbsolutePath { get; }
        /// <summary>
        /// The setter is protected, so only subclasses can report a failure.
        /// </summary>
        public Exception Error { get; protected set; }

        protected ChunkHandler(ITransferStatus transfer, int bufSize, Stream fileStream, string absolutePath)
        {
            this.TransferStatus = transfer;
            // The buffer size never goes below 32768 bytes. A request of 4096 or a negative value
            // becomes 32768, while 65536 is kept.
            this.BufferSize = bufSize < 32768 ? 32768 : bufSize;
            this.Stream = fileStream;
            this.FileAbsolutePath = absolutePath;
        }
    }
}
