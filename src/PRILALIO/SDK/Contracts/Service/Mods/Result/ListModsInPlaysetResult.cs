/*
 * Returns one page of a playset's entries through IPlaysetMod, so the list may mix subscribed, Wip
 * and unmanaged kinds, along with total count, page number and page size limit.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ListModsInPlaysetResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<IPlaysetMod> Mods { get; set; }
        [Preserve]
        public int TotalCount { get; set; }
        [Preserve]
        public int Page { get; set; }
        [Preserve]
        public int Limit { get; set; }
    }
}
