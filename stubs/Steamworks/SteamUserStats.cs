// Stand-in for the Steam wrapper library's SteamUserStats: the achievements listed in the session folder's achievements.txt, stored back there.
using System.Collections.Generic;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamUserStats
    {
        public static IEnumerable<Achievement> Achievements
        {
            get
            {
                List<Achievement> list = new List<Achievement>();
                SteamLocalSession session = SteamClient.Session;
                if (session != null)
                {
                    foreach (string id in session.GetAchievementIds())
                    {
                        list.Add(new Achievement(id));
                    }
                }

                return list;
            }
        }

        // Reloads the stored state.
        public static bool RequestCurrentStats()
        {
            SteamLocalSession session = SteamClient.Session;
            if (session == null)
            {
                return false;
            }

            session.LoadAchievements();
            return true;
        }

        public static bool StoreStats()
        {
            SteamLocalSession session = SteamClient.Session;
            return session != null && session.SaveAchievements();
        }

        // The stand-in keeps no stats beside the achievements, so only those are reset (when asked), and not stored until StoreStats.
        public static bool ResetAll(bool includeAchievements)
        {
            SteamLocalSession session = SteamClient.Session;
            if (session == null)
            {
                return false;
            }

            if (includeAchievements)
            {
                session.ClearAchievements();
            }

            return true;
        }
    }
}
