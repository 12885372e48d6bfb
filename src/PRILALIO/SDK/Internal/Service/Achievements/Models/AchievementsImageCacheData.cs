/*
 * Holds cached achievement images along with the entity tag they were stored under.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    internal class AchievementsImageCacheData : IAchievementsImageData
    {
        public string ImagedataEtag { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add images without a null check.
        /// </summary>
        public List<CachedAchievementImageData> Images { get; set; } = new List<CachedAchievementImageData>();
    }
}
