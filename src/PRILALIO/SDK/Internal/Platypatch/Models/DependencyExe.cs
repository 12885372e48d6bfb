/*
 * Data contract for an executable dependency: two path strings, an array of accepted integer
 * codes, a 64-bit dependency size and a string array of parameters, each mapped by its camel-case
 * member name.
 */
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    [DataContract]
    public class DependencyExe
    {
        [DataMember(Name = "path")]
        public string Path { get; set; }

        [DataMember(Name = "exePath")]
        public string ExePath { get; set; }

        [DataMember(Name = "acceptedCodes")]
        public int[] AcceptedCodes { get; set; }

        [DataMember(Name = "dependencySize")]
        public long DependencySize { get; set; }

        [DataMember(Name = "parameters")]
        public string[] Parameters { get; set; }
    }
}
