/*
 * Data contract for a repository's content block: a last-updated string, a version-order string
 * array, and Version entries keyed by string.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    [DataContract]
    public class Content
    {
        [DataMember(Name = "lastUpdated")]
        public string LastUpdated { get; set; }

        [DataMember(Name = "versionOrder")]
        public String[] VersionOrder { get; set; }

        [DataMember(Name = "versions")]
        public Dictionary<string, Version> Versions { get; set; }
    }
}
