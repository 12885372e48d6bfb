/*
 * Authorization error codes for expired refresh or session tokens, too-low session trust, bad
 * authentication, third-party rejection, forbidden access and failed automatic login.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
    public enum NotAuthorized
    {
        // Session errors
        ExpiredRefreshToken,
        ExpiredSessionToken,
        SessionTooLowTrustLevel,
        InvalidAuthentication,
        RejectedByThirdParty,
        ForbiddenAccess,
        AutomaticLoginFailure
    }
}
