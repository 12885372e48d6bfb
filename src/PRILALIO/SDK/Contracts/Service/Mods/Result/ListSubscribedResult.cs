/*
 * Returns subscribed mods as full ModDetails records, plus a single nullable LatestUpdate date for
 * the whole list.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ListSubscribedResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<ModDetails> Mods { get; set; }
        [Preserve]
        public DateTime? LatestUpdate { get; set; }
    }
}
