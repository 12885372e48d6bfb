/*
 * Cached achievement images together with their image-data ETag.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    internal interface IAchievementsImageData
    {
        List<CachedAchievementImageData> Images { get; }
        string ImagedataEtag { get; }
    }
}
