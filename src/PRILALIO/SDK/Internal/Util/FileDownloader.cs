/*
 * Downloads a URL into a local file and reports the outcome as a Result instead of throwing. After
 * validating the URL it takes the per-path writer lock, links the caller's token with a registered
 * download token and opens a write stream. It then sends a request whose DownloadChunkHandler
 * writes the body and updates the transfer status. Status 200 means success, other responses
 * become a Result through the response parser, and exceptions map to disk or file errors. The
 * finally block disposes any native handle left by the Windows disk layer, then releases the lock
 * and the registered token.
 */
using System;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Enums;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Util
{
    internal class FileDownloader : IFileDownloader
    {
        private readonly IRequestBuilderAndResponseParserFactory _requestBuilderAndResponseParserFactory;
        private readonly IFileIO _fileIo;
        private readonly FileLocks _fileLocks;
        private readonly ICancellationTokenRegister _cancellationTokenRegister;
        private readonly IInternalEventHub _internalEventHub;
        private readonly ILogger _logger;
        /// <summary>
        /// Buffer size for each DownloadChunkHandler: 32 KiB unless given.
        /// </summary>
        private readonly int _chunkSize;
        
        public FileDownloader(IRequestBuilderAndResponseParserFactory requestBuilderAndResponseParserFactory, 
            IFileIO fileIo, FileLocks fileLocks, ICancellationTokenRegister cancellationTokenRegister, 
            IInternalEventHub internalEventHub = null, ILogger logger = null, int chunkSize = 1024*32)
        {
            _requestBuilderAndResponseParserFactory = requestBuilderAndResponseParserFactory;
            _fileIo = fileIo;
            _fileLocks = fileLocks;
            _cancellationTokenRegister = cancellationTokenRegister;
            _internalEventHub = internalEventHub;
            _logger = logger;
            _chunkSize = chunkSize;
        }
        
        public async Task<Result> PerformDownload(string remoteUrl, string localAbsolutePath,
            Network.Models.TransferStatus downloadTransfer = null,
            FlowData flowData = null, bool doNotSetTransferStateToSuccessful = false, 
            CancellationToken cancellationToken = default)
        {
            FlowData fd = new FlowData(flowData);
            _logger?.Log($"{nameof(FileDownloader)}.{nameof(PerformDownload)}", LogLevel.L0_Info, fd);

            // A relative or malformed URL fails before any lock or file is touched, marking the
            // transfer Failed without publishing an event.
            if (!Uri.IsWellFormedUriString(remoteUrl, UriKind.Absolute) || string.IsNullOrWhiteSpace(remoteUrl))
            {
                if (downloadTransfer != null)
                {
                    downloadTransfer.State = ETransferState.Failed;
                }

                return new Result
                {
                    Success = false,
                    Error = new Error(InvalidNetworkResponse.UnexpectedResponseError,
                        $"Malformed URL for repository path: \"{remoteUrl}\"")
                };
            }
            
            //Acquire a lock to access this file
            AsyncReaderWriterLock readerWriterLock = _fileLocks.FetchLock(localAbsolutePath);
            //We need a writer lock for this file so that we don't have any concurrent reading/writing
            await readerWriterLock.AcquireWriterLock(cancellationToken);
            
            //register pausing and cancel tokens
            CancellationToken registeredCancellationToken = _cancellationTokenRegister.GetToken(CancellationTokenRegistrationType.Download, fd);
            
            // The request stops when either the caller's token or the registered download token is
            // cancelled.
            var linkedCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, registeredCancellationToken).Token;
            
            // The lock is taken before this try, so a cancelled wait for it throws to the caller
            // and never reaches the finally block, leaving no lock to release.
            try
            {
                // _fileIo must be the concrete FileIO, and the using disposes the stream on every
                // exit before the finally block runs.
                using (var fileStream = (_fileIo as FileIO).CreateWriteStream(localAbsolutePath, fd))
                {
                    // The stream is not left open, so the handler itself disposes it in Done after
                    // the final write.
                    var chunkHandler = new DownloadChunkHandler(downloadTransfer, _chunkSize, 
                        fileStream, localAbsolutePath, doNotSetTransferStateToSuccessful,
                        false, _internalEventHub);
                    
                    Response getFileResponse = await _requestBuilderAndResponseParserFactory.CreateRequestBuilder(fd)
                        .SetHostType(HostTypes.HostType.None)
                        .SetPath(remoteUrl)
                        .SetContentType(ContentType.OctetStream)
                        .SetChunkHandler(chunkHandler)
                        .SetCancellationToken(linkedCancellationToken)
                        .Send()
                        .ConfigureAwait(false);

                    // Only exactly 200 counts as success; any other code, including other 2xx
                    // codes, goes through the parser.
                    if (getFileResponse.StatusCode == 200)
                    {
                        return new Result{Success = true};
                    }
                    
                    var parser = _requestBuilderAndResponseParserFactory.CreateResponseParser(getFileResponse, fd, true);
                    return parser.GetResultObject();
                }
            }
            catch (Exception ex)
            {
                _logger?.Log(ex.Message, LogLevel.L3_Error, fd);
                InternalError error = InternalError.FileIOError;
                
                // The default is FileIOError; an IOException becomes DiskFullError only for the
                // two disk-full HRESULTs, and access or security exceptions become
                // DiskPermissionError.
                switch (ex) //translate exception into internal error
                {
                    case IOException ioException:
                        const int HR_ERROR_DISK_FULL = unchecked((int)0x80070070); //-2147024784
                        const int HR_ERROR_HANDLE_DISK_FULL = unchecked((int)0x80070027); //-2147024857

                        var hResult = ioException.HResult;
                        if (hResult == HR_ERROR_HANDLE_DISK_FULL || hResult == HR_ERROR_DISK_FULL)
                        {
                            error = InternalError.DiskFullError;
                        }
                        break;

                    case UnauthorizedAccessException _:
                    case SecurityException _:
                        error = InternalError.DiskPermissionError;
                        break;
                }

                // Exceptions matched by none of the cases above, cancellation among them, end up
                // here as FileIOError with the exception message attached.
                return new Result
                {
                    Success = false,
                    Error = new Error(error, $"Error during downloading {remoteUrl}",
                        ex.Message)
                };
            }
            finally
            {
                //Fully unhook the file handle (if possible) after manually controlling Disposal of the FileStream
                var diskIo = (_fileIo as FileIO).DiskIO;
                // The native handle outlives the FileStream that wrapped it, so it is disposed
                // here and the shared field is cleared, which keeps the file from staying open
                // after the download.
                if (diskIo is DiskIODefaultWindows)
                {
                    var fileHandle = (diskIo as DiskIODefaultWindows).FileHandle;
                    if (fileHandle != null)
                    {
                        fileHandle.Dispose();
                        (diskIo as DiskIODefaultWindows).FileHandle = null;
                    }
                }
                
                // The lock is released only after the handle is closed, so the next reader or
                // writer of this path finds the file free.
                readerWriterLock.ReleaseWriterLock();
                
                //release pausing and cancel tokens
                _cancellationTokenRegister.RemoveToken(registeredCancellationToken);
            }
        }
    }
}
