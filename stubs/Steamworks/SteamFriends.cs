// Stand-in for the Steam wrapper library's SteamFriends: offline, so there are no friends and no join requests.
using System;
using System.Collections.Generic;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamFriends
    {
        internal static SteamLocalSession Internal => SteamClient.Session;

        public static event Action<Friend, string> OnGameRichPresenceJoinRequested;

        public static event Action<Lobby, SteamId> OnGameLobbyJoinRequested;

        public static IEnumerable<Friend> GetFriends()
        {
            yield break;
        }
    }
}
