/*
 * Holds cached achievement metadata along with the entity tag it was stored under.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    internal class AchievementsMetadataCacheData : IAchievementsMetadataData
    {
        public string MetadataEtag { get; set; }

        /// <summary>
        /// Starts empty and is keyed by string, and Add throws if a key is repeated.
        /// </summary>
        public Dictionary<string, CachedMetadata> Metadata { get; set; } = new Dictionary<string, CachedMetadata>();
    }
}
