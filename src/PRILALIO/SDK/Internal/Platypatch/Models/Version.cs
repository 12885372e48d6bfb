/*
 * Data contract for one entry of Content.Versions: complete size, executable path, patches keyed
 * by string, dependencies and sub-repositories. Inside this namespace the name Version refers to
 * this class, not to System.Version.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    [DataContract]
    public class Version
    {
        [DataMember(Name = "completeSize")]
        public long CompleteSize { get; set; }

        [DataMember(Name = "exePath")]
        public string ExePath { get; set; }

        [DataMember(Name = "patches")]
        public Dictionary<string, Patch> Patches { get; set; }

        [DataMember(Name = "dependencies")]
        public Dependency[] Dependencies { get; set; }

        [DataMember(Name = "subRepositories")]
        public SubRepository[] Subrepositories { get; set; }
    }
}
