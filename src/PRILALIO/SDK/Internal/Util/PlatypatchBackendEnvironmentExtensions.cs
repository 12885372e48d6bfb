/*
 * Picks the Platypatch root key for a backend environment. Live and Sandbox each get their own key
 * from PlatypatchRootKeys, and any other environment value gets null, which callers must handle.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class PlatypatchBackendEnvironmentExtensions
    {
        internal static PgpKeyMessage GetPlatypatchRootKey(this BackendEnvironment environment)
        {
            switch (environment)
            {
                case BackendEnvironment.Live:
                    return PlatypatchRootKeys.GetLiveKey();
                case BackendEnvironment.Sandbox:
                    return PlatypatchRootKeys.GetSandboxKey();
                default:
                    return null;
            }
        }
    }
}
