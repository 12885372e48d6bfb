/*
 * Returns a published mod's id and state; PublishUpdateResult extends it with a nullable version
 * number and the user mod version string, so update results can also be handled as a
 * PublishResult.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class PublishResult: PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public int ModId { get; set; }
        [Preserve]
        public ModState State { get; set; }
    }
    [Preserve]
    public class PublishUpdateResult : PublishResult
    {
        [Preserve]
        public int? ModVersion { get; set; }
        [Preserve]
        public string UserModVersion { get; set; }
    }
}
