/*
 * Error codes for failed network calls: bad JSON, HTTP or network faults, timeouts, empty bodies
 * and failed mod downloads.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
    public enum InvalidNetworkResponse
    {
        MalformedJSON,
        HttpRequestError,
        NetworkError,
        TaskTimeoutError,
        UnexpectedResponseError,
        NoResponseBody,
        ModDownloadFailedError
    }
}
