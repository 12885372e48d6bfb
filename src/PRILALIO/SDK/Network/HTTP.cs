using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Network;
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Network.Util;

namespace PRILALIO.SDK.Network
{
    /// <summary>
    /// The transport the services send through: REST calls, streamed downloads and uploads, the
    /// default headers and the list of ongoing transfers. Failures come back as a Response, never
    /// as an exception.
    /// </summary>
    public abstract class HTTP
    {
        public abstract Task<Response> REST(string url, RESTMethod method, Request request = null,
            CancellationToken cancellationToken = default);

        public abstract Task<Response> GET(string url, Request request = null,
            CancellationToken cancellationToken = default);

        public abstract Task<Response> PUT(string url, Request request,
            CancellationToken cancellationToken = default);

        public abstract Task<Response> POST(string url, Request request,
            CancellationToken cancellationToken = default);

        public abstract Task<Response> DELETE(string url, Request request = null,
            CancellationToken cancellationToken = default);

        public abstract Task<Response> PATCH(string url, Request request = null,
            CancellationToken cancellationToken = default);

        public abstract Task<Response> Download(string url, Request request, IChunkHandler downloadChunkHandler = null,
            CancellationToken cancellationToken = default);

        public abstract Task<Response> Upload(string url, Request request, IChunkHandler uploadChunkHandler = null,
            CancellationToken cancellationToken = default);

        public abstract void AddDefaultHeader(string name, string value);

        public abstract void ClearDefaultHeaders();

        public abstract void SetPRILALIOHeaders(string @namespace, string gameVersion, string sdkVersion, string platform);

        public abstract int GetTimeoutREST();

        public abstract int GetTimeoutFileUpload();

        public abstract int GetTimeoutFileDownload();

        public abstract void SetTimeoutREST(int timeout);

        public abstract void SetTimeoutFileUpload(int timeout);

        public abstract void SetTimeoutFileDownload(int timeout);

        public abstract List<ITransferStatus> GetTransfers();

        public abstract void RemoveOngoingTransfer(ETransferType transferType,
            ETransferServiceType transferServiceType, string transferId);

        /// <summary>
        /// Turns a failed call into an error Response with a v2 error body, so the response
        /// parser reports it like any backend error. A response code of 0 gives the 418 marker
        /// status; a known code is kept.
        /// </summary>
        protected Response MatchErrorToResponse(bool isNetworkError, bool isHttpError, bool isTimeout,
            ulong responseCode, string errorMessage, Exception exception, byte[] responseBody)
        {
            Enum subCategory;
            string details = errorMessage ?? exception?.Message ?? "";

            if (exception is OperationCanceledException)
            {
                // A cancelled token is either the caller's (or the registered pause/cancel) token,
                // or the per-call timeout source; the exception does not tell them apart.
                subCategory = isTimeout ? InvalidNetworkResponse.TaskTimeoutError : (Enum)Cancelled.ByUser;
                if (exception is TaskCanceledException && exception.InnerException is TimeoutException)
                {
                    subCategory = InvalidNetworkResponse.TaskTimeoutError;
                }
            }
            else if (isTimeout)
            {
                subCategory = InvalidNetworkResponse.TaskTimeoutError;
            }
            else if (isHttpError)
            {
                subCategory = InvalidNetworkResponse.HttpRequestError;
            }
            else if (isNetworkError)
            {
                subCategory = InvalidNetworkResponse.NetworkError;
            }
            else
            {
                subCategory = InvalidNetworkResponse.UnexpectedResponseError;
            }

            int? statusCode = responseCode == 0 ? (int?)null : (int)responseCode;
            if (responseBody != null && responseBody.Length > 0 && statusCode.HasValue)
            {
                return new Response { StatusCode = statusCode.Value, Body = responseBody };
            }

            return Response.CreateErrorResponse(subCategory.GenerateErrorBody(details), statusCode);
        }
    }
}
