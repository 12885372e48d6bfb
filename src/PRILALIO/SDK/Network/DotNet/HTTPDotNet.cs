/*
 * Carries out HTTP calls over one shared HttpClient. REST and its verb wrappers turn a Request
 * into an HttpRequestMessage through PrilalioToNetRequest, send it under a token that combines the
 * caller's token with a per-call timeout, and turn the reply into a Response through
 * ParseResponse. Download streams a response body into a chunk handler, and Upload streams a chunk
 * handler's stream as the request body through ProgressableStreamContent. Transfers that carry a
 * status object are kept in a list guarded by a static lock, so GetTransfers can hand out
 * snapshots. Default headers and timeouts set on an instance apply to the calls made after they
 * are set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Network;
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Network.DotNet
{
    /// <summary>
    /// Network implementation based on the .NET HTTP networking stack.
    /// </summary>
    public class HTTPDotNet : HTTP
    {
        /// <summary>
        /// Transfer statuses registered by Download and Upload. An entry leaves only through
        /// RemoveOngoingTransfer, or when AddOngoingTransfer replaces it; after construction every
        /// access holds ongoingTransfersLock.
        /// </summary>
        protected List<ITransferStatus> ongoingTransfers;

        /// <summary>
        /// One HttpClient serves every call, so default headers set on it go out with every request
        /// from this instance.
        /// </summary>
        private HttpClient client;

        /// <summary>
        /// May be null; Log then writes to the console instead.
        /// </summary>
        private readonly Contracts.Logging.ILogger _logger;

        // Default timeout for REST calls.
        private TimeSpan timeoutREST = new TimeSpan(0, 0, 100);

        // CancellationToken is handled by a separate CancellationTokenSource.
        // This is handled in the actual call.
        private TimeSpan timeoutFileDownload = new TimeSpan(0, 10, 0);

        /// <summary>
        /// Ten minutes, used by Upload unless the request carries its own positive Timeout; the
        /// download timeout above works the same way for Download.
        /// </summary>
        private TimeSpan timeoutFileUpload = new TimeSpan(0, 10, 0);

        /// <summary>
        /// Static, so a single lock guards the transfer lists of all instances.
        /// </summary>
        protected static object ongoingTransfersLock = new object();

        public HTTPDotNet(Contracts.Logging.ILogger logger)
        {
            _logger = logger;
            client = new HttpClient();

            // Never timeout.
            // Will be overridden per request with a shorter timeout.
            client.Timeout = Timeout.InfiniteTimeSpan;

            // Force TLS V 1.2 on the entire ServicePoint pool.
            ServicePointManager.Expect100Continue = true;
            // ServicePointManager settings are process-wide, and this assignment replaces any
            // protocols set before, so creating an instance changes them for every other
            // ServicePointManager-based connection in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            ongoingTransfers = new List<ITransferStatus>();
        }

        /// <summary>
        ///     Internal log method.
        /// </summary>
        protected void Log(string msg, LogLevel logLevel = LogLevel.L0_Info, FlowData flowData = null)
        {
            if (_logger != null)
            {
                _logger.Log(msg, logLevel, flowData);
            }
            else
            {
                // Logger isn't set properly. Just log to Console.
                System.Console.WriteLine(msg);
            }
        }

        /// <summary>
        ///     Parse a response from native code to SDK code.
        /// </summary>
        protected async Task<Response> ParseResponse(HttpResponseMessage msg, FlowData flowData)
        {
            Response retVal = new Response();

            retVal.StatusCode = (int)msg.StatusCode;

            Log("==Response Status Code==", LogLevel.L1_Debug, flowData);
            Log(retVal.StatusCode.ToString(Contracts.StandardConstantValues.Defaults.Culture),
                LogLevel.L1_Debug, flowData);

            Log("==Response Headers==", LogLevel.L0_Info, flowData);

            // Only msg.Headers are copied here. Content headers such as Content-Type and
            // Content-Length sit on msg.Content.Headers and never reach retVal.Headers.
            foreach (KeyValuePair<string, IEnumerable<string>> header in msg.Headers)
            {
                var value = "";

                // Only use the first header value.
                foreach (string s in header.Value)
                {
                    value = s;
                    break;
                }

                Log(string.Format(Contracts.StandardConstantValues.Defaults.Culture, "{0} : {1}", header.Key, value),
                    LogLevel.L0_Info, flowData);
                retVal.Headers.Add(header.Key, value);
            }

            // Content is null when Download has already streamed and released the body, so such
            // responses carry a status and headers but no Body.
            if (msg.Content != null)
            {
                byte[] rBody = await msg.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                retVal.Body = rBody;

                Log("==Response Body==", LogLevel.L0_Info, flowData);
                // The body is decoded as UTF-8 and logged at info level whatever its type, so a
                // binary body logs as unreadable text.
                Log(Encoding.UTF8.GetString(retVal.Body), LogLevel.L0_Info, flowData);
            }

            return retVal;
        }

        /// <summary>
        ///     Convert PRILALIO request model to native request model.
        /// </summary>
        protected HttpRequestMessage PrilalioToNetRequest(string url, Request prilalioRequest, HttpMethod restVerb,
            IChunkHandler uploadChunkHandler = null)
        {
            // Uses ?. because prilalioRequest may be null, which REST allows for GET, DELETE and
            // PATCH.
            Action<string, LogLevel> LogI = delegate(string msg, LogLevel level)
            {
                Log(msg, level, prilalioRequest?.FlowData);
            };

            var netRequest = new HttpRequestMessage();
            netRequest.Method = restVerb;
            // new Uri throws UriFormatException on a malformed or relative url. Callers run this
            // inside their try block, so the throw becomes an error response.
            netRequest.RequestUri = new Uri(url);

            LogI("==Request URL==", LogLevel.L1_Debug);
            LogI(restVerb.ToString() + " " + url, LogLevel.L1_Debug);

            // Without a request the message has no body and no per-request headers; the client's
            // default headers still apply.
            if (prilalioRequest == null)
            {
                return netRequest;
            }

            // A streamed upload takes precedence, so Body is ignored whenever an upload handler is
            // given.
            if (uploadChunkHandler != null)
            {
                netRequest.Content = new ProgressableStreamContent(uploadChunkHandler);
            }
            else if (prilalioRequest.Body != null)
            {
                netRequest.Content = new ByteArrayContent(prilalioRequest.Body);
            }

            var contentTypeJson = false;
            foreach (Header h in prilalioRequest.Headers)
            {
                // Content-Type must go on the content headers, because HttpRequestMessage.Headers
                // rejects it. When there is no content, the header is dropped without notice.
                if (h.Key == "Content-Type")
                {
                    if (netRequest.Content != null)
                    {
                        netRequest.Content.Headers.ContentType = new MediaTypeHeaderValue(h.Value);
                        // This is an exact match: a value of "application/json; charset=utf-8"
                        // leaves contentTypeJson false, so that body is not logged.
                        if (h.Value == "application/json")
                        {
                            contentTypeJson = true;
                        }
                    }
                }
                else if (h.Key == HttpRequestHeader.Authorization.ToString() ||
                         h.Key == "User-Agent" ||
                         h.Key == "If-None-Match")
                {
                    // These three headers are added without format validation, so values the .NET
                    // header parsers would reject are still sent.
                    netRequest.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                else
                {
                    // Add validates the name and the value, and throws for a content header name
                    // or an invalid value; the throw reaches the caller's catch and becomes an
                    // error response.
                    netRequest.Headers.Add(h.Key, h.Value);
                }
            }

            LogI("==Request Headers==", LogLevel.L1_Debug);
            foreach (KeyValuePair<string, IEnumerable<string>> header in netRequest.Headers)
            {
                foreach (string val in header.Value)
                {
                    // Authorization values are masked as *** and logged at debug level; every
                    // other value is logged in full at info level.
                    LogI(string.Format(Contracts.StandardConstantValues.Defaults.Culture, "{0} : {1}", header.Key,
                            header.Key == HttpRequestHeader.Authorization.ToString() ? "***" : val),
                        header.Key == HttpRequestHeader.Authorization.ToString()
                            ? LogLevel.L1_Debug
                            : LogLevel.L0_Info);
                }
            }

            if (netRequest.Content != null && netRequest.Content.Headers != null)
            {
                foreach (KeyValuePair<string, IEnumerable<string>> header in netRequest.Content.Headers)
                {
                    foreach (string val in header.Value)
                    {
                        LogI(
                            string.Format(Contracts.StandardConstantValues.Defaults.Culture, "{0} : {1}", header.Key,
                                val)
                            , header.Key == HttpRequestHeader.Authorization.ToString() ? LogLevel.L1_Debug :
                                LogLevel.L0_Info
                        );
                    }
                }
            }

            // Only JSON bodies are logged, and only when Body was set.
            if (contentTypeJson && prilalioRequest.Body != null)
            {
                LogI("==Request Body==", LogLevel.L1_Debug);
                LogI(Encoding.UTF8.GetString(prilalioRequest.Body), LogLevel.L1_Debug);
            }

            return netRequest;
        }

        /// <summary>
        /// Maps the method to an HttpMethod, builds the message, sends it under a combined timeout
        /// and cancellation token, and parses the reply. Any exception on the way returns the error
        /// Response from MatchErrorToResponse instead of throwing.
        /// </summary>
        public override async Task<Response> REST(string url, RESTMethod method, Request request = null,
            CancellationToken cancellationToken = default)
        {
            FlowData flowData = request?.FlowData;
            Action<string, LogLevel> LogI = delegate(string logMsg, LogLevel level)
            {
                Log(logMsg, level, flowData);
            };

            // Starts as GET, so a RESTMethod value not listed below is sent as GET.
            HttpMethod netRestVerb = HttpMethod.Get;
            if (method == RESTMethod.GET)
            {
                netRestVerb = HttpMethod.Get;
            }
            else if (method == RESTMethod.PUT)
            {
                netRestVerb = HttpMethod.Put;
            }
            else if (method == RESTMethod.POST)
            {
                netRestVerb = HttpMethod.Post;
            }
            else if (method == RESTMethod.DELETE)
            {
                netRestVerb = HttpMethod.Delete;
            }
            else if (method == RESTMethod.PATCH)
            {
                netRestVerb = new HttpMethod("PATCH");
            }

            HttpResponseMessage response = null;
            try
            {
                LogI("Building request", LogLevel.L1_Debug);
                HttpRequestMessage netRequest = PrilalioToNetRequest(url, request, netRestVerb);

                LogI("Sending request", LogLevel.L1_Debug);

                LogI("Awaiting response", LogLevel.L1_Debug);

                // Use the timeout value in the PRILALIO-Request if set, otherwise the default REST timeout.
                TimeSpan timeout = timeoutREST;
                // Request.Timeout is in whole seconds, and zero or a negative value keeps the
                // default. For example, a Timeout of 30 gives a 30-second limit in place of 100.
                if (request != null && request.Timeout > 0)
                {
                    timeout = new TimeSpan(0, 0, request.Timeout);
                }

                // Setup the CancellationTokenSource and the linked CancellationToken.
                var cts = new CancellationTokenSource(timeout);
                // The linked token fires when the caller cancels or when the timeout elapses.
                // SendAsync then throws an OperationCanceledException, which the catch below turns
                // into an error response.
                CancellationToken token = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token)
                    .Token;
                // client.Timeout is infinite, so this token is the only time limit on the call.
                response = await client
                    .SendAsync(netRequest, token)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                LogI(string.Format("Exception {0}", e), LogLevel.L1_Debug);
                // Errors are returned, not thrown: bad URLs, rejected headers, network failures,
                // timeouts and cancellation all end up here.
                return MatchErrorToResponse(true, false, false, 0ul, null, e, null);
            }

            LogI("Response received, parsing", LogLevel.L1_Debug);
            // Reached for every HTTP status, 4xx and 5xx included, since SendAsync does not throw
            // on those.
            return await ParseResponse(response, flowData)
                .ConfigureAwait(false);
        }

        public override async Task<Response> GET(string url, Request request = null,
            CancellationToken cancellationToken = default)
        {
            // The cancellation token is passed on; REST also applies its own timeout.
            return await REST(url, RESTMethod.GET, request, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// PUT, POST, DELETE and PATCH only fix the verb and hand everything else to REST, timeout
        /// handling included.
        /// </summary>
        public override async Task<Response> PUT(string url, Request request,
            CancellationToken cancellationToken = default)
        {
            return await REST(url, RESTMethod.PUT, request, cancellationToken)
                .ConfigureAwait(false);
        }

        public override async Task<Response> POST(string url, Request request,
            CancellationToken cancellationToken = default)
        {
            return await REST(url, RESTMethod.POST, request, cancellationToken)
                .ConfigureAwait(false);
        }

        public override async Task<Response> DELETE(string url, Request request = null,
            CancellationToken cancellationToken = default)
        {
            return await REST(url, RESTMethod.DELETE, request, cancellationToken)
                .ConfigureAwait(false);
        }

        public override async Task<Response> PATCH(string url, Request request = null,
            CancellationToken cancellationToken = default)
        {
            return await REST(url, RESTMethod.PATCH, request, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Streams the body of a successful GET into the chunk handler instead of buffering it, and
        /// updates the handler's transfer status as it goes. Without a handler or stream it behaves
        /// like GET.
        /// </summary>
        public override async Task<Response> Download(string url, Request request, IChunkHandler downloadChunkHandler = null,
            CancellationToken cancellationToken = default)
        {
            FlowData flowData = request?.FlowData;
            Action<string, LogLevel> LogI = delegate(string logMsg, LogLevel level)
            {
                Log(logMsg, level, flowData);
            };

            if (downloadChunkHandler == null || downloadChunkHandler.Stream == null)
            {
                return await GET(url, request, cancellationToken)
                    .ConfigureAwait(false);
            }

            // Registered before sending, so GetTransfers lists it while the connection is made.
            // Any existing entry with the same service type, type and id is replaced.
            if (downloadChunkHandler.TransferStatus != null)
            {
                AddOngoingTransfer(downloadChunkHandler.TransferStatus, flowData);
            }

            HttpResponseMessage response = null;
            try
            {
                HttpRequestMessage netRequest = PrilalioToNetRequest(url, request, HttpMethod.Get);

                // Use the timeout value in the PRILALIO-Request if set, otherwise the default file download timeout.
                TimeSpan timeout = timeoutFileDownload;
                // Same rule as in REST, but with the ten-minute download default.
                if (request != null && request.Timeout > 0)
                {
                    timeout = new TimeSpan(0, 0, request.Timeout);
                }

                // Setup the CancellationTokenSource and the linked CancellationToken.
                var cts = new CancellationTokenSource(timeout);
                CancellationToken token = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token)
                    .Token;

                // ResponseHeadersRead returns as soon as the headers arrive and leaves the body on
                // the network stream, so the loop below can read it in chunks.
                response = await client
                    .SendAsync(netRequest, HttpCompletionOption.ResponseHeadersRead, token)
                    .ConfigureAwait(false);

                // IsSuccessStatusCode covers 200 to 299 only, so a 304 Not Modified falls through
                // to the next branch.
                if (response.IsSuccessStatusCode)
                {
                    downloadChunkHandler.Initialize();

                    // ContentLength is null when the server sends no length, for example with
                    // chunked encoding; the size is then left unset.
                    long? contentLength = response.Content.Headers.ContentLength;
                    if (downloadChunkHandler.TransferStatus != null && contentLength != null && contentLength.Value > 0)
                    {
                        (downloadChunkHandler.TransferStatus as TransferStatus).SetSize((ulong)contentLength.Value);
                    }

                    using (Stream remoteStream = await response.Content.ReadAsStreamAsync()
                               .ConfigureAwait(false))
                    {
                        // 32768 bytes per read, equal to Defaults.MinRecommendedChunkSize.
                        var buffer = new byte[32768];
                        int bytesRead;
                        // Reads use the linked token, so the download timeout also applies while
                        // the body is streaming.
                        while ((bytesRead = await remoteStream.ReadAsync(buffer, 0, buffer.Length, token)
                                   .ConfigureAwait(false)) != 0)
                        {
                            // The same buffer is refilled on the next read, so HandleBytes must
                            // use or copy the first bytesRead bytes before it returns.
                            downloadChunkHandler.HandleBytes(buffer, bytesRead);
                        }
                    }

                    // The body has already gone to the handler. Releasing and nulling Content
                    // makes ParseResponse return the status and headers with no Body.
                    response.Content.Dispose();
                    response.Content = null;

                    // A 200 is reported as 204 No Content to match the empty Body; other success
                    // codes such as 206 keep their value.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        response.StatusCode = HttpStatusCode.NoContent;
                    }

                    downloadChunkHandler.Done();
                }
                else if (response.StatusCode == HttpStatusCode.NotModified)
                {
                    // A 304 counts as complete with no bytes, so the handler must accept Done
                    // without a prior Initialize.
                    downloadChunkHandler.Done();
                }
                else if (downloadChunkHandler.TransferStatus != null)
                {
                    (downloadChunkHandler.TransferStatus as TransferStatus).State = ETransferState.Failed;
                }
            }
            catch (Exception e)
            {
                // The failed status stays in the ongoing list until RemoveOngoingTransfer removes
                // it, or until a new transfer with the same key replaces it.
                if (downloadChunkHandler.TransferStatus != null)
                {
                    (downloadChunkHandler.TransferStatus as TransferStatus).State = ETransferState.Failed;
                }

                return MatchErrorToResponse(true, false, false, 0ul, null, e, null);
            }

            LogI("Response received, parsing", LogLevel.L1_Debug);
            return await ParseResponse(response, flowData)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Streams the handler's stream as a PUT body through ProgressableStreamContent; without a
        /// handler or stream it sends a plain PUT carrying request.Body. Done is called again after
        /// any reply, whatever its status, so a handler whose content was fully written sees Done
        /// twice.
        /// </summary>
        public override async Task<Response> Upload(string url, Request request, IChunkHandler uploadChunkHandler = null,
            CancellationToken cancellationToken = default)
        {
            FlowData flowData = request?.FlowData;
            Action<string, LogLevel> LogI = delegate(string logMsg, LogLevel level)
            {
                Log(logMsg, level, flowData);
            };

            if (uploadChunkHandler == null || uploadChunkHandler.Stream == null)
            {
                return await PUT(url, request, cancellationToken)
                    .ConfigureAwait(false);
            }

            if (uploadChunkHandler.TransferStatus != null)
            {
                AddOngoingTransfer(uploadChunkHandler.TransferStatus, flowData);
            }

            HttpResponseMessage response = null;
            try
            {
                // Passing the handler makes PrilalioToNetRequest use ProgressableStreamContent and
                // ignore request.Body.
                HttpRequestMessage netRequest = PrilalioToNetRequest(url, request, HttpMethod.Put, uploadChunkHandler);

                // Use the timeout value in the PRILALIO-Request if set, otherwise the default file upload timeout.
                TimeSpan timeout = timeoutFileUpload;
                if (request != null && request.Timeout > 0)
                {
                    timeout = new TimeSpan(0, 0, request.Timeout);
                }

                // Setup the CancellationTokenSource and the linked CancellationToken.
                var cts = new CancellationTokenSource(timeout);
                CancellationToken token = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cts.Token)
                    .Token;
                // Unlike Download, this waits for the full response and does not mark the transfer
                // failed for error statuses; only exceptions mark it failed.
                response = await client
                    .SendAsync(netRequest, token)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                if (uploadChunkHandler.TransferStatus != null)
                {
                    (uploadChunkHandler.TransferStatus as TransferStatus).State = ETransferState.Failed;
                }

                return MatchErrorToResponse(true, false, false, 0ul, null, e, null);
            }
            //needed by gameplay api upload for some reason
            uploadChunkHandler.Done();
            LogI("Response received, parsing", LogLevel.L1_Debug);
            return await ParseResponse(response, flowData)
                .ConfigureAwait(false);
        }

        public override void AddDefaultHeader(string name, string value)
        {
            // Add appends, so adding the same name twice sends two values; it throws for invalid
            // names and for content header names.
            client.DefaultRequestHeaders.Add(name, value);
        }

        public override void ClearDefaultHeaders()
        {
            client.DefaultRequestHeaders.Clear();
        }

        /// <summary>
        /// Adds SDK identification headers to the client defaults. Calling it again appends
        /// duplicate values unless ClearDefaultHeaders runs first, and a null or empty gameVersion
        /// or platform is left out.
        /// </summary>
        public override void SetPRILALIOHeaders(string @namespace, string gameVersion, string sdkVersion, string platform)
        {
            client.DefaultRequestHeaders.Add("X-PRILALIO-SDK-Type", "C#");
            client.DefaultRequestHeaders.Add("X-PRILALIO-SDK-Version", sdkVersion);
            client.DefaultRequestHeaders.Add("X-PRILALIO-Game-Name", @namespace);

            if (!string.IsNullOrEmpty(gameVersion))
            {
                client.DefaultRequestHeaders.Add("X-PRILALIO-Game-Version", gameVersion);
            }

            if (!string.IsNullOrEmpty(platform))
            {
                client.DefaultRequestHeaders.Add("X-PRILALIO-Platform", platform);
            }
        }

        public override int GetTimeoutREST()
        {
            // Truncated to whole seconds. The setters take whole seconds, so a value set through
            // them reads back unchanged.
            return (int)timeoutREST.TotalSeconds;
        }

        public override int GetTimeoutFileUpload()
        {
            return (int)timeoutFileUpload.TotalSeconds;
        }

        public override int GetTimeoutFileDownload()
        {
            return (int)timeoutFileDownload.TotalSeconds;
        }

        public override void SetTimeoutREST(int timeout)
        {
            // Applies to calls started afterwards; a request with a positive Timeout still
            // overrides it.
            timeoutREST = new TimeSpan(0, 0, timeout);
        }

        public override void SetTimeoutFileUpload(int timeout)
        {
            timeoutFileUpload = new TimeSpan(0, 0, timeout);
        }

        public override void SetTimeoutFileDownload(int timeout)
        {
            timeoutFileDownload = new TimeSpan(0, 0, timeout);
        }

        public override List<ITransferStatus> GetTransfers()
        {
            // Returns a copy taken under the lock, so callers can iterate while transfers are
            // added or removed; the status objects themselves are shared, not copied.
            lock (ongoingTransfersLock)
            {
                var transfers = new List<ITransferStatus>();

                foreach (ITransferStatus t in ongoingTransfers)
                {
                    transfers.Add(t);
                }

                return transfers;
            }
        }

        public override void RemoveOngoingTransfer(ETransferType transferType,
            ETransferServiceType transferServiceType, string transferId)
        {
            lock (ongoingTransfersLock)
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited, and removes
                // every entry that matches all three keys.
                for (int i = ongoingTransfers.Count - 1; i >= 0; i--)
                {
                    ITransferStatus t = ongoingTransfers[i];
                    if (t.ServiceType == transferServiceType && t.Type == transferType && t.Id == transferId)
                    {
                        ongoingTransfers.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps at most one status per service type, type and id. Older matches are removed, with
        /// a warning only when one is still ongoing, and the new status is appended.
        /// </summary>
        private void AddOngoingTransfer(ITransferStatus transferStatus, FlowData flowData = null)
        {
            lock (ongoingTransfersLock)
            {
                for (int i = ongoingTransfers.Count - 1; i >= 0; i--)
                {
                    ITransferStatus t = ongoingTransfers[i];
                    if (t.ServiceType == transferStatus.ServiceType && t.Type == transferStatus.Type &&
                        t.Id == transferStatus.Id)
                    {
                        // Not fatal, since we remove conflicting transfers. Can happen if the client explicitly starts a transfer with the same name as one that's already on-going.
                        // Abort it and start a new.
                        if (t.State == ETransferState.Ongoing)
                        {
                            Log(
                                string.Format(
                                    "New transfer started while a transfer with same ID is still ongoing. The old transfer status will be overwritten. Service type: {0}, Transfer ID: {1}",
                                    t.ServiceType.ToString(), t.Id),
                                LogLevel.L2_Warning,
                                flowData);
                        }

                        ongoingTransfers.RemoveAt(i);
                    }
                }

                ongoingTransfers.Add(transferStatus);
            }
        }
    }

    /// <summary>
    /// Extends HttpContent adding in additional data for chunked requests.
    /// </summary>
    internal class ProgressableStreamContent : HttpContent
    {
        /// <summary>
        /// The handler's stream. This content disposes it after sending it, or on Dispose.
        /// </summary>
        private Stream content;
        /// <summary>
        /// Read size per chunk. With a value of zero the first Read returns 0, so the loop ends at
        /// once and writes nothing.
        /// </summary>
        private int bufferSize;
        /// <summary>
        /// Set on the first serialization, so a second one can rewind a seekable stream or else
        /// refuse.
        /// </summary>
        private bool contentConsumed;
        private IChunkHandler chunkHandler;

        public ProgressableStreamContent(IChunkHandler uploadChunkHandler = null)
        {
            if (uploadChunkHandler == null || uploadChunkHandler.Stream == null)
            {
                throw new ArgumentNullException("Invalid parameter passed.");
            }

            this.content = uploadChunkHandler.Stream;

            this.bufferSize = uploadChunkHandler.BufferSize;

            chunkHandler = uploadChunkHandler;
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // Runs before the task starts, so a second serialization of a non-seekable stream
            // throws synchronously to the caller.
            this.PrepareContent();

            // The blocking Read and Write calls run on a thread-pool thread, so Initialize,
            // HandleBytes and Done are called from that thread.
            return Task.Run(() =>
            {
                var buffer = new byte[bufferSize];
                chunkHandler.Initialize();

                using (this.content)
                {
                    int size = 1;
                    while (size > 0)
                    {
                        size = content.Read(buffer, 0, buffer.Length);
                        if (size > 0)
                        {
                            stream.Write(buffer, 0, size);
                            // The handler gets only the byte count, not the data, since the buffer
                            // argument is null.
                            chunkHandler.HandleBytes(null, size);
                        }
                    }
                }

                // Done runs only after Read returns 0. An exception while reading or writing skips
                // Done and faults the returned task.
                chunkHandler.Done();
            });
        }

        protected override bool TryComputeLength(out long length)
        {
            // Reporting Length gives the request a Content-Length; a stream that cannot report its
            // Length throws NotSupportedException here.
            length = content.Length;
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the content disposes the handler's stream even if it was never sent.
                content.Dispose();
            }

            base.Dispose(disposing);
        }

        private void PrepareContent()
        {
            if (this.contentConsumed)
            {
                if (this.content.CanSeek)
                {
                    this.content.Position = 0;
                }
                else
                {
                    throw new InvalidOperationException("Net HTTP content stream already read");
                }
            }

            this.contentConsumed = true;
        }
    }
}
