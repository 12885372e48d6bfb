/*
 * Drives new-game setup through the real main menu in the headless engine: clicking panel buttons,
 * setting dropdown values and running frames until loading ends. BuildMenu resets the engine and
 * builds the menu, and RunUntilLoaded then runs frames until AApplicationState reports no load in
 * progress. The launches are checked against the resulting map controller, biome manager start
 * positions and players. Seed tests compare terrain snapshots and start coordinates across
 * launches, or fix the engine's random seed with UnityEngine.Random.InitState before building the
 * menu, to check when a map repeats and when it differs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElveNo.Start;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.NewGame
{
    /// <summary>
    /// New game from the main menu: the settings panel, quick start, the verification test launch and
    /// the seed rule, through AApplicationState.LaunchNewGame as the program runs it.
    /// </summary>
    public class NewGameTests
    {
        private static void BuildMenu()
        {
            HeadlessEngine.Reset();
            HeadlessEngine.RethrowExceptions = true;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ElveNoNewGame-" + Guid.NewGuid().ToString("N"));
            AWorldBuilder.BuildMainMenu();
            // A few frames let the menu's objects finish starting before a test clicks anything.
            HeadlessEngine.RunFrames(3);
        }

        private static void RunUntilLoaded()
        {
            // At least one frame always runs, then at most 20 more while loading; a game still
            // loading after that fails the assertion.
            HeadlessEngine.RunFrame();
            for (int i = 0; i < 20 && AApplicationState.IsGameLoading(); ++i)
            {
                HeadlessEngine.RunFrame();
            }
            Assert.False(AApplicationState.IsGameLoading());
        }

        /// <summary>
        /// Through the settings panel: map size, player count and seed chosen, then Start.
        /// </summary>
        private static void LaunchFromSettingsPanel(string sizeID, int playerCount, string seedText)
        {
            BuildMenu();
            AMainMenuPanel.Instance.CustomGameButton.onClick.Invoke();
            HeadlessEngine.RunFrame();
            ANewGameSettingsPanel panel = AMainMenuPanel.Instance.NewGameSettingsPanel;
            Assert.True(panel.gameObject.activeInHierarchy);

            // The size dropdown index is the size's position in the biome manager's list, so an
            // unknown size ID gives -1.
            panel.MapSizeDropdown.value = ABiomeManager.Instance.GetAllMapSizeIDs().IndexOf(sizeID);
            // Player counts are matched by option text, for example 3 selects the option labelled
            // "3".
            panel.PlayerCountDropdown.value = panel.PlayerCountDropdown.options.FindIndex(o => o.text == playerCount.ToString());
            panel.MapSeedEntryPanel.text = seedText;
            panel.StartButton.onClick.Invoke();
            RunUntilLoaded();
        }

        private static string[] TerrainSnapshot()
        {
            AMapController map = AMapController.Instance;
            string[] terrain = new string[map.Width * map.Height];
            for (int y = 0; y < map.Height; ++y)
            {
                for (int x = 0; x < map.Width; ++x)
                {
                    // Stored row by row: on a 48-wide map the tile (2,1) lands at index 1 × 48 + 2
                    // = 50.
                    terrain[y * map.Width + x] = map.GetLocation(new ATileCoord(x, y)).TerrainType;
                }
            }
            return terrain;
        }

        private static bool IsLand(ALocation loc)
        {
            // Land is decided by the terrain type's land tag, not by its name.
            return loc.GetTerrainType().Tags.Contains(ATerrainType.cTerrainTagLand);
        }

        [Fact]
        public void ARuleSwitchedOnAndBackOffLeavesTheRulesIndicatorHidden()
        {
            BuildMenu();
            AMainMenuPanel.Instance.CustomGameButton.onClick.Invoke();
            HeadlessEngine.RunFrames(5);
            const string content = "MainMenuCanvas/NewGameSettings/ReparentAnchor/Content";
            Program.Click(Program.FindPath(content + "/GameSettingsButton"), "", TextWriter.Null);
            HeadlessEngine.RunFrames(5);
            string dialog = content + "/GameSettingsDialog(Clone)";
            GameObject toggle = Program.FindPath(dialog + "/GameSettingsPanel/DynamicContent/ToggleRow(Clone)#2/Toggle");
            // Two clicks switch the rule on and back off, which should leave the rules unchanged.
            Program.Click(toggle, "", TextWriter.Null);
            Program.Click(toggle, "", TextWriter.Null);
            Program.Click(Program.FindPath(dialog + "/CloseButton"), "", TextWriter.Null);
            HeadlessEngine.RunFrames(2);

            // The indicator is inactive after the dialog closes, so it reflects the current rule
            // state rather than whether a rule was ever toggled.
            Assert.False(Program.FindPath(content + "/GameRulesChangedIndicator").activeSelf);
        }

        [Fact]
        public void SettingsPanelLaunchesMapOfChosenSizeWithPlayersAtTheirStarts()
        {
            LaunchFromSettingsPanel("Small", 3, "1234");

            AMapController map = AMapController.Instance;
            Assert.Equal(1234, map.MapParams.Seed);
            // "Small" gives a 48×48 map, and every tile has a location.
            Assert.Equal(48, map.Width);
            Assert.Equal(48, map.Height);
            Assert.Equal(48 * 48, map.GetAllLocations().Count);
            List<ALocation> all = map.GetAllLocations();
            Assert.Contains(all, IsLand);
            Assert.Contains(all, loc => !IsLand(loc));

            List<APlayer> players = AGame.Instance.Players.FindAll(plr => plr.IsReal());
            Assert.Equal(3, players.Count);
            // The first real player is the human one and the player whose turn is current.
            Assert.Equal(APlayerType.PT_Human, players[0].PlayerType);
            Assert.Equal(players[0], AGame.Instance.CurrPlayer);
            HashSet<string> personalities = new HashSet<string>();
            HashSet<string> nations = new HashSet<string>();
            foreach (APlayer plr in players)
            {
                // The panel gives no nation twice.
                Assert.True(nations.Add(plr.SetupState.ConfigID), plr.SetupState.ConfigID + " twice");
                ALocation start = map.GetLocation(ABiomeManager.Instance.GetAssignedStartingLocation(plr.PlayerNum));
                Assert.True(IsLand(start));
                // The homeland and the starting units stand on the player's start.
                Assert.Contains(start.Entities, ent => ent.PlayerNum == plr.PlayerNum && ent.TypeID == "B_HOMELAND");
                Assert.Contains(start.Entities, ent => ent.PlayerNum == plr.PlayerNum && ent.TypeID == "U_SETTLER");
                if (plr.PlayerType == APlayerType.PT_AI)
                {
                    personalities.Add(plr.GetComponent<APlayerAI>().GetPersonality().ToString());
                }
            }
            // Every AI has its own personality.
            Assert.Equal(2, personalities.Count);
            Assert.DoesNotContain(PlayerAIPersonality.AIP_Default.ToString(), personalities);
            // Every player, the neutral player 0 too, has the game values.
            Assert.All(AGame.Instance.Players, plr => Assert.True(plr.TryGetGameValue(ACity.cGameValueReligionSpreadDistance, out float _)));
        }

        [Fact]
        public void SameSeedGivesSameMapAndAnotherSeedAnother()
        {
            LaunchFromSettingsPanel("Small", 4, "77");
            AMapCreateParams launched = AMapController.Instance.MapParams;
            string[] first = TerrainSnapshot();
            // The start coordinates are copied out, so the next launch cannot change the list
            // being compared against.
            List<ATileCoord> firstStarts = new List<ATileCoord>(ABiomeManager.Instance.AssignedStartingPositions.Values);

            // A new game replaces the running one; the same seed makes the same map and starts.
            AApplicationState.Instance.LaunchNewGame(CopyParams(launched, 77));
            RunUntilLoaded();
            Assert.Equal(4, AGame.Instance.Players.FindAll(plr => plr.IsReal()).Count);
            Assert.Equal(first, TerrainSnapshot());
            Assert.Equal(firstStarts, new List<ATileCoord>(ABiomeManager.Instance.AssignedStartingPositions.Values));

            AApplicationState.Instance.LaunchNewGame(CopyParams(launched, 78));
            RunUntilLoaded();
            // Seed 78 gives different terrain from 77, which makes the matching result above
            // meaningful.
            Assert.NotEqual(first, TerrainSnapshot());

            // A seed that is not a number is not taken: the map gets a random seed of its own.
            LaunchFromSettingsPanel("Small", 4, "seventy");
            // A non-numeric seed still produces a full 48×48 map, and its seed is not -1.
            Assert.NotEqual(-1, AMapController.Instance.MapParams.Seed);
            Assert.Equal(48 * 48, AMapController.Instance.Locations.Count);
        }

        [Fact]
        public void AMapOfRandomSeedRepeatsWithTheEnginesRandomSeed()
        {
            // With an empty seed box the map seed comes from the engine's random state, so the
            // same InitState gives the same seed.
            UnityEngine.Random.InitState(0);
            LaunchFromSettingsPanel("Small", 2, "");
            int seed = AMapController.Instance.MapParams.Seed;
            UnityEngine.Random.InitState(0);
            LaunchFromSettingsPanel("Small", 2, "");
            Assert.Equal(seed, AMapController.Instance.MapParams.Seed);
            UnityEngine.Random.InitState(1);
            LaunchFromSettingsPanel("Small", 2, "");
            Assert.NotEqual(seed, AMapController.Instance.MapParams.Seed);
        }

        [Fact]
        public void AnUndoAtTheFirstTurnKeepsThePlayersStart()
        {
            LaunchFromSettingsPanel("Small", 2, "7");
            AGame game = AGame.Instance;
            // Runs the game on until player 1 is acting, which gives the command below a valid
            // turn.
            Assert.True(Turns.TurnWorld.RunUntil(() => Turns.TurnWorld.IsActing(game, 1)));
            AGameData gd = game.GetPlayer(1).GetComponent<AGameData>();
            float coin = gd.GetFloatValue(APlayer.cResCoin);
            // One wildcard point is granted and then spent on Stability, so the undo has something
            // to restore.
            gd.SetBaseValue(APlayer.cResSocialFabricWildcardPoints, 1f);
            ACommandManager.Instance.CommandSocialFabricPoints(new Dictionary<string, int> { { "Stability", 1 } });
            HeadlessEngine.RunFrame();

            ACommandManager.Instance.CommandUndo();
            HeadlessEngine.RunFrame();
            Assert.Equal(coin, gd.GetFloatValue(APlayer.cResCoin));
            // After the undo the coin is unchanged and the wildcard point is back at 1.
            Assert.Equal(1f, gd.GetFloatValue(APlayer.cResSocialFabricWildcardPoints));
        }

        [Fact]
        public void ABarbarianSpawnedForTheNeutralPlayerIsCountedAndStandsBesideTheHomeland()
        {
            LaunchFromSettingsPanel("Small", 2, "1");
            // Bandits: refusing to pay spawns a barbarian of the neutral player at the homeland
            AQueuedCard queued = new AQueuedCard();
            queued.Card = ADeckManager.Instance.FindCardAuto("EVENTS-BANDITS");
            queued.PlayerNum = 1;
            queued.PlayType = CardPlayType.CPT_Event;
            AGame.Instance.AddToCardQueue(queued);
            // Checking the queue plays the queued event and opens its exploration dialog, whose
            // first choice is clicked next.
            Assert.True(AGame.Instance.CheckCardQueue());
            AUIManager.Instance.ExplorationEventDialog.transform.Find("Choice1").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // The neutral player 0 counts one barbarian warrior in its per-type total.
            Assert.Equal(1f, AGame.Instance.GetPlayer(0).GetComponent<AGameData>().GetFloatValue("TotalEntityTypeCount-U_BARBARIAN_WARRIOR"));
            // The homeland holds the player's units, so the barbarian stands beside it; with no room
            // to look for, none is placed
            ALocation homeland = AMapController.Instance.GetLocation(ABiomeManager.Instance.GetAssignedStartingLocation(1));
            AEntity barbarian = AGame.Instance.GetPlayer(0).Entities.Find(ent => ent.TypeID == "U_BARBARIAN_WARRIOR");
            // The barbarian stands exactly one tile from the homeland.
            Assert.Equal(1, barbarian.CurrentLoc.DistanceTo(homeland, true));
            ACardTargetInfo target = new ACardTargetInfo();
            target.Targets.Add(homeland.gameObject);
            Assert.Null(ACardEffects.ExecuteEffectSpawnPrefab(null, "U_BARBARIAN_WARRIOR", "", 0, target, 0, "", "", 0, "", false, null));
        }

        private static AMapCreateParams CopyParams(AMapCreateParams from, int seed)
        {
            // New setup objects are made with CopyFrom, so the new launch does not share setup
            // states with the parameters of the running game.
            AMapCreateParams copy = new AMapCreateParams();
            copy.SizeID = from.SizeID;
            copy.Width = from.Width;
            copy.Height = from.Height;
            copy.BiomeSetID = from.BiomeSetID;
            copy.Seed = seed;
            foreach (APlayerSetupState setup in from.PlayerSetup)
            {
                APlayerSetupState setupCopy = new APlayerSetupState();
                setupCopy.CopyFrom(setup);
                copy.PlayerSetup.Add(setupCopy);
            }
            return copy;
        }

        [Fact]
        public void QuickStartLaunchesOneHumanAndSevenAIOn84x54()
        {
            BuildMenu();
            AMainMenuPanel.Instance.QuickstartButton.onClick.Invoke();
            HeadlessEngine.RunFrame();
            // The dropdown value is the enum's integer, so the dialog's option order has to follow
            // AIDifficultyLevel.
            AMainMenuPanel.Instance.QuickStartDialog.DifficultyDropdown.value = (int)AIDifficultyLevel.ADL_VeryHard;
            AMainMenuPanel.Instance.QuickStartDialog.StartButton.onClick.Invoke();
            RunUntilLoaded();

            Assert.Equal(84, AMapController.Instance.Width);
            Assert.Equal(54, AMapController.Instance.Height);
            Assert.Equal(8, AGame.Instance.Players.FindAll(plr => plr.IsReal()).Count);
            Assert.Single(AGame.Instance.Players, plr => plr.PlayerType == APlayerType.PT_Human);
            Assert.Equal(8, ABiomeManager.Instance.AssignedStartingPositions.Count);
            // Its AIs play at the difficulty chosen in its dialog
            List<APlayer> ais = AGame.Instance.Players.FindAll(plr => plr.IsReal() && plr.PlayerType == APlayerType.PT_AI);
            Assert.Equal(7, ais.Count);
            Assert.All(ais, plr => Assert.Equal(AIDifficultyLevel.ADL_VeryHard, plr.GetComponent<APlayerAI>().GetDifficulty()));
        }

        [Fact]
        public void QuickStartMapFollowsTheEnginesFirstSeed()
        {
            List<int> seeds = new List<int>();
            // Seeds 3 and 3 have to give the same map seed, and 8 a different one.
            foreach (int first in new[] { 3, 3, 8 })
            {
                // As the start's -randomseed does, before the menu is built
                UnityEngine.Random.InitState(first);
                BuildMenu();
                AMainMenuPanel.Instance.QuickstartButton.onClick.Invoke();
                HeadlessEngine.RunFrame();
                AMainMenuPanel.Instance.QuickStartDialog.StartButton.onClick.Invoke();
                RunUntilLoaded();
                seeds.Add(AMapController.Instance.MapParams.Seed);
            }
            Assert.Equal(seeds[0], seeds[1]);
            Assert.NotEqual(seeds[0], seeds[2]);
        }

        [Fact]
        public void SettingsPanelNamesEachPlayerByItsNumber()
        {
            BuildMenu();
            AMainMenuPanel.Instance.CustomGameButton.onClick.Invoke();
            HeadlessEngine.RunFrame();

            // Passing true includes entries on inactive objects, so the index does not depend on
            // which rows are shown.
            ACustomPlayerEntry[] entries = AMainMenuPanel.Instance.NewGameSettingsPanel.PlayersContainer.GetComponentsInChildren<ACustomPlayerEntry>(true);
            Assert.Equal("Player 2", entries[1].HumanName.text);
        }

        [Fact]
        public void VerificationTestLaunchesOneHumanAndThreeAIOn48x48()
        {
            BuildMenu();
            // Starts the verification launch straight from the menu, without opening any panel.
            AMainMenuPanel.Instance.RunVerificationTest();
            RunUntilLoaded();

            Assert.Equal(4, AGame.Instance.Players.FindAll(plr => plr.IsReal()).Count);
            Assert.Equal("TestHuman1", AGame.Instance.Players[0].PlayerName);
            Assert.Equal(48 * 48, AMapController.Instance.Locations.Count);
        }

        [Fact]
        public void StartPositionsAreSpacedApartOnValidLand()
        {
            LaunchFromSettingsPanel("Medium", 8, "5");

            AMapController map = AMapController.Instance;
            List<ATileCoord> starts = new List<ATileCoord>(ABiomeManager.Instance.AssignedStartingPositions.Values);
            Assert.Equal(8, starts.Count);
            for (int i = 0; i < starts.Count; ++i)
            {
                for (int j = i + 1; j < starts.Count; ++j)
                {
                    // Each pair is checked once, since j starts after i, and every pair of starts
                    // is at least 5 tiles apart.
                    Assert.True(starts[i].TileDistance(starts[j], true) >= 5, starts[i] + " and " + starts[j] + " are too close");
                }
                ALocation loc = map.GetLocation(starts[i]);
                Assert.DoesNotContain(ATerrainType.cTerrainTagMountain, loc.GetTerrainType().Tags);
                // The per-player biome clears the ring round every start to open land.
                foreach (ALocation adj in loc.GetAdjacentLocations())
                {
                    // Every tile adjacent to each start is grassland.
                    Assert.Equal("TerrainTypeGrassland", adj.TerrainType);
                }
            }
        }
    }
}
