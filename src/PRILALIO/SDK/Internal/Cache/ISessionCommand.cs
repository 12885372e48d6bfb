/*
 * Writes or clears the cached session, with both calls returning an UpdateResult over
 * ISessionData.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Cache.Models;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface ISessionCommand
    {
        /// <summary>
        /// The @ prefix lets the C# keyword namespace serve as a parameter name.
        /// </summary>
        Task<UpdateResult<ISessionData>> SetSession(string sessionToken, string refreshToken, TrustLevel trustLevel, string @namespace);
        Task<UpdateResult<ISessionData>> ClearSession();
    }
}
