/*
 * Error codes for Psn calls: unspecified, authentication failure, or failure to fetch a token.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
    public enum Psn
    {
        Unspecified,
        AuthError,
        TokenFetchError
    }
}
