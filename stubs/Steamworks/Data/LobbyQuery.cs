// Stand-in for the Steam wrapper library's LobbyQuery: offline, so a query finds no lobby.
using System.Threading.Tasks;

namespace Steamworks.Data
{
    public struct LobbyQuery
    {
        public Task<Lobby[]> RequestAsync()
        {
            return Task.FromResult<Lobby[]>(null);
        }
    }
}
