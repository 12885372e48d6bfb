/*
 * Like ListModsInPlaysetResult, but the page holds only PlaysetSubscribedMod entries, so their int
 * ids and version fields read without a type check; TotalCount, Page and Limit describe the
 * paging.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ListSubscribedModsInPlaysetResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<PlaysetSubscribedMod> Mods { get; set; }
        [Preserve]
        public int TotalCount { get; set; }
        [Preserve]
        public int Page { get; set; }
        [Preserve]
        public int Limit { get; set; }
    }
}
