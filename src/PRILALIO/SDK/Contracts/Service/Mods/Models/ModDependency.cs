/*
 * Names one dependency of a mod; Id and Version are nullable, and Type is a DependencyType such as
 * Dlc or Mod.
 */
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class ModDependency
    {
        public int? Id { get; set; }
        public string DisplayName { get; set; }
        public string? Version { get; set; }
        public DependencyType Type { get; set; }
    }
}
