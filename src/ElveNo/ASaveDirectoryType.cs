/*
 * Enumerates save directory kinds, with SDT_Default as zero and the default.
 */
namespace ElveNo
{
    public enum ASaveDirectoryType
    {
        SDT_Default,
        SDT_NetworkMultiplayer,
        SDT_CloudHotseat,
        SDT_SteamCloudSingleplayer
    }
}
