/*
 * Plain data holder for one stored entry's metadata, such as flags, owner, timestamps, size and
 * etag, with no behaviour of its own.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.DataStorage.CloudSave.Response
{
    [Preserve]
    internal class EntryResponse
    {
        [Preserve]
        public string etag { get; set; }
        [Preserve]
        public bool private_edit { get; set; }
        [Preserve]
        public string path { get; set; }
        /// <summary>
        /// The @ prefix lets the property use the keyword public as its name.
        /// </summary>
        [Preserve]
        public bool @public { get; set; }
        [Preserve]
        public string user_agent { get; set; }
        /// <summary>
        /// Timestamps are kept as raw strings; nothing here parses them.
        /// </summary>
        [Preserve]
        public string modified { get; set; }
        [Preserve]
        public string id { get; set; }
        [Preserve]
        public bool official { get; set; }
        [Preserve]
        public string owner { get; set; }
        [Preserve]
        public int content_length { get; set; }
        [Preserve]
        public string game { get; set; }
        [Preserve] 
        public string created { get; set; }
    }
}
