/*
 * Maps a DependencyType to its uppercase string: Dlc gives "DLC", Mod gives "MOD", and any other
 * value returns an empty string.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    internal static class DependencyTypeExtensions
    {
        internal static string ToDependencyTypeString(this DependencyType type)
        {
            if (type == DependencyType.Dlc)
            {
                return "DLC";
            }
            else if (type == DependencyType.Mod)
            {
                return "MOD";
            }

            return "";
        }
    }
}
