/*
 * Data contract for an entry of Version.Subrepositories: a repository name, the version strings it
 * is compatible with, and a relative path string.
 */
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    [DataContract]
    public class SubRepository
    {
        [DataMember(Name = "repositoryName")]
        public string RepositoryName { get; set; }

        [DataMember(Name = "compatibleVersions")]
        public string[] CompatibleVersions { get; set; }

        [DataMember(Name = "relativePath")]
        public string RelativePath { get; set; }
    }
}
