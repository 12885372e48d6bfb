using System;
using System.Collections.Generic;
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
                throw new NotImplementedException("unwritten: ANetworkManager.GetLocalUserName");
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

        public void SetupHost()
        {
            throw new NotImplementedException("unwritten: ANetworkManager.SetupHost");
        }

        public void SetupClient(string hostAddress)
        {
            throw new NotImplementedException("unwritten: ANetworkManager.SetupClient");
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
            throw new NotImplementedException("unwritten: ANetworkManager.Disconnect");
        }

        public void SendHostEventMessage(NetworkEventType eventType)
        {
            throw new NotImplementedException("unwritten: ANetworkManager.SendHostEventMessage");
        }

        public void HostCheckPhaseAdvance()
        {
            throw new NotImplementedException("unwritten: ANetworkManager.HostCheckPhaseAdvance");
        }

        public void SetReadyForNextPhase()
        {
            throw new NotImplementedException("unwritten: ANetworkManager.SetReadyForNextPhase");
        }

        public void GetReadyPlayerInfo(out int readyPlayersCount, out int alivePlayersCount, out float timeRemaining)
        {
            throw new NotImplementedException("unwritten: ANetworkManager.GetReadyPlayerInfo");
        }

        public void HostGameMapLoadComplete()
        {
            throw new NotImplementedException("unwritten: ANetworkManager.HostGameMapLoadComplete");
        }

        public void ClientGameMapLoadComplete()
        {
            throw new NotImplementedException("unwritten: ANetworkManager.ClientGameMapLoadComplete");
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
