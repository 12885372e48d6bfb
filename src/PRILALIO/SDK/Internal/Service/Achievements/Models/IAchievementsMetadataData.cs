/*
 * Cached achievement metadata keyed by string, together with its metadata ETag.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    internal interface IAchievementsMetadataData
    {
        Dictionary<string, CachedMetadata> Metadata { get; }
        string MetadataEtag { get; }
    }
}
