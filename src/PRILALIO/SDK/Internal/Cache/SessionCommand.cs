/*
 * Writes or clears the session fields of the shared cached data through the injected update
 * handle, and returns the result typed as the session view.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Cache.Models;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Cache
{
    internal class SessionCommand : ISessionCommand
    {
        private readonly IUpdateHandle<CachedData> _updateHandle;

        public SessionCommand(IUpdateHandle<CachedData> updateHandle)
        {
            _updateHandle = updateHandle;
        }

        public Task<UpdateResult<ISessionData>> SetSession(string sessionToken, string refreshToken, 
                TrustLevel trustLevel, string @namespace)
        {
            return _updateHandle.Update<ISessionData>(state =>
            {
                state.SessionToken = sessionToken;
                // A null refresh token keeps the stored one, while the other three fields are
                // overwritten even with null. Removing a stored refresh token therefore needs
                // ClearSession.
                if (refreshToken != null)
                {
                    state.RefreshToken = refreshToken;
                }

                state.TrustLevel = trustLevel;
                state.Namespace = @namespace;
            });
        }
        public Task<UpdateResult<ISessionData>> ClearSession()
        {
            return _updateHandle.Update<ISessionData>(state =>
            {
                // Resets all four fields, with TrustLevel set to Undefined instead of being left
                // at its previous value.
                state.SessionToken = null;
                state.RefreshToken = null;
                state.TrustLevel = TrustLevel.Undefined;
                state.Namespace = null;
            });
        }
    }
}
