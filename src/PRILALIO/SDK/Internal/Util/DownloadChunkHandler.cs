/*
 * Receives downloaded chunks, gathers them in a buffer of BufferSize bytes and writes them to the
 * stream in larger blocks, publishing a transfer status event after each state or progress change.
 * Initialize must run first, since it allocates the buffer and marks the transfer Ongoing.
 * HandleBytes is then called once per chunk, and Done writes the remainder and marks the transfer
 * Successful unless told not to.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Events.Download;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Util
{
    internal class DownloadChunkHandler : ChunkHandler
    {
        private readonly bool _doNotSetTransferStateToSuccessful;
        private readonly bool _leaveStreamOpen;
        private readonly IInternalEventHub _internalEventHub;
        private int _currentWriteSize;
        private byte[] _writeBuf;
        
        public DownloadChunkHandler(TransferStatus transfer, int bufSize, 
            System.IO.Stream fileStream = null, string fileAbsolutePath = null, bool doNotSetTransferStateToSuccessful = false, 
            bool leaveStreamOpen = false, IInternalEventHub internalEventHub = null) 
            : base(transfer, bufSize, fileStream, fileAbsolutePath)
        {
            _currentWriteSize = 0;
            _doNotSetTransferStateToSuccessful = doNotSetTransferStateToSuccessful;
            _leaveStreamOpen = leaveStreamOpen;
            _internalEventHub = internalEventHub;
        }

        public override void Initialize()
        {
            _writeBuf = new byte[BufferSize];
            
            if (TransferStatus != null)
            {
                (TransferStatus as TransferStatus).State = ETransferState.Ongoing;
                (TransferStatus as TransferStatus).Start();
                PublishTransferStatusUpdateEvent();
            }
        }

        /// <summary>
        /// With BufferSize 32768 and 20000 bytes buffered, a 16000-byte chunk does not fit: the
        /// 20000 bytes are written, and the chunk, being smaller than the buffer, starts the new
        /// buffer. A chunk of 32768 bytes or more is written directly.
        /// </summary>
        public override bool HandleBytes(byte[] chunk, int size)
        {
            try
            {
                if (_currentWriteSize + size <= BufferSize)
                {
                    Buffer.BlockCopy(chunk, 0, _writeBuf, _currentWriteSize, size);
                    _currentWriteSize += size;
                }
                else
                {
                    if (_currentWriteSize > 0)
                    {
                        Stream?.Write(_writeBuf, 0, _currentWriteSize);
                        _currentWriteSize = 0;
                    }

                    if (size >= _writeBuf.Length)
                    {
                        Stream?.Write(chunk, 0, size);
                    }
                    else
                    {
                        Buffer.BlockCopy(chunk, 0, _writeBuf, 0, size);
                        _currentWriteSize = size;
                    }
                }
            }
            catch (Exception e)
            {
                // A write failure marks the transfer Failed, stores the exception in Error and
                // returns false, without adding that chunk to the processed bytes.
                if (TransferStatus != null)
                {
                    (TransferStatus as TransferStatus).State = ETransferState.Failed;
                    PublishTransferStatusUpdateEvent();
                }

                Error = e;
                return false;
            }

            // Progress counts bytes received, not bytes written yet, and a negative size adds
            // zero.
            if (TransferStatus != null)
            {
                (TransferStatus as TransferStatus).AddToProcessedBytes(size < 0 ? 0 : (ulong) size);
                PublishTransferStatusUpdateEvent();
            }

            return true;
        }

        /// <summary>
        /// The buffered remainder is written before the state changes; unless leaveStreamOpen was
        /// set, the stream is disposed right after that final write.
        /// </summary>
        public override void Done()
        {
            if (_currentWriteSize > 0)
            {
                if (Stream != null)
                {
                    Stream.Write(_writeBuf, 0, _currentWriteSize);
                    if (!_leaveStreamOpen)
                    {
                        Stream.Dispose();
                    }
                }
                _currentWriteSize = 0;
            }
            
            // With doNotSetTransferStateToSuccessful set, the state is left as it was, e.g.
            // Ongoing.
            if (TransferStatus != null && !_doNotSetTransferStateToSuccessful)
            {
                (TransferStatus as TransferStatus).State = ETransferState.Successful;
                PublishTransferStatusUpdateEvent();
            }
        }

        private void PublishTransferStatusUpdateEvent()
        {
            // Each event gets a new Guid, and nothing is published when no hub was given.
            _internalEventHub?.Publish(new TransferStatusUpdated
            {
                EventId = Guid.NewGuid(),
                TransferStatus = TransferStatus
            });
        }
    }
}
