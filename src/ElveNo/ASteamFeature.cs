/*
 * Enumerates Steam features, with ASF_Unknown as the zero default.
 */
namespace ElveNo
{
    public enum ASteamFeature
    {
        ASF_Unknown,
        ASF_Login,
        ASF_CloudStorage,
        ASF_Achievements,
        ASF_Apps,
    }
}
