// Stand-in for the Steam wrapper library's P2Packet (a received P2P message).
namespace Steamworks.Data
{
    public struct P2Packet
    {
        public SteamId SteamId;
        public byte[] Data;
    }
}
