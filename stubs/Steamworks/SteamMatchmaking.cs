// Stand-in for the Steam wrapper library's SteamMatchmaking: offline, so lobbies are not offered and no lobby event fires.
using System;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        public static event Action<Lobby, uint, ushort, SteamId> OnLobbyGameCreated;

        public static event Action<Result, Lobby> OnLobbyCreated;

        public static event Action<Lobby> OnLobbyEntered;

        public static event Action<Lobby, Friend> OnLobbyMemberJoined;

        public static event Action<Lobby, Friend> OnLobbyMemberLeave;

        public static event Action<Lobby, Friend> OnLobbyMemberDisconnected;

        public static event Action<Lobby> OnLobbyDataChanged;

        public static event Action<Lobby, Friend> OnLobbyMemberDataChanged;

        public static event Action<Lobby, Friend, string> OnChatMessage;

        public static event Action<Friend, Lobby> OnLobbyInvite;

        public static LobbyQuery LobbyList => new LobbyQuery();

        // No lobby can be created offline: the result has no value.
        public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100)
        {
            return Task.FromResult<Lobby?>(null);
        }
    }
}
