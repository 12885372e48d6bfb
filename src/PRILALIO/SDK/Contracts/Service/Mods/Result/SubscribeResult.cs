/*
 * Returns a subscribe status for each mod, each pairing a mod with its flag, plus the int id of
 * the playset involved.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class SubscribeResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<ModSubscribeStatus> ModsSubscribedStatus { get; set; }
        [Preserve]
        public int PlaysetId { get; set; }
    }
}
