/*
 * Returns playsets as a list of Playset summaries; AllPlaysets stays null until assigned.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ListAllPlaysetsResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<Playset> AllPlaysets { get; set; }
    }
}
