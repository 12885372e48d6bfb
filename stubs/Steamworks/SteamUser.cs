// Stand-in for the Steam wrapper library's SteamUser (only its interface handle; null while no session is open).
namespace Steamworks
{
    public static class SteamUser
    {
        internal static SteamLocalSession Internal => SteamClient.Session;
    }
}
