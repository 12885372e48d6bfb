/*
 * Starts a real game from the main menu in the constructor, then checks what that game loaded and
 * how location ownership moves border vision. The constructor points persistent data and Resources
 * at known folders and builds the main menu. It then launches a 24 by 24 map with one human and
 * one AI player, each built from a different random player config, and runs frames until loading
 * ends. Since xUnit builds a new instance for each test, every test gets a freshly launched game.
 * Dispose resets the engine, shuts down the Steam client and deletes the instance's temporary
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElveNo.Start;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Wiring
{
    /// <summary>
    /// A game launched from the start's main menu: its decks are the data's, and a location changing
    /// hands takes its border vision with it.
    /// </summary>
    public class WiringTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own GUID-named folder, so parallel or repeated runs never share
        /// saved files.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "elveno-wiring-" + Guid.NewGuid().ToString("N"));

        public WiringTests()
        {
            Directory.CreateDirectory(m_Folder);
            Application.persistentDataPath = m_Folder;
            // Resources are read from the test output folder, and the deck test lists its deck
            // files from the same root.
            Resources.Root = Path.Combine(AppContext.BaseDirectory, "Resources");
            HeadlessEngine.Reset();
            HeadlessEngine.RethrowExceptions = false;
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrames(3);
            AMapCreateParams mapParams = new AMapCreateParams();
            mapParams.SizeID = ABiomeManager.Instance.DefaultMapSizeID;
            mapParams.Width = 24;
            mapParams.Height = 24;
            mapParams.BiomeSetID = ABiomeManager.Instance.DefaultBiomeSetID;
            mapParams.AdvancedStart = "";
            List<string> used = new List<string>();
            foreach (APlayerType type in new[] { APlayerType.PT_Human, APlayerType.PT_AI })
            {
                APlayerSetupState setup = new APlayerSetupState();
                // Passing the list of used configs makes each player's config differ from those
                // already taken.
                string configID = APlayerConfigManager.Instance.PickRandomConfig(used);
                used.Add(configID);
                APlayerConfigManager.Instance.SetupFromPlayerConfig(setup, configID);
                setup.PlayerType = type;
                mapParams.PlayerSetup.Add(setup);
            }
            // The launch takes a copy of the active game settings, written into mapParams through
            // the ref.
            AGameSettingsManager.CloneActiveGameSettings(ref mapParams.GameSettings);
            AMainMenuPanel.Instance.OnLaunchGameButtonClicked(mapParams);
            // The i < 2 term forces at least two frames, even if the loading flag is not yet
            // raised, and the loop stops at 30 frames.
            for (int i = 0; i < 30 && (i < 2 || AApplicationState.IsGameLoading()); ++i)
            {
                HeadlessEngine.RunFrame();
            }
        }

        public void Dispose()
        {
            HeadlessEngine.Reset();
            Steamworks.SteamClient.Shutdown();
            if (Directory.Exists(m_Folder))
            {
                // The recursive delete also removes files the game wrote into subfolders.
                Directory.Delete(m_Folder, true);
            }
        }

        [Fact]
        public void EveryDeckFileIsLoadedAndTheEventDeckShuffles()
        {
            foreach (string file in Directory.GetFiles(Path.Combine(Resources.Root, "Data", "Decks"), "*.xml"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                Assert.NotNull(ADeckManager.Instance.GetDeck(name, true));
                // Every deck file must load, and only the EVENTS deck may be shuffled at game
                // start.
                Assert.Equal(name == "EVENTS", ADeckManager.Instance.GetDeckContainer(name).ShuffleAtGameStart);
            }
            APlayer human = AGame.Instance.Players.First(p => p.PlayerType == APlayerType.PT_Human);
            // The human must already hold the first-age base tech when the game starts.
            Assert.True(human.HasResearched("TECHAGE1-BASE"));
            Assert.NotEmpty(AMegaprojectManager.Instance.Projects);
            // The Steam stand-in knows the game's achievements
            Assert.Contains("ACH_AGE_2", File.ReadAllLines(Path.Combine(m_Folder, "SteamStandIn", AWorldBuilder.cSteamAppID.ToString(), "achievements.txt")));
        }

        [Fact]
        public void LocationTakenPassesItsBorderVision()
        {
            APlayer human = AGame.Instance.Players.First(p => p.PlayerType == APlayerType.PT_Human);
            APlayer ai = AGame.Instance.Players.First(p => p.PlayerType == APlayerType.PT_AI);
            // This picks the first land location whose PlayerNum is zero or less, so the human
            // takes a location no player index above zero holds.
            ALocation loc = AMapController.Instance.GetAllLocations().First(l => l.PlayerNum <= 0
                && l.GetTerrainType().Tags.Contains(ATerrainType.cTerrainTagLand));
            // This baseline lets the asserts measure the change that ownership makes, not an
            // absolute count.
            int visibleBefore = loc.GetVisibleStorage(human.PlayerNum);

            loc.SetPlayer(human.PlayerNum);
            Assert.True(loc.GetIsRevealed(human.PlayerNum));
            // Owning the location adds exactly one to the human's visible count, for example 0
            // before and 1 after.
            Assert.Equal(visibleBefore + 1, loc.GetVisibleStorage(human.PlayerNum));

            // To the other player: the human's border vision goes with it
            loc.SetPlayer(ai.PlayerNum);
            // Passing the location to the AI takes the human's count back to the baseline, so the
            // added vision is not left behind.
            Assert.Equal(visibleBefore, loc.GetVisibleStorage(human.PlayerNum));
            Assert.True(loc.GetIsVisible(ai.PlayerNum));
        }
    }
}
