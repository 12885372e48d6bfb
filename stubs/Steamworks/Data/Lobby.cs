// Stand-in for the Steam wrapper library's Lobby: offline, so no lobby can be joined or changed and every lobby is empty.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Steamworks.Data
{
    public struct Lobby
    {
        public SteamId Id { get; set; }

        public Friend Owner => default(Friend);

        public IEnumerable<Friend> Members
        {
            get
            {
                yield break;
            }
        }

        public IEnumerable<KeyValuePair<string, string>> Data
        {
            get
            {
                yield break;
            }
        }

        /// <summary>
        /// Completes at once with RoomEnter.Error, whereas the library asks Steam to enter the
        /// lobby and awaits its answer.
        /// </summary>
        public Task<RoomEnter> Join()
        {
            return Task.FromResult(RoomEnter.Error);
        }

        public void Leave()
        {
        }

        public bool IsOwnedBy(SteamId k)
        {
            return false;
        }

        public bool SetPublic()
        {
            return false;
        }

        public bool SetJoinable(bool b)
        {
            return false;
        }

        public bool SetData(string key, string value)
        {
            return false;
        }

        public string GetData(string key)
        {
            return string.Empty;
        }

        public void SetMemberData(string key, string value)
        {
        }

        public string GetMemberData(Friend member, string key)
        {
            return string.Empty;
        }

        public bool SendChatString(string message)
        {
            return false;
        }

        public bool GetGameServer(ref uint ip, ref ushort port, ref SteamId serverId)
        {
            return false;
        }
    }
}
