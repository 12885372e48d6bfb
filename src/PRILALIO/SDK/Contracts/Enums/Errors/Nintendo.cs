/*
 * Error codes for Nintendo calls; Unspecified is first, so it is the enum's zero default.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
    public enum Nintendo
    {
        Unspecified,
        CancelledByUser,
        NetworkServiceAccountUnavailable,
        NetworkCommunicationError,
        NetworkConnectionLost,
        RequestsBlocked
    }
}
