/*
 * Finds, lists and deletes save files on local disk and in Steam Cloud, and runs a two-step cloud
 * upload of a hotseat save: first the save file, then its info file.
 * UploadHotseatFilesToPRILALIOCloud builds an ACloudSavePair and hands it to ProcessCloudSavePair.
 * That method stores the pair in the shared static PendingCloudSavePair and starts whichever step
 * is not yet stored. Each upload callback goes to OnPRILALIOCloudUploadResponse, which uses the
 * result's context tag to pick the next step. A failure writes the pair to a pending file, which
 * LoadPendingUploadDataFile can read back for a later call to ProcessCloudSavePair. Only one pair
 * is tracked at a time, and callbacks for a replaced pair are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
namespace ElveNo
{
    //--------------------------------------------------------------------------------------------
    // Utility functions for loading and saving games.
    public class ASaveGameHelper
    {
        //--------------------------------------------------------------------------------------------
        public static String GetSaveGamePath(ASaveDirectoryType saveDirectoryType)
        {
            // The result is built by plain concatenation: base path, then a subdirectory for the
            // type, then "/Saves". For example, SDT_NetworkMultiplayer gives persistentDataPath +
            // "/ONLINE/Saves", while SDT_Default and any type not matched below give
            // persistentDataPath + "/Saves".
            string path = Application.persistentDataPath;
            string subpath = "";
            string savePath = cPrimarySavesSubDirectory;

            if (saveDirectoryType == ASaveDirectoryType.SDT_NetworkMultiplayer)
            {
                subpath = cOnlineSavesSubDirectory;
            }
            else if (saveDirectoryType == ASaveDirectoryType.SDT_CloudHotseat)
            {
                subpath = cCloudHotseatSavesSubDirectory;
            }
            else if (saveDirectoryType == ASaveDirectoryType.SDT_SteamCloudSingleplayer)
            {
                if (ASteamManager.GetSteamFeatureState(ASteamFeature.ASF_CloudStorage) == ASteamFeatureState.SFS_FullyEnabled)
                {
                    subpath = ASteamManager.Instance.GetUserName();
                    // For Steam Cloud the base path is dropped, so the result is relative, such as
                    // "name/Saves" (just "/Saves" when the user name is null).
                    // GetNewSaveGameFilename checks this path with DoesRemoteFileExist instead of
                    // File.Exists.
                    path = "";
                    if (subpath == null) subpath = "";
                }
                else
                {
                    ALogger.LogWarning("Request for Steam Cloud save path but Steam Cloud is not fully enabled.");
                    // An empty string signals that Steam Cloud cannot be used; callers must check
                    // for it.
                    return "";
                }
            }
            return path + subpath + savePath;
        }

        //--------------------------------------------------------------------------
        public static String GetPendingUploadFilepath(ASaveDirectoryType saveDirectoryType, String gameID)
        {
            // For example, SDT_CloudHotseat with gameID "42" gives persistentDataPath +
            // "/CLOUDHOTSEAT/Saves/HOTSEAT-42.pending".
            String savePath = GetSaveGamePath(saveDirectoryType);
            return savePath + "/HOTSEAT-" + gameID + cPendingUploadExtension;
        }

        //--------------------------------------------------------------------------
        public static String GetNewSaveGameFilename(ASaveDirectoryType saveType, int maxSlots)
        {
            // A default-type request from an online host is redirected to the multiplayer folder,
            // so host saves go to "/ONLINE/Saves". An online client keeps SDT_Default.
            if (saveType == ASaveDirectoryType.SDT_Default && ANetworkManager.CheckIsOnline() )
            {
                if ( ANetworkManager.Instance.IsHost)
                {
                    saveType = ASaveDirectoryType.SDT_NetworkMultiplayer;
                }
            }
            else if (saveType == ASaveDirectoryType.SDT_SteamCloudSingleplayer)
            {
                // Checked here so that the method returns "" before any slot is probed.
                if (ASteamManager.GetSteamFeatureState(ASteamFeature.ASF_CloudStorage) != ASteamFeatureState.SFS_FullyEnabled)
                {
                    ALogger.LogWarning( String.Format("GetNewSaveGameFilename invoked for {0} but SteamCloud not fully enabled.", saveType));
                    return "";
                }
            }
            String path = GetSaveGamePath(saveType);
            String filepath;

            // Linear search for the first unused slot number, with names zero-padded to five
            // digits: slot 3 gives ".../SAVE00003.save". When maxSlots is zero or negative the
            // loop never runs and "" is returned. Each probe is one existence check, which for
            // Steam Cloud is a remote query, so the cost grows with the number of filled slots.
            for (int count = 0; count < maxSlots; ++count)
            {
                filepath = String.Format("{0}/SAVE{1:D5}.save", path, count);
                bool exists;
                if (saveType == ASaveDirectoryType.SDT_SteamCloudSingleplayer)
                {
                    exists = ASteamManager.Instance.DoesRemoteFileExist(filepath);
                }
                else
                {
                    exists = File.Exists(filepath);
                }
                if (!exists)
                {
                    return filepath;
                }
            }
            ALogger.LogWarning("GetNewSaveGameFilename could not find an empty save slot at " + path + ".");
            return "";
        }


        //--------------------------------------------------------------------------
        public static List<ASaveGameInfo> LoadSaveGameInfoList(ref ASaveDirectoryType saveType)
        {
            // saveType is passed by ref so the caller learns any redirect to the multiplayer
            // folder. The Steam Cloud branch returns before that redirect, so it leaves saveType
            // unchanged.
            if (saveType == ASaveDirectoryType.SDT_SteamCloudSingleplayer)
            {
                return LoadSteamCloudSaveGameInfoFiles();
            }

            // Unlike GetNewSaveGameFilename, this redirect applies to any non-Steam type, not only
            // SDT_Default. For example, an online host asking for SDT_CloudHotseat gets the
            // multiplayer folder.
            if (ANetworkManager.CheckIsOnline() )
            {
                if (ANetworkManager.Instance.IsHost)
                {
                    saveType = ASaveDirectoryType.SDT_NetworkMultiplayer;
                }
            }

            String savePath = GetSaveGamePath(saveType);
            return LoadLocalSaveGameInfoFiles(savePath);
        }

        //--------------------------------------------------------------------------
        protected static List<ASaveGameInfo> LoadSteamCloudSaveGameInfoFiles()
        {
            // The list stays empty when Steam Cloud is not fully enabled, so callers handle "no
            // cloud" the same as "no cloud saves".
            List<ASaveGameInfo> saveGameList = new List<ASaveGameInfo>();
            if (ASteamManager.GetSteamFeatureState(ASteamFeature.ASF_CloudStorage) == ASteamFeatureState.SFS_FullyEnabled)
            {
                List<String> remoteFilepaths = new List<String>(ASteamManager.Instance.GetRemoteFiles());
                foreach (String filepath in remoteFilepaths)
                {
                    // The name only has to contain the info extension somewhere, not end with it.
                    // A file whose stream comes back null is skipped.
                    if (filepath.Contains(cSaveInfoExtension))
                    {
                        MemoryStream memoryStream = ASteamManager.Instance.LoadRemoteFile(filepath);
                        if (memoryStream != null)
                        {
                            ASaveGameInfo saveGameInfo = ASaveGameInfo.Create(memoryStream);
                            saveGameList.Add(saveGameInfo);
                        }
                    }
                }
            }
            return saveGameList;
        }

        //--------------------------------------------------------------------------
        protected static List<ASaveGameInfo> LoadLocalSaveGameInfoFiles(String savePath)
        {
            List<ASaveGameInfo> saveGameList = new List<ASaveGameInfo>();
            // The pattern "*.saveinfo" matches only metadata files; the .save data files are never
            // opened here. Entries that fail to deserialize come back null and are dropped.
            String searchPath = "*" + cSaveInfoExtension;
            List<String> localFilepaths = new List<String>();
            if (FindLocalFiles(savePath, searchPath, localFilepaths))
            {
                foreach (String filepath in localFilepaths)
                {
                    ASaveGameInfo saveGameInfo = CreateSaveGameInfoFromFile(filepath);
                    if (saveGameInfo != null)
                    {
                        saveGameList.Add(saveGameInfo);
                    }
                }
            }
            return saveGameList;
        }

        //--------------------------------------------------------------------------
        public static bool FindLocalFiles(String localDirectoryPath, String searchPath, List<String> localFilePaths, bool warnOnErrors = true)
        {
            // Returns true only when at least one file matched. The list is cleared first, so it
            // holds only this call's results, and it stays empty when the directory is missing or
            // an IOException occurs.
            if (localFilePaths == null)
            {
                ALogger.LogWarning("Null list for local file paths.");
                return false;
            }

            localFilePaths.Clear();
            bool foundFiles = false;

            if (Directory.Exists(localDirectoryPath))
            {
                try
                {
                    String[] filepaths = Directory.GetFiles(localDirectoryPath, searchPath);
                    foreach (String filepath in filepaths)
                    {
                        localFilePaths.Add(filepath);
                    }
                    if (filepaths.Length > 0) foundFiles = true;
                }
                catch (IOException exc)
                {
                    if (warnOnErrors)
                    {
                        ALogger.LogWarning("Unable to find files in local directory: " + localDirectoryPath + " Error: " + exc.Message);
                    }
                }
            }
            else
            {
                if (warnOnErrors)
                {
                    // A missing directory is logged at the suppressed level, while an IOException
                    // gives an ordinary warning; warnOnErrors false silences both.
                    ALogger.LogWarning(LogType.LT_SUPPRESSED, "Path " + localDirectoryPath + " does not exist.");
                }
            }
            return foundFiles;
        }


        //-----------------------------------------------------------------------------
        // Return true unless the most recent save is in Steam Cloud.
        public static bool IsMostRecentSaveLocal( bool showDebugInfo = false)
        {
            // Returns true when there are no saves anywhere, and also when a local or multiplayer
            // save wins, because in both cases saveType is not the Steam Cloud type.
            ASaveDirectoryType saveType;
            ASaveGameHelper.FindMostRecentSave(out saveType, showDebugInfo);
            return (saveType != ASaveDirectoryType.SDT_SteamCloudSingleplayer);
        }
 
        //-----------------------------------------------------------------------------
        public static ASaveGameInfo FindMostRecentSave(out ASaveDirectoryType saveType, bool showDebugInfo = false)
        {
            // Runs two passes: the local folder (redirected to the online folder for a host), then
            // Steam Cloud. A cloud save replaces the local pick only when it is strictly newer, so
            // equal timestamps favour the local save. saveType reports which pass supplied the
            // winner.
            saveType = ASaveDirectoryType.SDT_Default;
            ASaveGameInfo mostRecentSaveGame = null;
            // Starting from zero ticks lets any real timestamp win. A save whose timestamp is
            // exactly that minimum is never chosen, and the result is null when no saves exist.
            DateTime latest = new DateTime(0);
            // saveType may come back as SDT_NetworkMultiplayer for an online host, and that value
            // is what is returned if a local save wins.
            List<ASaveGameInfo> saveGameInfoList = LoadSaveGameInfoList(ref saveType);
            if (showDebugInfo)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, String.Format("SaveGameHelper Processing {0} LOCAL files", saveGameInfoList.Count));
            }
            if (saveGameInfoList.Count > 0)
            {
                foreach (ASaveGameInfo info in saveGameInfoList)
                {
                    if (info.Timestamp > latest)
                    {
                        mostRecentSaveGame = info;
                        latest = info.Timestamp;
                    }
                }
                if (mostRecentSaveGame != null & showDebugInfo)
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, String.Format("SaveGameHelper MostRecentLocal = {0} {1}", latest, mostRecentSaveGame.GetFilename()));
                }

            }
            // A separate variable keeps the local pass's saveType intact unless a cloud entry
            // actually wins.
            ASaveDirectoryType steamType = ASaveDirectoryType.SDT_SteamCloudSingleplayer;
            saveGameInfoList = LoadSaveGameInfoList(ref steamType);
            if (showDebugInfo)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, String.Format("SaveGameHelper Processing {0} STEAM files", saveGameInfoList.Count));
            }
            if (saveGameInfoList.Count > 0)
            {
                foreach (ASaveGameInfo info in saveGameInfoList)
                {
                    if (info.Timestamp > latest)
                    {
                        mostRecentSaveGame = info;
                        latest = info.Timestamp;
                        // Example: the newest local save is at 10:00 and the cloud saves are at
                        // 9:00 and 11:00. The 11:00 cloud save wins and saveType becomes the Steam
                        // Cloud type.
                        saveType = steamType;
                    }
                }
                if (showDebugInfo
                    && saveType == ASaveDirectoryType.SDT_SteamCloudSingleplayer)
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, String.Format("SaveGameHelper MostRecentSteam = {0} {1}", latest, mostRecentSaveGame.GetFilename()));
                }
            }

            return mostRecentSaveGame;
        }

        //-----------------------------------------------------------------------------
        public static ASaveGameInfo CreateSaveGameInfoFromFile(String filePath)
        {
            // Reads one .saveinfo XML file. It returns null when reading or deserializing fails,
            // so LoadLocalSaveGameInfoFiles can skip that entry.
            XmlSerializer serializer = new XmlSerializer(typeof(ASaveGameInfo));
            FileStream stream = File.OpenRead(filePath);
            if (stream == null)
            {
                ALogger.LogWarningFormat("Error loading save game info from {0}", filePath);
                return null;
            }
            try
            {
                ASaveGameInfo loadedInfo = serializer.Deserialize(stream) as ASaveGameInfo;
                stream.Close();
                return loadedInfo;
            }
            catch (Exception exc) when (exc is IOException || exc is InvalidOperationException)
            {
                stream.Close();
                ALogger.LogWarning("Unable to deserialize ASaveGameInfo file: " + exc.Message);
            }
            return null;
        }

        //-----------------------------------------------------------------------------
        // Delete data file and any metadata files.
        public static bool DeleteLocalSaveFiles(String saveFilename)
        {
            // Both companion names are formed by appending to the full save filename.
            // ".../SAVE00003.save" becomes ".../SAVE00003.save.saveinfo" and
            // ".../SAVE00003.save.terraindata".
            String infoFilename = saveFilename + cSaveInfoExtension;
            String hotseatTerrainFilename = saveFilename + ".terraindata";

            // When no info file sits beside the given path, the path is rebuilt as the default
            // save folder plus the text after the last '/'. For example, "a/b/SAVE00001.save"
            // becomes persistentDataPath + "/Saves/SAVE00001.save".
            if (!File.Exists(infoFilename))
            {
                String savePath = ASaveGameHelper.GetSaveGamePath(ASaveDirectoryType.SDT_Default);
                String[] chunks = saveFilename.Split('/');
                String filename = chunks[chunks.Length - 1];
                saveFilename = savePath + "/" + filename;
                infoFilename = saveFilename + ASaveGameHelper.cSaveInfoExtension;
                hotseatTerrainFilename = saveFilename + ".terraindata";
            }

            // Each file is deleted on its own. A missing save or info file is only logged, and a
            // missing terrain file is not logged at all. The method returns true whatever it
            // found.
            if (File.Exists(saveFilename))
            {
                File.Delete(saveFilename);
            }
            else
            {
                ALogger.LogWarning("Trying to delete savegame " + saveFilename + " but there is no such file!");
            }

            if (File.Exists(infoFilename))
            {
                File.Delete(infoFilename);
            }
            else
            {
                ALogger.LogWarning("Trying to delete savegame " + saveFilename + " but there is no matching " + ASaveGameHelper.cSaveInfoExtension + " file!");
            }

            if (File.Exists(hotseatTerrainFilename))
            {
                File.Delete(hotseatTerrainFilename);
            }
            // Notifications are sent once, after all deletions, and are skipped when there is no
            // application state instance.
            if (AApplicationState.Instance != null)
            {
                AApplicationState.Instance.CallFileChangeNotifications();
            }
            return true;
        }



        //-----------------------------------------------------------------------------
        public static void WritePendingSaveFile(ACloudSavePair pendingSavePair)
        {
            // Writes the pair as XML to its PendingUploadFilepath. LoadPendingUploadDataFile reads
            // the same format back so the upload can be resumed later.
            if (pendingSavePair == null)
            {
                ALogger.LogWarning("Null CloudSavePair while trying to write pending save data file.");
                return;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(ACloudSavePair));
            // The writer is created before the try, so an error opening the file is not caught
            // here and passes to the caller.
            StreamWriter saveWriter = new StreamWriter(pendingSavePair.PendingUploadFilepath);
            try
            {
                serializer.Serialize(saveWriter, pendingSavePair);
                saveWriter.Close(); 
                ALogger.Log(LogType.LT_SUPPRESSED, "Successfully wrote pending CloudSave data file: " + pendingSavePair.PendingUploadFilepath);
            }
            catch (IOException exc)
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "Error Writing pending CloudSave data file: " + pendingSavePair.PendingUploadFilepath + " Error: " + exc.Message);
                if (saveWriter != null)
                {
                    saveWriter.Close();
                }
            }
        }

        //-----------------------------------------------------------------------------
        public static void DeletePendingSaveFile(ACloudSavePair pendingSavePair)
        {
            // Called after the info upload succeeds, so the retry record does not outlive a
            // finished upload. The second existence check logs when the file is still there after
            // the delete attempt.
            if (File.Exists(pendingSavePair.PendingUploadFilepath))
            {
                ALogger.Log(LogType.LT_SUPPRESSED, "Deleting pending CloudSave data file: " + pendingSavePair.PendingUploadFilepath);
                try
                {
                    File.Delete(pendingSavePair.PendingUploadFilepath);
                }
                catch (IOException exc)
                {
                    ALogger.LogWarning("Unable to delete APendingSavePair file: " + exc.Message);
                }
                if (File.Exists(pendingSavePair.PendingUploadFilepath))
                {
                    ALogger.LogWarning(LogType.LT_SUPPRESSED, "SaveGameHelper: DELETION OF PENDING DATA FILE FAILED: " + pendingSavePair.PendingUploadFilepath);
                }
            } 
            else
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "SaveGameHelper: Missing Pending Upload file: " + pendingSavePair.PendingUploadFilepath);
            }
        }

        //-----------------------------------------------------------------------------
        public static bool IsSaveConfirmationDialogUp()
        {
            // Only visibility matters here, so the out values are ignored. The dialog counts as up
            // only when its own object is active (activeSelf).
            Transform parentTransform;
            bool returnToMainMenuOnClose;
            ACloudSaveConfirmDialog dialog = GetCloudSaveConfirmationDialog(out parentTransform, out returnToMainMenuOnClose); 
            return (dialog != null && dialog.gameObject.activeSelf);
        }


        //-----------------------------------------------------------------------------
        protected static ACloudSaveConfirmDialog GetCloudSaveConfirmationDialog(out Transform parentTransform, out bool returnToMainMenuOnClose)
        {
            // The in-game UI manager takes precedence over the lobby manager. Its dialog returns
            // to the main menu on close and the lobby dialog does not. Returns null when neither
            // manager exists or the object has no ACloudSaveConfirmDialog.
            GameObject confirmDialogGO = null;
            ACloudSaveConfirmDialog confirmDialog = null;
            returnToMainMenuOnClose = false;
            parentTransform = null;

            if (AUIManager.Instance != null)
            {
                confirmDialogGO = AUIManager.Instance.HotseatSaveConfirmationDialog;
                parentTransform = AUIManager.Instance.UICanvas.transform;
                returnToMainMenuOnClose = true;

            }
            else if (AHotseatLobbyManager.Instance != null)
            {
                confirmDialogGO = AHotseatLobbyManager.Instance.UploadSaveConfirmDialog;
                parentTransform = AMainMenuPanel.Instance.GetUICanvasTransform();
                returnToMainMenuOnClose = false;
            }

            if (confirmDialogGO != null)
            {
                confirmDialog = confirmDialogGO.GetComponent<ACloudSaveConfirmDialog>();
            }
            return confirmDialog;
        }

        //-----------------------------------------------------------------------------
        public static void UpdateHotseatSaveUI(String statusMessage, bool isComplete, bool hasFailed)
        {
            // Uses the same lookup as GetCloudSaveConfirmationDialog. The dialog is opened only
            // when it is inactive, so repeated status updates during one upload reuse the open
            // dialog and do not re-parent it or reset its return flag.
            GameObject confirmDialogGO = null;
            Transform parentTransform = null;
            bool returnToMainMenuOnClose  = true;

            if (AUIManager.Instance != null)
            {
                confirmDialogGO = AUIManager.Instance.HotseatSaveConfirmationDialog;
                parentTransform = AUIManager.Instance.UICanvas.transform;

            }
            else if (AHotseatLobbyManager.Instance != null)
            {
                confirmDialogGO = AHotseatLobbyManager.Instance.UploadSaveConfirmDialog;
                parentTransform = AMainMenuPanel.Instance.GetUICanvasTransform();
                returnToMainMenuOnClose = false;

            }

            if (confirmDialogGO != null)
            {

                ACloudSaveConfirmDialog confirmDialog = confirmDialogGO.GetComponent<ACloudSaveConfirmDialog>();
                if (confirmDialog != null)
                {
                    if (!confirmDialogGO.activeSelf)
                    {
                        confirmDialog.OpenDialog(parentTransform);
                        confirmDialog.SetReturnToMainMenuOnClose(returnToMainMenuOnClose);
                    }
                    // Status is applied on every call. In progress is (false, false), success is
                    // (true, false) and failure is (true, true).
                    confirmDialog.UpdateStatus(statusMessage, isComplete, hasFailed);
                }
            }
        }

        //-----------------------------------------------------------------------------
        public static void UploadHotseatFilesToPRILALIOCloud(String saveFilePath, String infoFilePath, String gameID)
        {
            // The lobby manager derives the remote paths from the local ones.
            // PendingUploadFilepath is left unset, so a pending file is created only if the upload
            // fails.
            ACloudSavePair pendingCloudSave = new ACloudSavePair();

            pendingCloudSave.SaveFile.LocalPath = saveFilePath;
            pendingCloudSave.SaveFile.RemotePath = AHotseatLobbyManager.GetHotseatSaveRemoteFilepath(saveFilePath);

            pendingCloudSave.InfoFile.LocalPath = infoFilePath;
            pendingCloudSave.InfoFile.RemotePath = AHotseatLobbyManager.GetHotseatSaveRemoteFilepath(infoFilePath);

            pendingCloudSave.GameID = gameID;
            
            ProcessCloudSavePair(pendingCloudSave);
        }

        /// <summary>
        /// The single upload currently tracked. ProcessCloudSavePair sets it, and it is cleared on
        /// completion or failure. Upload callbacks compare against it by reference to drop
        /// responses for a pair that has been replaced.
        /// </summary>
        public static ACloudSavePair PendingCloudSavePair = null;
        //-----------------------------------------------------------------------------
        public static void ProcessCloudSavePair(ACloudSavePair cloudSavePair)
        {
            // Resumable: the step is chosen from the stored flags. A pair reloaded from a pending
            // file whose save file is already stored goes straight to the info upload.
            if (cloudSavePair == null)
            {
                ALogger.LogWarning("Null Cloud Save Pair asked to upload to cloud.");
                return;
            }

            // Already processing it.
            if (ReferenceEquals(PendingCloudSavePair, cloudSavePair))
            {
                ALogger.LogWarning( "Already processing pending upload " + PendingCloudSavePair.PendingUploadFilepath);
                return;
            }

            // If some other upload is in progress
            if (ASaveGameHelper.PendingCloudSavePair != null)
            {
                // Starting a new pair abandons the old one. The lobby is told the old upload
                // failed, but no pending file is written for it here.
                ALogger.LogWarning("Previous Cloud file upload not complete; replacing with new cloud file upload");
                if (AHotseatLobbyManager.Instance != null)
                {
                    AHotseatLobbyManager.Instance.PendingUploadFailure(PendingCloudSavePair);
                }
            }

            // Set before the upload starts so the callback filter accepts responses for this pair.
            PendingCloudSavePair = cloudSavePair;
            if (!cloudSavePair.SaveFile.HasBeenStored)
            {
                UploadSaveToPRILALIOCloud(cloudSavePair);
            }
            else if (! cloudSavePair.InfoFile.HasBeenStored)
            {
                UploadSaveInfoToPRILALIOCloud(cloudSavePair);
            }
            else
            {
                // Everything is finished.
                PendingCloudSavePair = null;
            }
        }
        
        /// <summary>
        /// When true, each successful step is treated as a failure about half the time (a roll
        /// above 0.5), which exercises the retry path.
        /// </summary>
        private static bool SimulateUploadFailures = false;

        //-----------------------------------------------------------------------------
        // All responses for attempts to store data on PRILALIO Cloud come here.
        public static void OnPRILALIOCloudUploadResponse(ACloudServiceResult result)
        {
            // The result's context tag picks the handler. The save tag chains into the info upload
            // and keeps the pair pending. The info tag finishes and clears the pair. A success
            // with any other tag changes nothing. Any failure clears the pair.
            ACloudSavePair cloudSavePair = PendingCloudSavePair;
            if (cloudSavePair == null)
            {
                ALogger.LogWarning("Cloud Upload Response received, but no PendingCloudSavePair");

                // With no tracked pair the response cannot be matched, so an open dialog is closed
                // out with an aborted status marked complete and failed.
                if (ASaveGameHelper.IsSaveConfirmationDialogUp())
                {
                    UpdateHotseatSaveUI(AStringTable.Instance.GetString("UI-HotSeatSave-UploadAborted"), true, true);
                }
                return;
            }

            if (result.Success)
            {
                if (String.Equals(result.GameContext, cPendingSaveData))
                {
                    HandleSaveSuccessfullyUploaded(cloudSavePair);
                }
                else if (String.Equals(result.GameContext, cPendingInfoData))
                {
                    HandleSaveInfoSuccessfullyUploaded(cloudSavePair);
                    // Cleared only after the info handler has run its completion steps.
                    PendingCloudSavePair = null;
                }
            }
            else
            {
                HandleUploadFailure(cloudSavePair, result.ErrorMsg);
                PendingCloudSavePair = null;
            }
        }


        //-----------------------------------------------------------------------------
        protected static void UploadSaveToPRILALIOCloud(ACloudSavePair cloudSavePair)
        {
            // The callback forwards a result only when no pair is pending or this pair is still
            // the current one, so late responses for a replaced pair are ignored. The last
            // argument is the context tag returned as result.GameContext.
            AParadoxSDKManager.Instance.UploadFileToCloud(cloudSavePair.SaveFile.LocalPath, cloudSavePair.SaveFile.RemotePath, result => { if (PendingCloudSavePair == null || ReferenceEquals(PendingCloudSavePair, cloudSavePair)) OnPRILALIOCloudUploadResponse(result); }, ASaveGameHelper.cPendingSaveData);

            UpdateHotseatSaveUI(AStringTable.Instance.GetString("UI-HotSeatSave-UploadingSave"), false, false);
        }

        //-----------------------------------------------------------------------------
        protected static void UploadSaveInfoToPRILALIOCloud(ACloudSavePair cloudSavePair)
        {
            // Tagged with cPendingInfoData, so a successful response goes to
            // HandleSaveInfoSuccessfullyUploaded.
            AParadoxSDKManager.Instance.UploadFileToCloud(cloudSavePair.InfoFile.LocalPath, cloudSavePair.InfoFile.RemotePath, result => { if (PendingCloudSavePair == null || ReferenceEquals(PendingCloudSavePair, cloudSavePair)) OnPRILALIOCloudUploadResponse(result); }, ASaveGameHelper.cPendingInfoData);

            UpdateHotseatSaveUI(AStringTable.Instance.GetString("UI-HotSeatSave-UploadingSaveInfo"), false, false);
        }

        //-----------------------------------------------------------------------------
        protected static void HandleSaveSuccessfullyUploaded(ACloudSavePair cloudSavePair)
        {
            // Marks the save as stored and starts the info upload, while the pair stays in
            // PendingCloudSavePair. If the info step later fails, the stored flag is written to
            // the pending file, so a retry skips the save upload.
            if (SimulateUploadFailures && UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                HandleUploadFailure(cloudSavePair, "Fake Failure of Save Storage");
                return;
            }
            cloudSavePair.SaveFile.HasBeenStored = true;

            if (SimulateUploadFailures && UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                HandleUploadFailure(cloudSavePair, "Fake Failure of Info Upload");
                return;
            }
            UploadSaveInfoToPRILALIOCloud(cloudSavePair);
        }


        //-----------------------------------------------------------------------------
        protected static void HandleSaveInfoSuccessfullyUploaded(ACloudSavePair cloudSavePair)
        {
            // Marks the info as stored, deletes the pending retry file if one was assigned (only
            // pairs that failed before have one), tells the lobby and shows the completion status.
            if (SimulateUploadFailures && UnityEngine.Random.Range(0f, 1f) > 0.5f)
            {
                HandleUploadFailure(cloudSavePair, "Fake Failure of Info Storage");
                return;
            }
            cloudSavePair.InfoFile.HasBeenStored = true;

            if (!String.IsNullOrEmpty(cloudSavePair.PendingUploadFilepath))
            {
                ASaveGameHelper.DeletePendingSaveFile(cloudSavePair);
            }

            if (AHotseatLobbyManager.Instance != null)
            {
                AHotseatLobbyManager.Instance.PendingUploadSuccess(cloudSavePair);
            }

            UpdateHotseatSaveUI(AStringTable.Instance.GetString("UI-HotSeatSave-AllFilesUploaded"), true, false);
        }

        //-----------------------------------------------------------------------------
        protected static void HandleUploadFailure(ACloudSavePair cloudSavePair, String errorMessage)
        {
            // On failure: log the error, show retry status, save the pair to a pending file,
            // notify the lobby and clear the current pair.
            if (!String.IsNullOrEmpty(errorMessage))
            {
                ALogger.LogWarning("Cloud Upload Failure: " + errorMessage);
            }

            ASaveGameHelper.UpdateHotseatSaveUI(AStringTable.Instance.GetString("UI-HotSeatSave-UploadFailedRetry"), true, true);

            // Generate pending file.
            if (String.IsNullOrEmpty(cloudSavePair.PendingUploadFilepath))
            {
                // Builds the same name GetPendingUploadFilepath gives for SDT_CloudHotseat: gameID
                // "42" gives ".../CLOUDHOTSEAT/Saves/HOTSEAT-42.pending". An existing path is
                // reused, so a repeated failure overwrites the same file.
                String savePath = ASaveGameHelper.GetSaveGamePath(ASaveDirectoryType.SDT_CloudHotseat);
                cloudSavePair.PendingUploadFilepath = savePath + "/HOTSEAT-" + cloudSavePair.GameID + ".pending";
            }
            ASaveGameHelper.WritePendingSaveFile(cloudSavePair);

            if (AHotseatLobbyManager.Instance != null)
            {
                AHotseatLobbyManager.Instance.PendingUploadFailure(cloudSavePair);
            }

            PendingCloudSavePair = null;
        }


        //-----------------------------------------------------------------------------
        public static ACloudSavePair LoadPendingUploadDataFile(String pendingUploadDataFilepath)
        {
            // Returns null for an empty path, a missing file or a read or deserialize error. A
            // non-null result can be passed to ProcessCloudSavePair to resume the upload.
            if (String.IsNullOrEmpty(pendingUploadDataFilepath))
            {
                ALogger.LogWarning("Empty pending upload data filepath.");
                return null;
            }

            ACloudSavePair cloudSavePair=null;
            if (File.Exists(pendingUploadDataFilepath))
            {
                ALogger.Log(LogType.LT_SUPPRESSED, "Found pending upload file: " + pendingUploadDataFilepath);
                XmlSerializer serializer = new XmlSerializer(typeof(ACloudSavePair));
                FileStream stream = null;
                try
                {
                    stream = File.OpenRead(pendingUploadDataFilepath);
                    if (stream != null)
                    {
                        cloudSavePair = serializer.Deserialize(stream) as ACloudSavePair;
                    }
                    // A file that cannot be read or deserialized is logged below; any other
                    // exception leaves the stream open and propagates to the caller.
                    stream.Close();
                }
                catch (Exception exc) when (exc is IOException || exc is InvalidOperationException)
                {
                    ALogger.LogWarning("Error serializing pending upload file: " + pendingUploadDataFilepath + ": Error: " + exc.Message);
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            else
            {
                ALogger.LogWarning("Invalid pending upload file: " + pendingUploadDataFilepath);
            }
            return cloudSavePair;
        }


        /// <summary>
        /// These are static fields rather than constants, so changing one at runtime changes every
        /// path built afterwards.
        /// </summary>
        public static String cSaveExtension = ".save";
        public static String cSaveExtensionAuto = ".sav";
        public static String cSaveInfoExtension = ".saveinfo";
        public static String cPendingUploadExtension = ".pending";
        /// <summary>
        /// The leading '/' is needed because GetSaveGamePath joins parts by plain concatenation.
        /// </summary>
        public static String cPrimarySavesSubDirectory = "/Saves";
        public static String cOnlineSavesSubDirectory = "/ONLINE";
        public static String cCloudHotseatSavesSubDirectory = "/CLOUDHOTSEAT";
        /// <summary>
        /// Each upload carries one of these tags, and OnPRILALIOCloudUploadResponse compares
        /// result.GameContext against them to tell which step responded.
        /// </summary>
        public static String cPendingSaveData = "PendingSave";
        public static String cPendingInfoData = "PendingInfo";
    }
}
