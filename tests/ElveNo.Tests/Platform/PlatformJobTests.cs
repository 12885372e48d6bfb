/*
 * Tests account-backed platform features against a local backend. A logged-in run shows the user
 * and opens the hotseat lobby; a hotseat upload made while the backend is stopped is kept in a
 * .pending file and resumed by the lobby in a later run, after which another account fetches it by
 * public URL. Telemetry reaches the backend until the game is marked as cheating.
 * PlatformFaultTests checks the same features for a run with no account. Received counts the
 * backend's telemetry events under Backend.State.Lock.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Platform
{
    public class PlatformJobTests : PlatformWorld
    {
        [Fact]
        public void MainMenuShowsTheLoggedInUserAndOpensTheHotseatLobby()
        {
            CreateAccount("anna", "anna@example.test");
            AMainMenuPanel menu = StartRun("anna");

            Assert.True(AParadoxSDKManager.Instance.IsLoggedIn);
            Assert.True(menu.UserName.gameObject.activeSelf);
            Assert.Equal("anna@example.test", menu.UserName.text);
            // With a user logged in the login status text is hidden and the hotseat lobby button
            // is enabled.
            Assert.False(menu.LoginStatusText.activeSelf);
            Assert.True(menu.HotseatLobbyButton.interactable);

            menu.HotseatLobbyButton.onClick.Invoke();
            // One frame after the click is enough for the lobby panel to be active.
            HeadlessEngine.RunFrame();
            Assert.True(AHotseatLobbyManager.Instance.LobbyPanel.activeSelf);
        }

        [Fact]
        public void HotseatUploadFailsOverToPendingThenResumesAndTheNextPlayerFetchesIt()
        {
            CreateAccount("anna", "anna@example.test");
            CreateAccount("bert", "bert@example.test");
            StartRun("anna");
            // A hotseat game's save and info, as the game writes them beside each other
            string gameID = "G42";
            string saveFile = AHotseatLobbyManager.GetHotseatSaveLocalFilepath(gameID);
            // The info file shares the save's path plus cSaveInfoExtension, the pair the upload
            // takes.
            string infoFile = saveFile + ASaveGameHelper.cSaveInfoExtension;
            Directory.CreateDirectory(Path.GetDirectoryName(saveFile));
            File.WriteAllBytes(saveFile, new byte[] { 1, 2, 3, 4, 5 });
            File.WriteAllText(infoFile, "<ASaveGameInfo/>");

            // The backend goes away during the upload: the pair is kept in its .pending file
            int port = Backend.Port;
            Backend.Stop();
            ASaveGameHelper.UploadHotseatFilesToPRILALIOCloud(saveFile, infoFile, gameID);
            // A failed upload still clears the pending pair; the failure shows instead in the
            // .pending file, the dialog text and the game's HSGPS_HasPendingUploads state.
            RunUntil(() => ASaveGameHelper.PendingCloudSavePair == null);
            string pending = ASaveGameHelper.GetPendingUploadFilepath(ASaveDirectoryType.SDT_CloudHotseat, gameID);
            Assert.True(File.Exists(pending));
            Assert.Equal(AStringTable.Instance.GetString("UI-HotSeatSave-UploadFailedRetry"),
                AHotseatLobbyManager.Instance.UploadSaveConfirmDialog.GetComponent<ACloudSaveConfirmDialog>().StatusText.text);
            Assert.Equal(AHotseatGameProcessingState.HSGPS_HasPendingUploads, AHotseatLobbyManager.Instance.HotseatGames[gameID].ProcessingState);

            // Next run, backend back: the lobby resumes the upload from the .pending file
            Backend.Start(port);
            // A new run with the backend back; opening the lobby resumes the upload, which is done
            // once the .pending file is gone.
            AMainMenuPanel menu = StartRun("anna");
            menu.HotseatLobbyButton.onClick.Invoke();
            RunUntil(() => !File.Exists(pending) && ASaveGameHelper.PendingCloudSavePair == null);
            Assert.Equal(AHotseatGameProcessingState.HSGPS_FullyProcessed, AHotseatLobbyManager.Instance.HotseatGames[gameID].ProcessingState);
            // The lobby's upload dialog tells it is done and lets the player confirm
            ACloudSaveConfirmDialog dialog = AHotseatLobbyManager.Instance.UploadSaveConfirmDialog.GetComponent<ACloudSaveConfirmDialog>();
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal(AStringTable.Instance.GetString("UI-HotSeatSave-AllFilesUploaded"), dialog.StatusText.text);
            Assert.True(dialog.ConfirmButton.interactable);
            string saveURL = AParadoxSDKManager.Instance.GetPublicURL(AHotseatLobbyManager.GetHotseatSaveRemoteFilepath(saveFile));
            Assert.NotNull(saveURL);

            // The other player's run fetches the save by its public address
            StartRun("bert");
            string fetched = Path.Combine(Application.persistentDataPath, "fetched.save");
            ACloudServiceResult result = null;
            AParadoxSDKManager.Instance.DownloadPublicFile(saveURL, fetched, r => result = r, ASaveGameHelper.cPendingSaveData);
            RunUntil(() => result != null);
            Assert.True(result.Success, result.ErrorMsg);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(fetched));
        }

        [Fact]
        public void TelemetryReachesTheBackendOnlyWhileTheGameIsValid()
        {
            CreateAccount("anna", "anna@example.test");
            StartRun("anna", skipLegalChecks: true);
            LaunchGame(APlayerType.PT_Human, APlayerType.PT_AI);
            Assert.True(AGame.Instance.GameIsValidForTelemetry);
            APlayer player = AGame.Instance.Players.First(p => p.PlayerType == APlayerType.PT_Human);

            ATelemetryManager.Instance.OnTakePlayerSnapshot(player);
            RunUntil(() => Received("GTT_PLAYERSNAPSHOT") > 0);

            AGame.Instance.SetIsCheating();
            // Counted after the game is marked as cheating, so any later snapshot would raise this
            // number.
            int before = Received("GTT_PLAYERSNAPSHOT");
            ATelemetryManager.Instance.OnTakePlayerSnapshot(player);
            // The sleep and frames give a snapshot time to reach the backend before the count is
            // checked unchanged.
            System.Threading.Thread.Sleep(300);
            HeadlessEngine.RunFrames(3);
            Assert.Equal(before, Received("GTT_PLAYERSNAPSHOT"));
        }

        private int Received(string eventName)
        {
            // The count is read under the backend's lock, the same lock that guards its
            // TelemetryEvents list.
            lock (Backend.State.Lock)
            {
                return Backend.State.TelemetryEvents.Count(e => e.EventName == eventName);
            }
        }
    }
}

namespace ElveNo.Tests.Platform
{
    public class PlatformFaultTests : PlatformWorld
    {
        [Fact]
        public void WithoutLoginTheHotseatCloudIsClosedAndAnUploadIsKeptPending()
        {
            // No account was created under this name, so the run starts logged out.
            AMainMenuPanel menu = StartRun("nobody");
            Assert.False(AParadoxSDKManager.Instance.IsLoggedIn);
            Assert.False(menu.UserName.gameObject.activeSelf);
            Assert.True(menu.LoginStatusText.activeSelf);
            Assert.False(menu.HotseatLobbyButton.interactable);

            // Activating the lobby without login leaves its panel hidden.
            AHotseatLobbyManager.Activate(false);
            Assert.False(AHotseatLobbyManager.Instance.LobbyPanel.activeSelf);

            string saveFile = AHotseatLobbyManager.GetHotseatSaveLocalFilepath("G7");
            Directory.CreateDirectory(Path.GetDirectoryName(saveFile));
            File.WriteAllBytes(saveFile, new byte[] { 1 });
            File.WriteAllBytes(saveFile + ASaveGameHelper.cSaveInfoExtension, new byte[] { 2 });
            // Without login the upload does not stay pending in memory: the pair goes straight to
            // its .pending file, its save is not marked stored, and its remote path has no public
            // URL.
            ASaveGameHelper.UploadHotseatFilesToPRILALIOCloud(saveFile, saveFile + ASaveGameHelper.cSaveInfoExtension, "G7");
            Assert.Null(ASaveGameHelper.PendingCloudSavePair);
            ACloudSavePair pending = ASaveGameHelper.LoadPendingUploadDataFile(ASaveGameHelper.GetPendingUploadFilepath(ASaveDirectoryType.SDT_CloudHotseat, "G7"));
            Assert.NotNull(pending);
            Assert.False(pending.SaveFile.HasBeenStored);
            Assert.Null(AParadoxSDKManager.Instance.GetPublicURL(pending.SaveFile.RemotePath));
        }
    }
}
