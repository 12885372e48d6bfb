/*
 * Gathers the data for publishing an update of the Wip entry named by WipGuid: optional display
 * name, game version and changelog, platform, tags, dependencies, forum links, screenshot names
 * and user mod version. Unlike PublishWipData, its property names are PascalCase.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class PublishUpdateData
    {
        public string WipGuid { get; set; }
        public string? DisplayName { get; set; }
        public string? RecommendedGameVersion { get; set; }
        public ModPlatform Os { get; set; }
        public string? Changelog { get; set; }
        public List<string> Tags { get; set; }
        public List<ModDependency> Dependencies { get; set; }
        public List<string> ForumLinks { get; set; }
        public List<string> ScreenshotNames { get; set; }
        public string UserModVersion { get; set; }
    }
}
