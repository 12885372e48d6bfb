/*
 * HTTP body for a patch repository reply; it inherits HTTPBodyBase and adds ttl, prepend and
 * append, all kept as unparsed strings.
 */
using System.Runtime.Serialization;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Platypatch.Models
{
    [DataContract]
    public class PatchRepositoryResponse : HTTPBodyBase
    {
        [DataMember(Name = "ttl")]
        public string Ttl { get; set; }

        [DataMember(Name = "prepend")]
        public string Prepend { get; set; }

        [DataMember(Name = "append")]
        public string Append { get; set; }
    }
}
