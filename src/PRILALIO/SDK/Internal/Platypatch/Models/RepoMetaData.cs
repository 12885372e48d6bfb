/*
 * Top-level repository metadata: a Content block holding the versions, plus a version string kept
 * unparsed.
 */
using System.Runtime.Serialization;
using System;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    [DataContract]
    public class RepoMetaData
    {
        [DataMember(Name = "content")]
        public Content Content { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
