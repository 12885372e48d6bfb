/*
 * Data contract that wraps a dependency's executable settings under the member name exe.
 */
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    [DataContract]
    public class Dependency
    {
        [DataMember(Name = "exe")]
        public DependencyExe Exe { get; set; }
    }
}
