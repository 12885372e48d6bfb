// Stand-in for the Steam wrapper library's SteamClient: Init opens a local, offline session for the OS user.
using System;

namespace Steamworks
{
    public static class SteamClient
    {
        internal static SteamLocalSession Session;

        public static bool IsValid => Session != null;

        public static bool IsLoggedOn => Session != null;

        public static SteamId SteamId => Session != null ? Session.UserId : default(SteamId);

        public static string Name => Session?.UserName;

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            if (Session != null)
            {
                throw new Exception("Calling SteamClient.Init but is already initialized");
            }

            Session = new SteamLocalSession(appid);
        }

        public static void Shutdown()
        {
            Session = null;
        }

        // Offline: no callbacks ever arrive.
        public static void RunCallbacks()
        {
        }
    }
}
