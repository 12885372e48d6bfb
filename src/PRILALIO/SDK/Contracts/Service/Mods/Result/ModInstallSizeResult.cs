/*
 * Returns an install size as a signed long, unlike the ulong sizes elsewhere.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    public class ModInstallSizeResult : PRILALIO.SDK.Contracts.Result
    {
        public long InstallSize { get; set; }
    }
}
