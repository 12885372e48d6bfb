/*
 * Returns a renamed playset's id and name, mapped by DataMember to the keys "id" and "name", as in
 * CreatePlaysetResult.
 */
using System.Runtime.Serialization;
using PRILALIO.SDK.Contracts.Attributes;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class RenamePlaysetResult: PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        [DataMember(Name = "id")]
        public int PlaysetId { get; set; }
        [Preserve]
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
