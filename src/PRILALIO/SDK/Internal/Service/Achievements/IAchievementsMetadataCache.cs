/*
 * Caches achievement metadata keyed by string along with its ETag, through calls to initialise,
 * read, clear, replace all entries, and set the ETag.
 */
using PRILALIO.SDK.Contracts.Service.Achievements.Models;
using PRILALIO.SDK.Internal.Cache.Models;
using PRILALIO.SDK.Internal.Service.Achievements.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Service.Achievements
{
    internal interface IAchievementsMetadataCache
    {
        Task Init();
        Task<IAchievementsMetadataData> GetAchievementsData();
        Task<UpdateResult<IAchievementsMetadataData>> ClearCache();
        /// <summary>
        /// Takes the public contract model, whereas IAchievementsMetadataData holds its entries as
        /// CachedMetadata.
        /// </summary>
        Task<UpdateResult<IAchievementsMetadataData>> SetAllMetadata(Dictionary<string, PRILALIO.SDK.Contracts.Service.Achievements.Models.AchievementsMetadata> metadata);
        Task<UpdateResult<IAchievementsMetadataData>> SetMetadataEtag(string etag);
    }
}
