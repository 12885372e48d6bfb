// Stand-in for the Steam wrapper library's SteamApps: the local user owns no app and no DLC.
namespace Steamworks
{
    public static class SteamApps
    {
        public static bool IsDlcInstalled(uint appid)
        {
            return false;
        }

        public static bool IsAppInstalled(uint appid)
        {
            return false;
        }
    }
}
