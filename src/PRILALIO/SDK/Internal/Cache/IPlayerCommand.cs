/*
 * Mutations of the cached per-player state, each returning an UpdateResult typed over IPlayerData.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Internal.Cache.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using static System.Text.Encoding;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface IPlayerCommand 
    {
        /// <summary>
        /// Takes whole Document objects, while RemoveDocument identifies a single document by its
        /// title and type strings.
        /// </summary>
        Task<UpdateResult<IPlayerData>> SetUnviewedDocuments(List<Document> docs);
        Task<UpdateResult<IPlayerData>> RemoveDocument(string title, string type);
        Task<UpdateResult<IPlayerData>> SetLoggedIn(string userId);
        Task<UpdateResult<IPlayerData>> SetCacheUUId(string cacheUuid);
        /// <summary>
        /// hardClear defaults to false, so a caller has to pass true explicitly to request the
        /// harder clear.
        /// </summary>
        Task<UpdateResult<IPlayerData>> SetLoggedOut(bool hardClear = false);
        /// <summary>
        /// Takes an idType string together with the pseudonymized id.
        /// </summary>
        Task<UpdateResult<IPlayerData>> SetPseudonymizedUserId(string pseudonymizedUserId, string idType);
        Task<UpdateResult<IPlayerData>> SetThirdPartyAutoLoginPromptState(AutoLoginPromptState promptState);
    }
}
