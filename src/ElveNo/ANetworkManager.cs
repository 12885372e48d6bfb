using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Online play: whether this game is hosting or joined to another, which player is local, and
    /// the phase sync between host and clients. Offline it is neither host nor client.
    /// </summary>
    public class ANetworkManager : MonoBehaviour
    {
        public static ANetworkManager Instance;

        public bool IsHost;
        public bool IsClient;

        /// <summary>
        /// Number of the player this machine plays in an online game.
        /// </summary>
        public int LocalPlayerNum = 1;

        /// <summary>
        /// Platform IDs of the users in the online game.
        /// </summary>
        public List<ulong> UserIDs = new List<ulong>();

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// True while an online game is hosted or joined.
        /// </summary>
        public static bool CheckIsOnline()
        {
            return Instance != null && Instance.IsOnlineGame();
        }

        /// <summary>
        /// Offline this machine runs the AI players; online only the host does.
        /// </summary>
        public static bool CheckHasAIAuthority()
        {
            if (!CheckIsOnline())
            {
                return true;
            }
            return Instance.IsHost;
        }

        public bool IsOnlineGame()
        {
            return IsHost || IsClient;
        }

        /// <summary>
        /// The local user's platform name; defaultName (or "") when not logged in.
        /// </summary>
        public static string GetLocalUserName(string defaultName = null, bool preferPRILALIO = false)
        {
            if (preferPRILALIO && AParadoxSDKManager.Instance != null && AParadoxSDKManager.Instance.IsLoggedIn)
            {
                string sdkName = AParadoxSDKManager.Instance.UserName;
                if (!string.IsNullOrEmpty(sdkName))
                {
                    return sdkName;
                }
            }
            if (ASteamManager.Instance != null && ASteamManager.Instance.IsLoggedOn())
            {
                return ASteamManager.Instance.GetUserName();
            }
            return defaultName ?? "";
        }

        /// <summary>
        /// The local user's platform ID; 0 when not logged in.
        /// </summary>
        public ulong GetLocalUserID()
        {
            if (ASteamManager.Instance != null && ASteamManager.Instance.IsLoggedOn())
            {
                return ASteamManager.Instance.GetUserPlatformID();
            }
            return 0;
        }

        public void SetLocalPlayer(int playerNum)
        {
            LocalPlayerNum = playerNum;
        }

        /// <summary>
        /// TCP port of online games.
        /// </summary>
        public int Port = cDefaultPort;
        public const int cDefaultPort = 7777;

        /// <summary>
        /// Host: one connection per client. Client: the one connection to the host.
        /// </summary>
        public List<ANetworkConnection> Connections = new List<ANetworkConnection>();

        /// <summary>
        /// This machine has said it is done with the current phase.
        /// </summary>
        public bool LocalReadyForPhaseAdvance;

        /// <summary>
        /// Client: the host's world arrived and is loaded. Host: its own world is up.
        /// </summary>
        public bool LocalMapLoadComplete;

        /// <summary>
        /// Host events received (client) or sent (host), in order.
        /// </summary>
        public List<NetworkEventType> ReceivedEvents = new List<NetworkEventType>();

        public event NetworkMessageDelegate MessageReceived;

        protected TcpListener Listener;
        protected ulong NextConnectionID = 2;
        protected float PhaseBeginTime;
        public const float cPhaseTimeLimit = 300f;

        public void SetupHost()
        {
            Disconnect();
            Listener = new TcpListener(IPAddress.Any, Port);
            Listener.Start();
            Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            IsHost = true;
            IsClient = false;
            LocalPlayerNum = 1;
            ResetPhaseFlags();
            ALogger.Log("Hosting online game on port " + Port);
        }

        /// <summary>
        /// Joins the host at the address typed in ("host" or "host:port").
        /// </summary>
        public void SetupClient(string hostAddress)
        {
            Disconnect();
            string host = (hostAddress ?? "").Trim();
            int port = Port;
            int colon = host.LastIndexOf(':');
            if (colon > 0 && int.TryParse(host.Substring(colon + 1), out int typedPort))
            {
                port = typedPort;
                host = host.Substring(0, colon);
            }
            ANetworkConnection conn = new ANetworkConnection();
            try
            {
                conn.Client = new TcpClient();
                conn.Client.NoDelay = true;
                conn.Client.Connect(host, port);
            }
            catch (SocketException exc)
            {
                ALogger.LogWarning("Could not connect to " + hostAddress + ": " + exc.Message);
                conn.Close();
                return;
            }
            conn.ID = 1;
            conn.DisplayName = host;
            Connections.Add(conn);
            LastReceivedCommandID = 0;
            IsClient = true;
            IsHost = false;
            ResetPhaseFlags();
            Send(conn, NewMessage(NetworkMessageType.NMT_Handshake, GetLocalUserName("Player")));
        }

        /// <summary>
        /// Leaves any online game; offline there is nothing to do.
        /// </summary>
        public void Disconnect()
        {
            if (!IsOnlineGame())
            {
                return;
            }
            foreach (ANetworkConnection conn in Connections)
            {
                if (conn.Client != null && conn.Client.Connected)
                {
                    TrySend(conn, NewMessage(NetworkMessageType.NMT_Disconnect, ""));
                }
                conn.Close();
            }
            Connections.Clear();
            if (Listener != null)
            {
                Listener.Stop();
                Listener = null;
            }
            IsHost = false;
            IsClient = false;
            LocalMapLoadComplete = false;
            LocalReadyForPhaseAdvance = false;
        }

        void OnDestroy()
        {
            Disconnect();
        }

        void Update()
        {
            if (!IsOnlineGame())
            {
                return;
            }
            if (IsHost && Listener != null)
            {
                while (Listener.Pending())
                {
                    ANetworkConnection conn = new ANetworkConnection();
                    conn.Client = Listener.AcceptTcpClient();
                    conn.Client.NoDelay = true;
                    conn.ID = NextConnectionID++;
                    Connections.Add(conn);
                }
            }
            foreach (ANetworkConnection conn in new List<ANetworkConnection>(Connections))
            {
                ReadMessages(conn);
            }
            if (IsHost && AGame.Instance != null && !AApplicationState.IsGameLoading())
            {
                // A new game launched by the host is up: its world goes out as a loaded one does
                if (!LocalMapLoadComplete)
                {
                    HostGameMapLoadComplete();
                }
                if (PendingMapSend)
                {
                    SendMapToClients();
                }
            }
        }

        protected ANetworkMessage NewMessage(NetworkMessageType type, string text)
        {
            ANetworkMessage msg = new ANetworkMessage();
            msg.MessageType = type;
            msg.FromID = IsHost ? 1UL : GetLocalUserID();
            msg.TextPayload = text ?? "";
            return msg;
        }

        /// <summary>
        /// A record is its header (XML size, byte buffer size), the message as XML, then its bytes.
        /// </summary>
        protected void Send(ANetworkConnection conn, ANetworkMessage msg)
        {
            if (!TrySend(conn, msg))
            {
                DropConnection(conn);
            }
        }

        protected static bool TrySend(ANetworkConnection conn, ANetworkMessage msg)
        {
            if (conn.Client == null)
            {
                return false;
            }
            byte[] buffer = msg.ByteBuffer ?? new byte[0];
            msg.ByteBufferSize = buffer.Length;
            MemoryStream xml = new MemoryStream();
            new XmlSerializer(typeof(ANetworkMessage)).Serialize(xml, msg);
            byte[] xmlBytes = xml.ToArray();
            MemoryStream record = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(record);
            writer.Write(xmlBytes.Length);
            writer.Write(buffer.Length);
            writer.Write(xmlBytes);
            writer.Write(buffer);
            writer.Flush();
            try
            {
                NetworkStream stream = conn.Client.GetStream();
                stream.Write(record.GetBuffer(), 0, (int)record.Length);
                return true;
            }
            catch (Exception exc) when (exc is IOException || exc is SocketException || exc is ObjectDisposedException || exc is InvalidOperationException)
            {
                ALogger.LogWarning("Network send failed: " + exc.Message);
                return false;
            }
        }

        protected void Broadcast(ANetworkMessage msg)
        {
            foreach (ANetworkConnection conn in new List<ANetworkConnection>(Connections))
            {
                Send(conn, msg);
            }
        }

        protected void ReadMessages(ANetworkConnection conn)
        {
            try
            {
                if (conn.Client == null)
                {
                    return;
                }
                if (conn.Client.Client == null)
                {
                    // The socket has been closed on this side
                    DropConnection(conn);
                    return;
                }
                int available = conn.Client.Available;
                if (available > 0)
                {
                    byte[] bytes = new byte[available];
                    int read = conn.Client.GetStream().Read(bytes, 0, available);
                    conn.RawStream.Seek(0, SeekOrigin.End);
                    conn.RawStream.Write(bytes, 0, read);
                }
                else if (conn.Client.Client.Poll(0, SelectMode.SelectRead) && conn.Client.Available == 0)
                {
                    // Readable with still nothing to read (data may arrive between the two checks): the other side has gone
                    DropConnection(conn);
                    return;
                }
            }
            catch (Exception exc) when (exc is IOException || exc is SocketException || exc is ObjectDisposedException || exc is InvalidOperationException)
            {
                DropConnection(conn);
                return;
            }

            while (true)
            {
                long unread = conn.RawStream.Length - conn.RawStreamReadPos;
                byte[] data = conn.RawStream.GetBuffer();
                if (conn.CurrentHeader == null)
                {
                    if (unread < 8)
                    {
                        break;
                    }
                    conn.CurrentHeader = new ANetworkMessageHeader();
                    conn.CurrentHeader.MessageSize = BitConverter.ToInt32(data, conn.RawStreamReadPos);
                    conn.CurrentHeader.BufferSize = BitConverter.ToInt32(data, conn.RawStreamReadPos + 4);
                    conn.RawStreamReadPos += 8;
                    continue;
                }
                int needed = conn.CurrentHeader.MessageSize + conn.CurrentHeader.BufferSize;
                if (unread < needed)
                {
                    break;
                }
                ANetworkMessage msg;
                using (MemoryStream xml = new MemoryStream(data, conn.RawStreamReadPos, conn.CurrentHeader.MessageSize))
                {
                    msg = (ANetworkMessage)new XmlSerializer(typeof(ANetworkMessage)).Deserialize(xml);
                }
                msg.ByteBuffer = new byte[conn.CurrentHeader.BufferSize];
                Buffer.BlockCopy(data, conn.RawStreamReadPos + conn.CurrentHeader.MessageSize, msg.ByteBuffer, 0, conn.CurrentHeader.BufferSize);
                conn.RawStreamReadPos += needed;
                bool consistent = msg.ByteBufferSize == conn.CurrentHeader.BufferSize;
                conn.CurrentHeader = null;
                if (!consistent)
                {
                    ALogger.LogWarning("Network message buffer size mismatch from " + conn.ID);
                    continue;
                }
                HandleMessage(conn, msg);
                if (conn.Client == null)
                {
                    return;
                }
            }
            // Drop the consumed bytes
            if (conn.RawStreamReadPos > 0 && conn.RawStreamReadPos == conn.RawStream.Length)
            {
                conn.RawStream.SetLength(0);
                conn.RawStreamReadPos = 0;
            }
        }

        protected void DropConnection(ANetworkConnection conn)
        {
            ALogger.LogWarning("Network connection lost: " + conn.DisplayName + " (" + conn.ID + ")");
            conn.Close();
            Connections.Remove(conn);
            if (IsClient && Connections.Count == 0)
            {
                // Without the host there is no online game
                IsClient = false;
                LocalMapLoadComplete = false;
            }
        }

        protected void HandleMessage(ANetworkConnection conn, ANetworkMessage msg)
        {
            switch (msg.MessageType)
            {
                case NetworkMessageType.NMT_Handshake:
                    if (IsHost)
                    {
                        conn.DisplayName = msg.TextPayload;
                        conn.PrilalioID = msg.FromID.ToString(CultureInfo.InvariantCulture);
                        if (!UserIDs.Contains(msg.FromID))
                        {
                            UserIDs.Add(msg.FromID);
                        }
                        Send(conn, NewMessage(NetworkMessageType.NMT_Handshake, GetLocalUserName("Host")));
                    }
                    else
                    {
                        conn.DisplayName = msg.TextPayload;
                    }
                    break;
                case NetworkMessageType.NMT_Disconnect:
                    DropConnection(conn);
                    break;
                case NetworkMessageType.NTM_Event:
                    NetworkEventType eventType;
                    if (Enum.TryParse(msg.TextPayload, out eventType))
                    {
                        OnHostEvent(eventType);
                    }
                    break;
                case NetworkMessageType.NTM_SyncArchive:
                    // The host's world: load it as the online game
                    if (IsClient && AApplicationState.Instance != null)
                    {
                        int seat;
                        if (int.TryParse(msg.TextPayload, NumberStyles.Integer, CultureInfo.InvariantCulture, out seat))
                        {
                            SetLocalPlayer(seat);
                        }
                        AApplicationState.Instance.LoadGame(ASaveGameHelper.GetSaveGamePath(ASaveDirectoryType.SDT_NetworkMultiplayer) + "/ONLINE" + ASaveGameHelper.cSaveExtension,
                            ASaveDirectoryType.SDT_NetworkMultiplayer, new MemoryStream(msg.ByteBuffer));
                    }
                    break;
                case NetworkMessageType.NTM_MapLoadComplete:
                    conn.MapLoadComplete = true;
                    break;
                case NetworkMessageType.NTM_GamePhaseReady:
                    conn.ReadyForPhaseAdvance = true;
                    break;
                case NetworkMessageType.NTM_GamePhaseNotification:
                    ApplyPhaseNotification(msg.TextPayload);
                    break;
                case NetworkMessageType.NTM_GameCommand:
                    ReceiveGameCommand(conn, msg);
                    break;
            }
            if (MessageReceived != null)
            {
                MessageReceived(conn, msg);
            }
        }

        protected void OnHostEvent(NetworkEventType eventType)
        {
            ReceivedEvents.Add(eventType);
            if (eventType == NetworkEventType.NET_GameLaunchBegin && AMainMenuPanel.Instance != null)
            {
                AMainMenuPanel.Instance.OnOnlineClientGameLaunch();
            }
        }

        public void SendHostEventMessage(NetworkEventType eventType)
        {
            if (!IsHost)
            {
                return;
            }
            ReceivedEvents.Add(eventType);
            Broadcast(NewMessage(NetworkMessageType.NTM_Event, eventType.ToString()));
        }

        protected void ResetPhaseFlags()
        {
            LocalReadyForPhaseAdvance = false;
            foreach (ANetworkConnection conn in Connections)
            {
                conn.ReadyForPhaseAdvance = false;
            }
            PhaseBeginTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// The number of the player a client connection plays: the player carrying its platform ID,
        /// else the seats after the host's in connection order.
        /// </summary>
        protected int GetConnectionPlayerNum(ANetworkConnection conn)
        {
            if (AGame.Instance != null && !string.IsNullOrEmpty(conn.PrilalioID) && conn.PrilalioID != "0")
            {
                foreach (APlayer p in AGame.Instance.Players)
                {
                    if (p.IsReal() && p.PlayerType == APlayerType.PT_Human && p.PlatformID == conn.PrilalioID && p.PlayerNum != LocalPlayerNum)
                    {
                        return p.PlayerNum;
                    }
                }
            }
            return LocalPlayerNum + 1 + Connections.IndexOf(conn);
        }

        /// <summary>
        /// Host, each frame of an online game: once every client has the map, move to the next phase
        /// when it runs by itself, or when the player whose phase it is has said ready.
        /// </summary>
        public void HostCheckPhaseAdvance()
        {
            AGame game = AGame.Instance;
            if (!IsHost || game == null || game.IsGameOver || !AllMapsLoaded())
            {
                return;
            }
            bool advance;
            // Offline the upkeep managers move those phases on; online the host paces every phase
            // but the players' own
            if (game.CurrentPhase != GamePhase.cPhasePlayerAction || game.DoesPhaseAutoAdvance(game.CurrentPhase))
            {
                advance = game.NextPhaseTargetFrame > 0 && game.FrameCount >= game.NextPhaseTargetFrame &&
                    !ACommandManager.Instance.HasAnyQueuedOrPendingCommands() && game.IsCardQueueEmpty();
            }
            else
            {
                advance = IsCurrentPlayerReady();
            }
            if (!advance)
            {
                return;
            }

            // The single-player order of phases and players, decided here and sent to everyone
            GamePhase phase = game.CurrentPhase;
            if (phase == GamePhase.cPhaseEnd)
            {
                phase = GamePhase.cPhaseTurnStart;
            }
            else
            {
                int next = (int)phase + 1;
                if (next == (int)GamePhase.cPhaseEnd)
                {
                    game.AdvanceToNextPlayer();
                }
                phase = (GamePhase)next;
            }
            string notification = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", (int)phase, game.GetCurrentPlayerNum(), game.TurnCount);
            Broadcast(NewMessage(NetworkMessageType.NTM_GamePhaseNotification, notification));
            ApplyPhaseNotification(notification);
        }

        protected bool IsCurrentPlayerReady()
        {
            AGame game = AGame.Instance;
            int current = game.GetCurrentPlayerNum();
            foreach (ANetworkConnection conn in Connections)
            {
                if (GetConnectionPlayerNum(conn) == current)
                {
                    return conn.ReadyForPhaseAdvance;
                }
            }
            // The host's own player, the AI and the neutrals
            return LocalReadyForPhaseAdvance;
        }

        protected bool AllMapsLoaded()
        {
            if (!LocalMapLoadComplete)
            {
                return false;
            }
            foreach (ANetworkConnection conn in Connections)
            {
                if (!conn.MapLoadComplete)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// "phase,player,turn" from the host: every machine moves to that phase and player.
        /// </summary>
        protected void ApplyPhaseNotification(string notification)
        {
            ResetPhaseFlags();
            string[] parts = (notification ?? "").Split(',');
            int phase, playerNum;
            if (parts.Length < 2 || !int.TryParse(parts[0], out phase) || !int.TryParse(parts[1], out playerNum))
            {
                ALogger.LogWarning("Bad phase notification: " + notification);
                return;
            }
            AGame game = AGame.Instance;
            if (game == null)
            {
                return;
            }
            APlayer player = null;
            foreach (APlayer p in game.Players)
            {
                if (p.PlayerNum == playerNum)
                {
                    player = p;
                    break;
                }
            }
            if (player == null)
            {
                ALogger.LogWarning("Phase notification for unknown player " + playerNum);
                return;
            }
            game.CurrentPhase = (GamePhase)phase;
            game.DoNetworkGamePhase(player);
            if (ACommandManager.Instance != null && player.PlayerNum == LocalPlayerNum && (GamePhase)phase == GamePhase.cPhaseTurnStart)
            {
                ACommandManager.Instance.SetCommandLocked(false);
            }
        }

        /// <summary>
        /// This machine is done with the phase: the host notes it, a client tells the host.
        /// </summary>
        public void SetReadyForNextPhase()
        {
            if (LocalReadyForPhaseAdvance)
            {
                return;
            }
            LocalReadyForPhaseAdvance = true;
            if (IsClient)
            {
                Broadcast(NewMessage(NetworkMessageType.NTM_GamePhaseReady, ((int)(AGame.Instance != null ? AGame.Instance.CurrentPhase : GamePhase.cPhaseTurnStart)).ToString(CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Ready machines and connected machines (host included), and the time left of the phase.
        /// </summary>
        public void GetReadyPlayerInfo(out int readyPlayersCount, out int alivePlayersCount, out float timeRemaining)
        {
            readyPlayersCount = LocalReadyForPhaseAdvance ? 1 : 0;
            alivePlayersCount = 1;
            foreach (ANetworkConnection conn in Connections)
            {
                alivePlayersCount++;
                if (conn.ReadyForPhaseAdvance)
                {
                    readyPlayersCount++;
                }
            }
            timeRemaining = Mathf.Max(0f, cPhaseTimeLimit - (Time.realtimeSinceStartup - PhaseBeginTime));
        }

        /// <summary>
        /// The host's world is up: it goes to every client, which loads it and answers when done.
        /// </summary>
        public void HostGameMapLoadComplete()
        {
            LocalMapLoadComplete = true;
            // Sent once the load has finished (see Update)
            PendingMapSend = IsHost;
        }

        protected bool PendingMapSend;

        protected void SendMapToClients()
        {
            PendingMapSend = false;
            // Everyone starts the game's phase afresh
            ResetPhaseFlags();
            if (AApplicationState.Instance == null)
            {
                return;
            }
            SendHostEventMessage(NetworkEventType.NET_BeginBufferSync);
            MemoryStream customState, worldState;
            string debugCustomState;
            AApplicationState.Instance.SaveGameToMemory("ONLINE", false, out customState, out worldState, out debugCustomState);
            // Each client's copy names the player it plays
            foreach (ANetworkConnection conn in new List<ANetworkConnection>(Connections))
            {
                ANetworkMessage msg = NewMessage(NetworkMessageType.NTM_SyncArchive, GetConnectionPlayerNum(conn).ToString(CultureInfo.InvariantCulture));
                msg.ByteBuffer = worldState.ToArray();
                Send(conn, msg);
            }
        }

        /// <summary>
        /// The client has loaded the host's world: it tells the host.
        /// </summary>
        public void ClientGameMapLoadComplete()
        {
            LocalMapLoadComplete = true;
            if (IsClient)
            {
                Broadcast(NewMessage(NetworkMessageType.NTM_MapLoadComplete, ""));
            }
        }

        /// <summary>
        /// Client: the ID of the last command the host ordered that reached this machine.
        /// </summary>
        public int LastReceivedCommandID;

        /// <summary>
        /// Host: the commands of clients it refused, with the reason (newest last).
        /// </summary>
        public List<string> RefusedCommands = new List<string>();

        /// <summary>
        /// A command made on this machine. The host orders it at once (the next command ID), sends
        /// it to every client and issues it here; a client asks the host, and issues it when the
        /// host's order comes back.
        /// </summary>
        public void SendGameCommand(CommandType type, int playerNum, string[] args)
        {
            if (IsHost)
            {
                HostOrderGameCommand(type, playerNum, args);
            }
            else if (IsClient)
            {
                Broadcast(NewGameCommandMessage(0, type, playerNum, args));
            }
        }

        protected void HostOrderGameCommand(CommandType type, int playerNum, string[] args)
        {
            int commandID = ++ACommandManager.Instance.ExecutableCommandID;
            Broadcast(NewGameCommandMessage(commandID, type, playerNum, args));
            ACommandManager.Instance.IssueNetworkCommand(commandID, type, playerNum, args);
        }

        /// <summary>
        /// "commandID,type,player" as text, the arguments in the byte buffer.
        /// </summary>
        protected ANetworkMessage NewGameCommandMessage(int commandID, CommandType type, int playerNum, string[] args)
        {
            ANetworkMessage msg = NewMessage(NetworkMessageType.NTM_GameCommand,
                string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", commandID, (int)type, playerNum));
            MemoryStream buffer = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(buffer);
            writer.Write(args.Length);
            foreach (string arg in args)
            {
                writer.Write(arg ?? "");
            }
            writer.Flush();
            msg.ByteBuffer = buffer.ToArray();
            return msg;
        }

        protected void ReceiveGameCommand(ANetworkConnection conn, ANetworkMessage msg)
        {
            string[] parts = (msg.TextPayload ?? "").Split(',');
            int commandID, typeValue, playerNum;
            string[] args;
            try
            {
                BinaryReader reader = new BinaryReader(new MemoryStream(msg.ByteBuffer ?? new byte[0]));
                args = new string[reader.ReadInt32()];
                for (int i = 0; i < args.Length; ++i)
                {
                    args[i] = reader.ReadString();
                }
            }
            catch (Exception exc) when (exc is EndOfStreamException || exc is IOException || exc is OverflowException)
            {
                args = null;
            }
            if (args == null || parts.Length != 3 || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out commandID) ||
                !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out typeValue) ||
                !int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out playerNum))
            {
                ALogger.LogWarning("Bad game command from " + conn.ID + ": " + msg.TextPayload);
                return;
            }
            CommandType type = (CommandType)typeValue;
            if (AGame.Instance == null || ACommandManager.Instance == null)
            {
                return;
            }

            if (IsHost)
            {
                // A client asks: only for its own player, in that player's turn
                string refusal = null;
                AGame game = AGame.Instance;
                if (playerNum != GetConnectionPlayerNum(conn))
                {
                    refusal = "player " + playerNum + " is not played by " + conn.DisplayName;
                }
                else if (game.GetCurrentPlayerNum() != playerNum || (game.CurrentPhase != GamePhase.cPhaseTurnStart && game.CurrentPhase != GamePhase.cPhasePlayerAction))
                {
                    refusal = "it is not the turn of player " + playerNum;
                }
                if (refusal != null)
                {
                    RefusedCommands.Add(type + ": " + refusal);
                    ALogger.LogWarning("Command " + type + " refused: " + refusal);
                    return;
                }
                HostOrderGameCommand(type, playerNum, args);
            }
            else if (IsClient)
            {
                // The host's order: each command once, in order
                if (commandID <= LastReceivedCommandID)
                {
                    ALogger.LogWarning("Game command " + commandID + " arrived again");
                    return;
                }
                LastReceivedCommandID = commandID;
                if (commandID > ACommandManager.Instance.ExecutableCommandID)
                {
                    ACommandManager.Instance.ExecutableCommandID = commandID;
                }
                ACommandManager.Instance.IssueNetworkCommand(commandID, type, playerNum, args);
            }
        }

        public void Capture(ANetworkManagerState state)
        {
            state.UserIDs = new List<ulong>(UserIDs);
        }

        public void Apply(ANetworkManagerState state)
        {
            UserIDs = (state.UserIDs != null) ? new List<ulong>(state.UserIDs) : new List<ulong>();
        }
    }
}
