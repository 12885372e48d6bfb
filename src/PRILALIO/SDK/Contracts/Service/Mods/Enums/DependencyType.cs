/*
 * Kinds of mod dependency: a DLC, another mod, or unknown.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum DependencyType
    {
        Dlc,
        Mod,
        Unknown
    }
}
