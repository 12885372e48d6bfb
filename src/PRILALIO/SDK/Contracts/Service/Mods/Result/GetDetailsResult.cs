/*
 * Wraps one ModDetails record; Mod stays null unless assigned, since no constructor fills it.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class GetDetailsResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public ModDetails Mod { get; set; }
    }
}
