/*
 * Tests hotseat turn hand-off on top of the PlatformWorld helpers, waiting for each state with
 * RunUntil. One test ends a human's turn in a cloud hotseat game and follows the save to the local
 * file, the cloud and a fresh download, then confirms back to the lobby. The other walks two local
 * humans through the blocker screen shown at the start of each turn.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Platform
{
    public class CloudHotseatTurnTests : PlatformWorld
    {
        [Fact]
        public void EndingAHumansTurnInACloudHotseatGameSavesAndUploadsItForTheNextHuman()
        {
            CreateAccount("anna", "anna@example.test");
            StartRun("anna");
            AMapCreateParams mapParams = SmallGame(APlayerType.PT_Human, APlayerType.PT_Human);
            // The game is set up from the hotseat lobby's new game
            AMainMenuPanel.Instance.HotseatLobbyButton.onClick.Invoke();
            AHotseatLobbyManager.Instance.OnNewGameButtonClicked();
            HeadlessEngine.RethrowExceptions = false;
            AMainMenuPanel.Instance.OnLaunchGameButtonClicked(mapParams);
            RunUntil(() => !AApplicationState.IsGameLoading() && AGame.Instance != null && AGame.Instance.CurrPlayer != null);
            AGame game = AGame.Instance;
            // Set by hand after launch; the same ID names the local save file looked up below, so
            // the two must match.
            game.GameID = "CH1";
            RunUntil(() => game.CurrentPhase == GamePhase.cPhasePlayerAction && game.CurrPlayer.PlayerType == APlayerType.PT_Human);
            int first = game.GetCurrentPlayerNum();
            Assert.True(game.IsCloudHotseatGame());

            // The human ends the turn: unseen, the next human's turn is saved and sent
            game.DoNextThing(true);
            string saveFile = AHotseatLobbyManager.GetHotseatSaveLocalFilepath("CH1");
            // The save must exist and no upload pair may still be waiting, within a limit of
            // 30000; the last argument builds the phase and player text reported if the wait runs
            // out.
            RunUntil(() => File.Exists(saveFile) && ASaveGameHelper.PendingCloudSavePair == null, 30000,
                () => game.CurrentPhase + " p" + game.GetCurrentPlayerNum());
            Assert.NotEqual(first, game.GetCurrentPlayerNum());
            Assert.Equal(APlayerType.PT_Human, game.CurrPlayer.PlayerType);
            // After the hand-off the view stays frozen and HotseatSaveNeeded is cleared, so the
            // save is not made a second time.
            Assert.True(game.ViewFrozen);
            Assert.False(game.HotseatSaveNeeded);
            ACloudSaveConfirmDialog dialog = AUIManager.Instance.HotseatSaveConfirmationDialog.GetComponent<ACloudSaveConfirmDialog>();
            Assert.Equal(AStringTable.Instance.GetString("UI-HotSeatSave-AllFilesUploaded"), dialog.StatusText.text);

            // What the cloud holds is this turn's save
            string saveURL = AParadoxSDKManager.Instance.GetPublicURL(AHotseatLobbyManager.GetHotseatSaveRemoteFilepath(saveFile));
            string fetched = Path.Combine(Application.persistentDataPath, "fetched.save");
            ACloudServiceResult result = null;
            // The copy goes to a separate file, so the byte comparison below shows that the cloud
            // holds exactly the local save.
            AParadoxSDKManager.Instance.DownloadPublicFile(saveURL, fetched, r => result = r, ASaveGameHelper.cPendingSaveData);
            RunUntil(() => result != null);
            Assert.True(result.Success, result.ErrorMsg);
            Assert.Equal(File.ReadAllBytes(saveFile), File.ReadAllBytes(fetched));

            // Confirming takes the player back to the hotseat lobby
            dialog.ConfirmButton.onClick.Invoke();
            Assert.True(AApplicationState.Instance.MoveToHotseatLobbyOnLoad);
        }

        [Fact]
        public void EachHumansTurnOfALocalHotseatGameBeginsBehindTheBlocker()
        {
            StartRun("anna");
            LaunchGame(APlayerType.PT_Human, APlayerType.PT_Human);
            AGame game = AGame.Instance;
            AUIManager ui = AUIManager.Instance;
            // Each pass waits for player turnOf (1, then 2), checks the blocker names that
            // player's nation first, dismisses it and ends the turn.
            for (int turnOf = 1; turnOf <= 2; turnOf++)
            {
                // A for loop's variable is shared by every pass, so each pass copies it for the
                // lambda to capture.
                int who = turnOf;
                RunUntil(() => game.CurrentPhase == GamePhase.cPhasePlayerAction && game.GetCurrentPlayerNum() == who);
                Assert.True(ui.IsHotseatBlockerVisible());
                Assert.StartsWith(game.CurrPlayer.GetNationName(true), ui.HotseatBlockerText.GetComponent<TMPro.TextMeshProUGUI>().text);
                ui.HotseatBlockerNextButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.False(ui.IsHotseatBlockerVisible());
                game.DoNextThing(true);
            }
        }
    }
}
