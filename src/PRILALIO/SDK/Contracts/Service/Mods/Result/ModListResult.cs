/*
 * Returns a list of plain Mod records; the constructor starts it empty, so a result that was never
 * filled holds no mods rather than null.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class ModListResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<Mod> Mods { get; set; }
        [Preserve]
        public ModListResult()
        {
            Mods = new List<Mod>();
        }
    }
}
