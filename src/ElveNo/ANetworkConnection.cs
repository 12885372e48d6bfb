/*
 * Keeps per-peer connection state: a TCP client, an ID, display name, phase and map-load flags,
 * and a byte buffer with a read position and current header. Two plain classes carry checksum
 * request and finalize data, each keyed by command ID and sender ID.
 */
using System.IO;
using System.Net.Sockets;

namespace ElveNo
{
    public class ANetworkConnection
    {
        public TcpClient Client;
        public ulong ID;
        public string DisplayName;
        public bool ReadyForPhaseAdvance;
        public bool MapLoadComplete;
        public bool DisconnectWarning1;
        public bool DisconnectWarning2;

        public ANetworkMessageHeader CurrentHeader;
        public MemoryStream RawStream = new MemoryStream();
        public int RawStreamReadPos;

        public string PrilalioID;

        /// <summary>
        /// Clearing Client afterwards makes any repeat call skip the close.
        /// </summary>
        public void Close()
        {
            if (Client != null)
                Client.Close();
            Client = null;
        }
    }

    public class AChecksumRequest
    {
        public string ContextText;
        public string TargetText;
        public string RemoteChecksum;
        public int PlayerNum = -1;
        public int CommandID;
        public ulong FromID;
    }

    public class AChecksumFinalize
    {
        public int CommandID;
        public ulong FromID;
    }
}
