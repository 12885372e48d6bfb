/*
 * Error codes for Xbox calls, from a missing default user or a user abort to failed profile
 * lookups.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
    public enum Xbox
    {
        Unspecified,
        NoDefaultUser,
        ResolveUserIssueRequired,
        AbortedByUser,
        AuthError,
        TokenFetchError,
        UserProfilesError
    }
}
