/*
 * A tag with a string id and display name, implementing the ITag contract.
 */
using PRILALIO.SDK.Contracts.Service.Generic;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModTag : ITag
    {
        public string Id                                { get; set; }
        public string DisplayName                       { get; set; }
    }
}
