using System;
using System.Collections.Generic;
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

        /// <summary>
        /// The hotseat games this player knows of, by game ID.
        /// </summary>
        public Dictionary<string, AHotseatGameInfo> HotseatGames = new Dictionary<string, AHotseatGameInfo>();

        /// <summary>
        /// Uploads read back from ".pending" files, waiting for the one under way to finish.
        /// </summary>
        protected Queue<ACloudSavePair> QueuedUploads = new Queue<ACloudSavePair>();

        void Awake()
        {
            Instance = this;
        }

        void Update()
        {
            // The next resumed upload starts once the one under way has been answered
            if (QueuedUploads.Count > 0)
            {
                ProcessNextQueuedUpload();
            }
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

        /// <summary>
        /// Shows the lobby screen and resumes the uploads a former run left pending. The cloud
        /// needs a logged-in account: without one the lobby stays closed.
        /// </summary>
        public static void Activate(bool isJoiningLobby)
        {
            if (Instance == null)
            {
                ALogger.LogWarning("No hotseat lobby manager");
                return;
            }
            Instance.SafeSetup();
            if (!IsCloudAvailable())
            {
                ALogger.LogWarning("Hotseat lobby needs a PRILALIO login");
                return;
            }
            Instance.IsLobbyHost = !isJoiningLobby;
            if (Instance.LobbyPanel != null)
            {
                Instance.LobbyPanel.SetActive(true);
            }
            Instance.ResumePendingUploads();
        }

        public static bool IsCloudAvailable()
        {
            return AParadoxSDKManager.Instance != null && AParadoxSDKManager.Instance.IsLoggedIn;
        }

        /// <summary>
        /// Reads every ".pending" file of the hotseat save folder and uploads what each still lacks,
        /// one pair after the other.
        /// </summary>
        public void ResumePendingUploads()
        {
            string folder = ASaveGameHelper.GetSaveGamePath(ASaveDirectoryType.SDT_CloudHotseat);
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string pendingFile in Directory.GetFiles(folder, "*" + ASaveGameHelper.cPendingUploadExtension))
            {
                ACloudSavePair pair = ASaveGameHelper.LoadPendingUploadDataFile(pendingFile);
                if (pair == null)
                {
                    continue;
                }
                pair.PendingUploadFilepath = pendingFile;
                GetOrAddGame(pair.GameID).PendingUpload = pair;
                QueuedUploads.Enqueue(pair);
            }
            ProcessNextQueuedUpload();
        }

        protected void ProcessNextQueuedUpload()
        {
            if (ASaveGameHelper.PendingCloudSavePair != null || QueuedUploads.Count == 0 || !IsCloudAvailable())
            {
                return;
            }
            ASaveGameHelper.ProcessCloudSavePair(QueuedUploads.Dequeue());
        }

        public AHotseatGameInfo GetOrAddGame(string gameID)
        {
            string key = gameID ?? "";
            AHotseatGameInfo info;
            if (!HotseatGames.TryGetValue(key, out info))
            {
                info = new AHotseatGameInfo();
                info.GameID = key;
                HotseatGames[key] = info;
            }
            return info;
        }

        /// <summary>
        /// Where a hotseat game's save file lies on this machine.
        /// </summary>
        public static string GetHotseatSaveLocalFilepath(string gameID)
        {
            return ASaveGameHelper.GetSaveGamePath(ASaveDirectoryType.SDT_CloudHotseat) + "/HOTSEAT-" + gameID + ASaveGameHelper.cSaveExtension;
        }

        /// <summary>
        /// Saves the running game as the hotseat game's save and info, and uploads both to the cloud
        /// for the next player.
        /// </summary>
        public static bool UploadHotseatGame(string gameID)
        {
            if (!IsCloudAvailable())
            {
                ALogger.LogWarning("Hotseat cloud save needs a PRILALIO login");
                return false;
            }
            string saveFile = GetHotseatSaveLocalFilepath(gameID);
            string errorText;
            ASaveGameInfo saveInfo = AApplicationState.Instance.SaveGame(saveFile, false, out errorText, false, true);
            if (saveInfo == null)
            {
                ALogger.LogWarning("Hotseat save failed: " + errorText);
                return false;
            }
            // In a game the lobby (part of the main menu) is gone: its bookkeeping waits for it
            if (Instance != null)
            {
                AHotseatGameInfo game = Instance.GetOrAddGame(gameID);
                game.SaveGameInfo = saveInfo;
                game.MyLastSaveTime = DateTime.Now;
                game.ProcessingState = AHotseatGameProcessingState.HSGPS_HasPendingUploads;
            }
            ASaveGameHelper.UploadHotseatFilesToPRILALIOCloud(saveFile, saveFile + ASaveGameHelper.cSaveInfoExtension, gameID);
            return true;
        }

        /// <summary>
        /// The lobby's new game: the new-game settings open, and the game launched from them is a
        /// cloud hotseat game hosted by this player.
        /// </summary>
        public void OnNewGameButtonClicked()
        {
            AMainMenuPanel.Instance.ShowNewGameSettings();
            LobbyState = AHotSeatLobbyState.HSLS_HostConfiguringGame;
            IsLobbyHost = true;
        }

        /// <summary>
        /// The lobby's turn entry: the hotseat game's ID is typed in, and its save and info are
        /// fetched from the account's cloud storage.
        /// </summary>
        public void OnJoinGameButtonClicked()
        {
            AUIHelpers.DialogTextEntry(AStringTable.Instance.GetString("UI-HotSeat-EnterGameID"), "", (string gameID) => DownloadHotseatGame(gameID, null, null));
        }

        /// <summary>
        /// Fetches another player's hotseat save and info by their public addresses (null: the
        /// files of this account's cloud storage), and loads the game to continue its turn.
        /// </summary>
        public void DownloadHotseatGame(string gameID, string saveURL, string infoURL)
        {
            AHotseatGameInfo game = GetOrAddGame(gameID);
            if (!IsCloudAvailable())
            {
                ALogger.LogWarning("Hotseat download needs a PRILALIO login");
                return;
            }
            string saveFile = GetHotseatSaveLocalFilepath(gameID);
            game.ProcessingState = AHotseatGameProcessingState.HSGPS_WaitingOnOthersInfoDL;
            FetchFile(infoURL, saveFile + ASaveGameHelper.cSaveInfoExtension, (ACloudServiceResult infoResult) =>
            {
                if (!infoResult.Success)
                {
                    ALogger.LogWarning("Hotseat info download failed: " + infoResult.ErrorMsg);
                    game.ProcessingState = AHotseatGameProcessingState.HSGPS_Unprocessed;
                    return;
                }
                game.ProcessingState = AHotseatGameProcessingState.HSGPS_WaitingOnPrevPlayerSaveDL;
                FetchFile(saveURL, saveFile, (ACloudServiceResult saveResult) =>
                {
                    if (!saveResult.Success)
                    {
                        ALogger.LogWarning("Hotseat save download failed: " + saveResult.ErrorMsg);
                        game.ProcessingState = AHotseatGameProcessingState.HSGPS_Unprocessed;
                        return;
                    }
                    game.ProcessingState = AHotseatGameProcessingState.HSGPS_FullyProcessed;
                    game.SaveGameToLoad = saveFile;
                    game.IsReadyForMeToPlay = true;
                    Deactivate();
                    AApplicationState.Instance.LoadGame(saveFile, ASaveDirectoryType.SDT_CloudHotseat);
                }, ASaveGameHelper.cPendingSaveData);
            }, ASaveGameHelper.cPendingInfoData);
        }

        protected static void FetchFile(string url, string localPath, CloudResultDelegate resultCallback, string gameContext)
        {
            if (url == null)
            {
                AParadoxSDKManager.Instance.DownloadFileFromCloud(GetHotseatSaveRemoteFilepath(localPath), localPath, resultCallback, gameContext);
            }
            else
            {
                AParadoxSDKManager.Instance.DownloadPublicFile(url, localPath, resultCallback, gameContext);
            }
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
            LobbyState = AHotSeatLobbyState.HSLS_Uncommitted;
            IsLobbyHost = false;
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

        /// <summary>
        /// Both files of a pair are stored: the game is up to date in the cloud, and its public save
        /// address goes to the local player for the others to fetch.
        /// </summary>
        public void PendingUploadSuccess(ACloudSavePair cloudSavePair)
        {
            if (cloudSavePair != null)
            {
                AHotseatGameInfo game = GetOrAddGame(cloudSavePair.GameID);
                game.PendingUpload = null;
                game.ProcessingState = AHotseatGameProcessingState.HSGPS_FullyProcessed;
                string saveURL = AParadoxSDKManager.Instance != null ? AParadoxSDKManager.Instance.GetPublicURL(cloudSavePair.SaveFile.RemotePath) : null;
                if (!string.IsNullOrEmpty(saveURL) && AGame.Instance != null && AGame.Instance.CurrPlayer != null)
                {
                    AGame.Instance.CurrPlayer.PublicSaveURL = saveURL;
                }
            }
            ProcessNextQueuedUpload();
        }

        /// <summary>
        /// An upload stopped: the game keeps the pair, resumed from its ".pending" file next time.
        /// </summary>
        public void PendingUploadFailure(ACloudSavePair cloudSavePair)
        {
            if (cloudSavePair == null)
            {
                return;
            }
            AHotseatGameInfo game = GetOrAddGame(cloudSavePair.GameID);
            game.PendingUpload = cloudSavePair;
            game.ProcessingState = AHotseatGameProcessingState.HSGPS_HasPendingUploads;
        }
    }
}
