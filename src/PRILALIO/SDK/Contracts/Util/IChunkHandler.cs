/*
 * Contract for a handler that is fed a transfer as byte chunks; it exposes the stream and absolute
 * file path it works on, its buffer size, a transfer status and an Exception slot.
 */
using System;
using System.IO;

using PRILALIO.SDK.Contracts.Network;

namespace PRILALIO.SDK.Contracts.Util
{
    public interface IChunkHandler
    {
        ITransferStatus TransferStatus { get; set; }
        int BufferSize { get; }
        Stream Stream { get; }
        string FileAbsolutePath { get; }
        Exception Error { get; }

        void Initialize();
        bool HandleBytes(byte[] chunk, int size);
        void Done();
    }
}
