// Stand-in for the Steam wrapper library's SteamRemotePlay: offline, so no invite can be sent.
namespace Steamworks
{
    public static class SteamRemotePlay
    {
        public static bool SendInvite(SteamId steamid)
        {
            return false;
        }
    }
}
