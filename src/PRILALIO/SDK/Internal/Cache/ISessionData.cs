/*
 * Read view of the cached session: session and refresh tokens, trust level and namespace.
 */
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface ISessionData
    {
        string SessionToken { get; }
        string RefreshToken { get; }
        TrustLevel TrustLevel { get; }
        string Namespace { get; }
    }
}
