/*
 * One achievement's metadata as received: string-keyed title and description maps, a hidden flag,
 * a name, and a progress range.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    class MetadataResponse
    {
        [Preserve]
        public Dictionary<string, string> descriptions { get; set; }

        [Preserve]
        public bool hidden { get; set; }

        [Preserve]
        public string name { get; set; }

        /// <summary>
        /// These snake_case names correspond to ProgressMax and ProgressMin in CachedMetadata.
        /// </summary>
        [Preserve]
        public int progress_max { get; set; }

        [Preserve]
        public int progress_min { get; set; }

        [Preserve]
        public Dictionary<string, string> titles { get; set; }
    }
}
