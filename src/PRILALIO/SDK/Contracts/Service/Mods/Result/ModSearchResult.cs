/*
 * Returns search hits as ModSearch records with a TotalCount; Mods stays null until assigned, as
 * no constructor creates it.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ModSearchResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<ModSearch> Mods { get; set; }
        [Preserve]
        public int TotalCount { get; set; }
    }
}
