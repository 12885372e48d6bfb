/*
 * Returns a list of ModLoadOrder pairs; the constructor starts it empty, and each new pair holds
 * an empty Mod at load order -1 until filled.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class LoadOrderResult: PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<Models.ModLoadOrder> OrderList { get; set; }
        [Preserve]
        public LoadOrderResult()
        {
            OrderList = new List<Models.ModLoadOrder>();
        }
    }
}
