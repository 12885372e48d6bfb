// Stand-in for the Steam wrapper library's SteamNetworking: offline, so no P2P packet is sent or received.
using System;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamNetworking
    {
        public static Action<SteamId> OnP2PSessionRequest;

        public static bool AcceptP2PSessionWithUser(SteamId user)
        {
            return false;
        }

        public static bool IsP2PPacketAvailable(int channel = 0)
        {
            return false;
        }

        public static P2Packet? ReadP2PPacket(int channel = 0)
        {
            return null;
        }

        public static bool SendP2PPacket(SteamId steamid, byte[] data, int length = -1, int nChannel = 0, P2PSend sendType = P2PSend.Reliable)
        {
            return false;
        }
    }
}
