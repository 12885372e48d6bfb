/*
 * Returns a created playset's id and name; the DataMember attributes map them to the keys "id" and
 * "name" for serializers that honor them.
 */
using System.Runtime.Serialization;
using PRILALIO.SDK.Contracts.Attributes;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class CreatePlaysetResult: PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        [DataMember(Name = "id")]
        public int PlaysetId { get; set; }
        [Preserve]
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
