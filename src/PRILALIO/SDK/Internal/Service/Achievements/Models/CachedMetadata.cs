/*
 * Public cached copy of one achievement's metadata, with string-keyed title and description maps,
 * a hidden flag, and a progress range.
 */
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Service.Achievements.Models
{
    public class CachedMetadata
    {
        /// <summary>
        /// Neither dictionary has an initializer, so both may be null.
        /// </summary>
        public Dictionary<string, string> Descriptions { get; set; }
        public bool Hidden { get; set; }
        public string Name { get; set; }
        public int ProgressMax { get; set; }
        public int ProgressMin { get; set; }
        public Dictionary<string, string> Titles { get; set; }
    }
}
