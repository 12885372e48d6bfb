/*
 * Gathers the data for publishing a Wip entry; property names are written lowercase-first, so
 * renaming one also changes the key a name-based serializer emits.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    // The API expects camel case
    public class PublishWipData
    {
        public string wipGuid { get; set; }
        public string recommendedGameVersion { get; set; }
        public ModPlatform os { get; set; }
        public List<string> tags { get; set; }
        public string backgroundColor { get; set; }
        public List<ModDependency> dependencies { get; set; }
        /// <summary>
        /// Holds a single link next to the forumLinks list below; nothing here keeps the two in
        /// step.
        /// </summary>
        public string forumLink { get; set; }
        public List<string> forumLinks { get; set; }
        public string userModVersion { get; set; }
    }
}
