/*
 * Carries one download URL as a string alongside the base Result.
 */
using PRILALIO.SDK.Contracts.Attributes;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class DownloadUrlResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public string Url { get; set; }
    }
}
