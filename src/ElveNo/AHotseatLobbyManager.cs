using System;
using System.IO;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// The online hotseat lobby of the main menu: hosting or joining a lobby, and the cloud saves
    /// its players pass on to each other.
    /// </summary>
    public class AHotseatLobbyManager : MonoBehaviour
    {
        public static AHotseatLobbyManager Instance;

        /// <summary>
        /// Lobby member data keys.
        /// </summary>
        public static string cPlayerInfoKey_Num = "PlayerNum";
        public static string cPlayerInfoKey_ConfigID = "ConfigID";
        public static string cPlayerInfoKey_BonusName = "BonusName";
        public static string cPlayerInfoKey_Color = "Color";
        public static string cPlayerInfoKey_PRILALIOName = "PRILALIOName";
        public static string cPlayerInfoKey_PDXID = "PDXID";
        public static string cPlayerInfoKey_Name = "Name";
        public static string cPlayerInfoKey_SaveURL = "SaveURL";

        /// <summary>
        /// Colour of a lobby player who has not picked one.
        /// </summary>
        public static string cUnspecifiedColorAsString = "";

        /// <summary>
        /// Folder of the hotseat saves in cloud storage.
        /// </summary>
        public static string cHotseatRemoteFolder = "HOTSEAT";

        /// <summary>
        /// The lobby screen.
        /// </summary>
        public GameObject LobbyPanel;

        /// <summary>
        /// Dialog showing the progress of a hotseat save upload.
        /// </summary>
        public GameObject UploadSaveConfirmDialog;

        protected AHotSeatLobbyState LobbyState = AHotSeatLobbyState.HSLS_Uncommitted;
        protected bool IsLobbyHost;
        protected bool HasDoneSetup;

        void Awake()
        {
            Instance = this;
        }

        public void SafeSetup()
        {
            if (HasDoneSetup)
            {
                return;
            }
            HasDoneSetup = true;
            Instance = this;

            LobbyState = AHotSeatLobbyState.HSLS_Uncommitted;
            IsLobbyHost = false;
            if (LobbyPanel != null)
            {
                LobbyPanel.SetActive(false);
            }
        }

        public static void Activate(bool isJoiningLobby)
        {
            throw new NotImplementedException("unwritten: AHotseatLobbyManager.Activate");
        }

        /// <summary>
        /// Hides the lobby screen, leaving any lobby first.
        /// </summary>
        public static void Deactivate()
        {
            if (Instance == null)
            {
                return;
            }
            Instance.DisconnectFromLobbyManager();
            if (Instance.LobbyPanel != null)
            {
                Instance.LobbyPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Leaves the lobby; nothing to do when not in one.
        /// </summary>
        public void DisconnectFromLobbyManager()
        {
            if (!IsInActiveLobby())
            {
                return;
            }
            throw new NotImplementedException("unwritten: AHotseatLobbyManager.DisconnectFromLobbyManager");
        }

        public bool IsInActiveLobby()
        {
            return LobbyState != AHotSeatLobbyState.HSLS_Uncommitted;
        }

        public bool IsHost()
        {
            return IsInActiveLobby() && IsLobbyHost;
        }

        public bool IsClient()
        {
            return IsInActiveLobby() && !IsLobbyHost;
        }

        /// <summary>
        /// Where a local hotseat save file goes in cloud storage.
        /// </summary>
        public static string GetHotseatSaveRemoteFilepath(string localFilepath)
        {
            return cHotseatRemoteFolder + "/" + Path.GetFileName(localFilepath);
        }

        public void PendingUploadSuccess(ACloudSavePair cloudSavePair)
        {
            throw new NotImplementedException("unwritten: AHotseatLobbyManager.PendingUploadSuccess");
        }

        public void PendingUploadFailure(ACloudSavePair cloudSavePair)
        {
            throw new NotImplementedException("unwritten: AHotseatLobbyManager.PendingUploadFailure");
        }
    }
}
