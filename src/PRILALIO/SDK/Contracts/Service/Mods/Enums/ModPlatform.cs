/*
 * Platforms for mod files; Any comes first, so it is the zero default.
 */
namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    public enum ModPlatform
    {
        Any,
        Osx,
        Linux,
        Windows,
        XboxOne,
        XboxSeriesXS,
        Playstation5
    }
}
