/*
 * Runs save and load, autosave, options, key mappings, custom nations and new-game rules through
 * the headless engine, driving the same panels, dialogs and managers a player would. Each test
 * begins with StartProgram, which clears the engine and the options manager's static state, so a
 * second StartProgram in the same test acts like a new process that must read everything back from
 * disk. Every test instance gets its own temporary folder as the persistent data path, so files
 * written before a restart are found after it and are deleted in Dispose. Games come from
 * SmallGame and are advanced with NextPhaseSinglePlayer; DescribeGame turns a game into sorted
 * lines so a loaded game can be compared with the saved one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ElveNo.Start;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ElveNo.Tests.SaveLoad
{
    /// <summary>
    /// Save, load and autosave of a running game, the options and key mappings kept across a
    /// restart, and the game rules of a new game; the world is the one the start builds.
    /// </summary>
    public class SaveLoadTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test its own folder, so saves, options, key mappings
        /// and nations from one test never show up in another.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "elveno-saveload-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The folder is created before it becomes the persistent data path, and resources are read
        /// from the Resources folder beside the test assembly.
        /// </summary>
        public SaveLoadTests()
        {
            Directory.CreateDirectory(m_Folder);
            Application.persistentDataPath = m_Folder;
            Resources.Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        }

        public void Dispose()
        {
            // The engine and the static options are cleared before the folder is deleted, so the
            // hotkey manager's cached key-mappings path to this folder does not carry over into
            // the next test.
            HeadlessEngine.Reset();
            ForgetOptions();
            if (Directory.Exists(m_Folder))
            {
                Directory.Delete(m_Folder, true);
            }
        }

        // A program start: what a new process would hold (no options or key mappings in memory).
        private static void StartProgram()
        {
            // Reset comes before BuildMainMenu so no object from an earlier start survives; the
            // three frames let the new menu run its start-up before the test uses it.
            HeadlessEngine.Reset();
            ForgetOptions();
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrames(3);
        }

        /// <summary>
        /// Replaces the options manager's private static tables with empty ones and drops the
        /// hotkey manager and its file path, so the next start has to rebuild them from the files
        /// in the persistent data path. The field names are looked up by reflection: if one is
        /// renamed, GetField returns null and SetValue throws a NullReferenceException.
        /// </summary>
        private static void ForgetOptions()
        {
            Type options = typeof(AOptionsManager);
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            options.GetField("Options", flags).SetValue(null, new Dictionary<string, AOptionConfig>());
            options.GetField("RawValues", flags).SetValue(null, new Dictionary<string, string>());
            options.GetField("OptionTabs", flags).SetValue(null, new List<AOptionTab>());
            options.GetField("HotkeyManager", flags).SetValue(null, null);
            typeof(AHotkeyManager).GetField("FullKeyMappingsFilePath", flags).SetValue(null, null);
        }

        /// <summary>
        /// A 24 by 24 map with one human and one AI, in that order;
        /// CustomNationIsKeptAndCanBePlayed relies on the human being the first player setup.
        /// </summary>
        private static AMapCreateParams SmallGame()
        {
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
                // Each pick is given the config IDs already taken by earlier players.
                string configID = APlayerConfigManager.Instance.PickRandomConfig(used);
                used.Add(configID);
                APlayerConfigManager.Instance.SetupFromPlayerConfig(setup, configID);
                setup.PlayerType = type;
                // The fixed name "Tester" is what the save info of SavedGameLoadsBackAsTheSameGame
                // is checked against.
                setup.PlayerName = (type == APlayerType.PT_Human) ? "Tester" : setup.PlayerName;
                mapParams.PlayerSetup.Add(setup);
            }
            // Copying the active game settings is what lets a setting changed before launch reach
            // the new game.
            AGameSettingsManager.CloneActiveGameSettings(ref mapParams.GameSettings);
            return mapParams;
        }

        /// <summary>
        /// Saves the game in a new slot and loads it back, as the player does through the dialog.
        /// </summary>
        private static void SaveAndLoadThroughTheDialog()
        {
            // The same panel serves the save and the load dialog, so one reference covers both
            // steps.
            ASaveLoadDialogPanel dialog = AUIManager.Instance.SaveLoadDialog.GetComponent<ASaveLoadDialogPanel>();
            AUIManager.Instance.ShowSaveGameDialog();
            SlotButton(dialog, "NewSaveSlot").onClick.Invoke();
            // Thirty frames give the save time to finish before the load dialog lists the slots.
            HeadlessEngine.RunFrames(30);
            AUIManager.Instance.ShowLoadGameDialog();
            // "SaveSlot" matches the listed saves but not "NewSaveSlot", because the name is
            // matched by its start.
            SlotButton(dialog, "SaveSlot").onClick.Invoke();
            RunWhileLoading();
        }

        /// <summary>
        /// One frame to start, then at most 20 more while the game is still loading; a load that
        /// needs longer fails the assertion.
        /// </summary>
        private static void RunWhileLoading()
        {
            HeadlessEngine.RunFrame();
            for (int i = 0; i < 20 && AApplicationState.IsGameLoading(); ++i)
            {
                HeadlessEngine.RunFrame();
            }
            Assert.False(AApplicationState.IsGameLoading());
        }

        private static void LaunchSmallGame()
        {
            AMainMenuPanel.Instance.OnLaunchGameButtonClicked(SmallGame());
            RunWhileLoading();
            HeadlessEngine.RunFrames(3);
        }

        // What makes the game: turn, players, map and entities, as comparable lines.
        private static List<string> DescribeGame()
        {
            AGame game = AGame.Instance;
            List<string> lines = new List<string>();
            // The game ID is part of the description, so a load must restore the same ID and not
            // only the same turn.
            lines.Add("turn " + game.TurnCount + " current " + game.GetCurrentPlayerNum() + " id " + game.GameID);
            lines.Add("map " + AMapController.Instance.Width + "x" + AMapController.Instance.Height + " seed " + AMapController.Instance.MapParams.Seed);
            foreach (APlayer player in game.Players)
            {
                lines.Add(string.Format("player {0} {1} {2} {3} eliminated {4}", player.PlayerNum, player.PlayerType, player.GetDisplayName(), player.SetupState.ConfigID, player.IsEliminated));
            }
            List<string> map = new List<string>();
            foreach (ALocation loc in AMapController.Instance.GetAllLocations())
            {
                map.Add(string.Format("loc {0} {1} {2} owner {3}", loc.TileCoord, loc.TerrainType, loc.TerrainVariation, loc.PlayerNum));
            }
            // Locations and entities are sorted with ordinal comparison, so only what the game
            // holds is compared, not the order in which the game enumerates it.
            map.Sort(StringComparer.Ordinal);
            lines.AddRange(map);
            List<string> entities = new List<string>();
            foreach (AEntity ent in game.FindAllEntitiesSlow(false))
            {
                // Null entries and the game's SharedAttachments object are left out of the entity
                // lines.
                if (ent == null || ent.gameObject == game.SharedAttachments)
                {
                    continue;
                }
                // An entity without a location is written with "-" as its place, and only cities
                // add a name.
                entities.Add(string.Format("entity {0} player {1} at {2} {3}", ent.GetUniqueID(), ent.PlayerNum, ent.CurrentLoc != null ? ent.CurrentLoc.TileCoord.ToString() : "-", ent.GetComponent<ACity>() != null ? ent.GetComponent<ACity>().GetDisplayName() : ""));
            }
            entities.Sort(StringComparer.Ordinal);
            lines.AddRange(entities);
            return lines;
        }

        // The button of the save/load dialog's slot made from the named prefab (last one wins),
        // once the dialog has listed the saves.
        private static Button SlotButton(ASaveLoadDialogPanel dialog, string slotName)
        {
            // Waits up to 100 frames for the dialog to list its slots. Each pass scans every
            // child, and a later match replaces an earlier one; a button is returned only once the
            // scroll list is also active. After 100 frames without that, it throws.
            for (int i = 0; i < 100; ++i)
            {
                Button found = null;
                foreach (Transform slot in dialog.SlotContainerPanel.transform)
                {
                    if (slot.name.StartsWith(slotName, StringComparison.Ordinal) && slot.GetComponent<Button>() != null)
                    {
                        found = slot.GetComponent<Button>();
                    }
                }
                if (found != null && dialog.ScrollList.gameObject.activeSelf)
                {
                    return found;
                }
                HeadlessEngine.RunFrame();
            }
            throw new InvalidOperationException("no " + slotName + " in the save/load dialog");
        }

        [Fact]
        public void SavedGameLoadsBackAsTheSameGame()
        {
            StartProgram();
            LaunchSmallGame();
            // Kept to check after the load that a new game object replaced it.
            AGame savedGame = AGame.Instance;
            List<string> before = DescribeGame();
            // Makes sure the comparison covers entities and does not pass on an empty entity list.
            Assert.Contains(before, line => line.StartsWith("entity ", StringComparison.Ordinal));
            // The capital is named from its owner's city names
            ACity capital = AGame.Instance.Players.Single(p => p.PlayerType == APlayerType.PT_Human).GetAllCities().Single();
            // A freshly captured state must hold the capital's name in the name table of its
            // owner's city name collection.
            AGameState state = new AGameState();
            AGame.Instance.Capture(state);
            Assert.Contains(capital.GetDisplayName(), state.NameTables.Find(t => t.ID == capital.GetPlayer().GetCityNameCollection()).Names);

            // Game menu: Save, a new slot; a save that cannot be written tells why and gives the slots back
            ASaveLoadDialogPanel dialog = AUIManager.Instance.SaveLoadDialog.GetComponent<ASaveLoadDialogPanel>();
            string folder = ASaveGameHelper.GetSaveGamePath(ASaveDirectoryType.SDT_Default);
            // A file written at the save folder's path blocks the save; the dialog must stay open
            // and the message must name that path.
            File.WriteAllText(folder, "");
            AUIManager.Instance.ShowSaveGameDialog();
            SlotButton(dialog, "NewSaveSlot").onClick.Invoke();
            HeadlessEngine.RunFrames(30);
            Assert.True(dialog.MainPanel.activeSelf);
            Assert.Contains(folder, AMessageDialog.Instance.MessageTextArea.GetComponent<TMP_Text>().text);
            // The message is dismissed and the blocking file removed, so the same button now
            // writes a real save.
            AMessageDialog.Instance.OnResultButtonPress(0);
            File.Delete(folder);
            SlotButton(dialog, "NewSaveSlot").onClick.Invoke();
            // The first save in an empty folder is expected to be SAVE00000.save. The loop waits
            // up to 200 frames for its info file, which is checked for along with the save itself.
            string file = folder + "/SAVE00000.save";
            for (int i = 0; i < 200 && !File.Exists(file + ASaveGameHelper.cSaveInfoExtension); ++i)
            {
                HeadlessEngine.RunFrame();
            }
            Assert.True(File.Exists(file));
            Assert.True(File.Exists(file + ASaveGameHelper.cSaveInfoExtension));
            // A damaged info file beside it is left out of the listing
            File.WriteAllText(file.Replace("00000", "00001") + ASaveGameHelper.cSaveInfoExtension, "not a save info");
            ASaveDirectoryType saveType;
            ASaveGameInfo listed = ASaveGameHelper.FindMostRecentSave(out saveType);
            Assert.Equal(file, listed.GetFilename());
            Assert.Equal("Tester", listed.RealPlayers.Single().PlayerName);
            HeadlessEngine.RunFrames(3);

            // Load lists the save; picking it loads it
            AUIManager.Instance.ShowLoadGameDialog();
            SlotButton(dialog, "SaveSlot").onClick.Invoke();
            RunWhileLoading();

            // After the load, the game is a different object with the same description.
            Assert.NotSame(savedGame, AGame.Instance);
            Assert.Equal(before, DescribeGame());
        }

        [Fact]
        public void WorkerOnASlotOfARegionTileIsThereAfterSaveAndLoad()
        {
            StartProgram();
            LaunchSmallGame();
            // Turns until the human's region has grown onto an empty settled tile
            ACity city = AGame.Instance.Players.Single(p => p.PlayerType == APlayerType.PT_Human).GetAllCities().Single();
            string empty = AMapController.Instance.EmptySettledTileID;
            // Up to 400 phases until the city controls a tile of the empty settled type; if that
            // never happens, First below throws.
            for (int i = 0; i < 400 && !city.GetControlledTiles().Any(t => t.TypeID == empty); ++i)
            {
                AGame.Instance.NextPhaseSinglePlayer("test");
            }
            ATileCoord coord = city.GetControlledTiles().First(t => t.TypeID == empty).CurrentLoc.TileCoord;
            // One worker is put on that tile type; free workers, projected food and the tile's
            // worked count are then kept as the values the load must restore.
            ACommandManager.Instance.CommandAdjustWorkerCount(city, empty, 1);
            ACommandManager.Instance.ExecuteCommands(true);
            city.HasAnyFreeWorkers(out int free);
            float food = city.GetProjectedIncome(ACity.cResCityFood);
            Assert.True(AMapController.Instance.GetTile(coord).IsWorked(out int worked));

            SaveAndLoadThroughTheDialog();

            // The city is fetched again because the load built a new game; the old reference
            // belongs to the replaced one.
            city = AGame.Instance.Players.Single(p => p.PlayerType == APlayerType.PT_Human).GetAllCities().Single();
            AEntityTile tile = AMapController.Instance.GetTile(coord);
            // The tile must still belong to the same city center after the load.
            Assert.Equal(city.GetTile(), tile.CityCenter);
            Assert.True(tile.IsWorked(out int workedAfter));
            Assert.Equal(worked, workedAfter);
            city.HasAnyFreeWorkers(out int freeAfter);
            Assert.Equal(free, freeAfter);
            Assert.Equal(food, city.GetProjectedIncome(ACity.cResCityFood));
        }

        [Fact]
        public void TownFoundedWithThePowerIsATownAndStaysInItsRegionAfterSaveAndLoad()
        {
            StartProgram();
            LaunchSmallGame();
            APlayer plr = AGame.Instance.Players.Single(p => p.PlayerType == APlayerType.PT_Human);
            ACity city = plr.GetAllCities().Single();
            string empty = AMapController.Instance.EmptySettledTileID;
            for (int i = 0; i < 400 && !city.GetControlledTiles().Any(t => t.TypeID == empty); ++i)
            {
                AGame.Instance.NextPhaseSinglePlayer("test");
            }
            AEntityTile tile = city.GetControlledTiles().First(t => t.TypeID == empty);
            AGameData gd = plr.GetComponent<AGameData>();
            // The power is unlocked by setting the player's game-data key with the unlocked prefix
            // to 1, and 40 culture is given for its use.
            gd.SetBaseValue(ACulturePowerManager.cPowerUnlockedPrefix + "CP_FOUNDTOWN", 1f);
            gd.SetBaseValue(APlayer.cResCulture, 40f);
            Assert.True(plr.GetComponent<ACulturePowerManager>().UsePower("CP_FOUNDTOWN", plr, tile.CurrentLoc.gameObject));
            // The town's building stands on the tile: the tile is a town
            Assert.True(tile.IsTown());
            // The town's entity name is the value compared after the load.
            string townName = city.GetTowns().Single().GetComponent<AEntity>().GetEntityName();

            SaveAndLoadThroughTheDialog();

            city = AGame.Instance.Players.Single(p => p.PlayerType == APlayerType.PT_Human).GetAllCities().Single();
            Assert.Equal(townName, city.GetTowns().Single().GetComponent<AEntity>().GetEntityName());
        }

        [Fact]
        public void AutosaveIsWrittenEveryTwoTurnsAsSet()
        {
            StartProgram();
            // The option as the options dialog sets it: the dropdown's choice index is the turns
            AOptionsManager.Instance.SetValue(AOptionsManager.cOptionAutosaveFrequency, "2");
            LaunchSmallGame();
            string autosave = AGame.GetAutosaveFilename();
            // The autosave file name must carry the autosave extension.
            Assert.EndsWith(ASaveGameHelper.cSaveExtensionAuto, autosave);

            // Advances until turn 5, at most 400 phases, and reads the autosave info after each
            // phase. A turn is recorded only when it differs from the last one recorded, so an
            // info file seen across several phases counts once: seeing 2, 2, 4, 4 records 2 and 4.
            List<int> autosaveTurns = new List<int>();
            for (int i = 0; i < 400 && AGame.Instance.TurnCount < 5; ++i)
            {
                AGame.Instance.NextPhaseSinglePlayer("test");
                if (File.Exists(autosave + ASaveGameHelper.cSaveInfoExtension))
                {
                    ASaveGameInfo info = ASaveGameHelper.CreateSaveGameInfoFromFile(autosave + ASaveGameHelper.cSaveInfoExtension);
                    Assert.True(info.IsAutoSave);
                    if (autosaveTurns.Count == 0 || autosaveTurns[autosaveTurns.Count - 1] != info.TurnCount)
                    {
                        autosaveTurns.Add(info.TurnCount);
                    }
                }
            }
            Assert.Equal(new List<int> { 2, 4 }, autosaveTurns);
        }

        [Fact]
        public void OptionsAreKeptAcrossARestart()
        {
            StartProgram();
            AMainMenuPanel.Instance.SettingsButton.onClick.Invoke();
            HeadlessEngine.RunFrame();
            AOptionsDialog dialog = AOptionsDialog.Instance;
            Assert.NotNull(dialog);

            // The master volume row is found by its label, and its slider is set to 35 on the 0 to
            // 100 scale.
            Slider volume = RowFor(dialog, "MasterVolume").GetComponentInChildren<Slider>(true);
            volume.value = 35;
            // The sound manager holds the 0-100 options as 0-1 volumes
            Assert.Equal(0.35f, ASoundManager.MasterVolume);
            Toggle helpAlerts = RowFor(dialog, "ShowHelpAlerts").GetComponentInChildren<Toggle>(true);
            // Switching the toggle off is the second change that must survive the restart.
            helpAlerts.isOn = false;

            // The restart empties the options in memory, so these values can only come back from
            // what was written in the persistent data path.
            StartProgram();
            Assert.Equal(35f, AOptionsManager.Instance.GetValue(AOptionsManager.cOptionMasterVolume));
            Assert.False(AOptionsManager.Instance.GetBoolValue(AOptionsManager.cOptionShowHelpAlerts, true));
            // Options never set keep their defaults
            Assert.Equal(80f, AOptionsManager.Instance.GetValue(AOptionsManager.cOptionMusicVolume));
            Assert.Equal(0.8f, ASoundManager.Instance.BaseVolume);
        }

        // The row the options dialog made for the option (its label is the option's text).
        private static GameObject RowFor(AOptionsDialog dialog, string key)
        {
            // The label is the option's localized text with the dialog's prefix, which is the text
            // shown in its row.
            string label = AOptionsManager.GetOption(key).GetLocalizedLabelAndTooltip(AOptionsDialog.cOptionLocPrefix, out _, out _);
            foreach (TMP_Text text in dialog.GetComponentsInChildren<TMP_Text>(true))
            {
                // A text directly under the dialog is not in a row, so it is skipped; the first
                // match's parent is the row.
                if (text.text == label && text.transform.parent != dialog.transform)
                {
                    return text.transform.parent.gameObject;
                }
            }
            throw new InvalidOperationException("no row for " + key);
        }

        [Fact]
        public void ReboundEndTurnKeyIsSavedAndReloaded()
        {
            StartProgram();
            // Without a key mappings file the hotkeys have their default keys
            Assert.Equal(KeyCode.Return, AOptionsManager.GetHotkeyManager().GetHotkeyKeyCodePair(HotkeyType.EndTurn).Primary);
            AMainMenuPanel.Instance.SettingsButton.onClick.Invoke();
            HeadlessEngine.RunFrame();
            AOptionsDialog dialog = AOptionsDialog.Instance;

            // Rebinding marks the mappings as changed, which makes Apply interactable; pressing
            // Apply writes the file and disables the button again.
            AOptionsManager.SetHotkey(HotkeyType.EndTurn, KeyCode.E, true, true);
            Button apply = dialog.ApplyHotkeyMappingsObj.GetComponent<Button>();
            Assert.True(apply.interactable);
            apply.onClick.Invoke();
            Assert.False(apply.interactable);
            // The written key bindings file must mention the rebound hotkey.
            Assert.Contains("EndTurn", File.ReadAllText(AHotkeyManager.GetKeyBindingsFilePath()));

            StartProgram();
            Assert.Equal(KeyCode.E, AOptionsManager.GetHotkeyManager().GetHotkeyKeyCodePair(HotkeyType.EndTurn).Primary);
            // A hotkey that was not rebound keeps its default key G after the reload.
            Assert.Equal(KeyCode.G, AOptionsManager.GetHotkeyManager().GetHotkeyKeyCodePair(HotkeyType.ToggleGridKey).Primary);
            // E now triggers EndTurn and Return no longer does; the frame between the presses
            // keeps one key's press from counting in the other check.
            Input.PressKey(KeyCode.E);
            Assert.True(AInputHandler.GetHotkey(HotkeyType.EndTurn));
            HeadlessEngine.RunFrame();
            Input.PressKey(KeyCode.Return);
            Assert.False(AInputHandler.GetHotkey(HotkeyType.EndTurn));
            HeadlessEngine.RunFrame();
        }

        [Fact]
        public void GameSettingChosenBeforeLaunchRulesTheNewGame()
        {
            StartProgram();
            // The setting is given as the text "True"; the launched game must hold NoBarbarians as
            // 1 in its game data.
            AGameSettingsManager.Instance.SetGameSetting("GAMESETTINGS-NOBARBARIANS", "True");
            LaunchSmallGame();
            Assert.Equal(1f, AGame.Instance.GetComponent<AGameData>().GetFloatValue("NoBarbarians"));
        }

        [Fact]
        public void CustomNationIsKeptAndCanBePlayed()
        {
            StartProgram();
            // The builder dialog gets only the name input, base nation dropdown and create button
            // it needs, built as bare objects.
            GameObject obj = new GameObject("NationBuilderDialog");
            ANationBuilderDialog builder = obj.AddComponent<ANationBuilderDialog>();
            builder.NationNameInput = new GameObject("NationName").AddComponent<TMP_InputField>();
            builder.BaseNationDropdown = new GameObject("BaseNation").AddComponent<TMP_Dropdown>();
            builder.CreateButton = new GameObject("Create").AddComponent<Button>();
            builder.OpenDialog();
            builder.NationNameInput.text = "Free Marches";
            builder.CreateButton.onClick.Invoke();
            // Creating the nation writes exactly one XML file into the custom nation folder.
            Assert.Single(Directory.GetFiles(AApplicationState.Instance.GetCustomNationPath(), "*.xml"));
            // A damaged nation file beside it is skipped
            File.WriteAllText(Path.Combine(AApplicationState.Instance.GetCustomNationPath(), "Broken.xml"), "not a nation");

            StartProgram();
            List<APlayerSetupState> custom = new List<APlayerSetupState>();
            APlayerConfigManager.Instance.GetCustomNations(custom);
            APlayerSetupState nation = custom.Single();
            Assert.Equal("Free Marches", nation.NationName);

            // The first setup from SmallGame is the human, replaced here by the custom nation's
            // config, which must succeed.
            AMapCreateParams mapParams = SmallGame();
            APlayerSetupState human = mapParams.PlayerSetup[0];
            Assert.True(APlayerConfigManager.Instance.SetupFromPlayerConfig(human, nation.ConfigID));
            human.PlayerType = APlayerType.PT_Human;
            human.PlayerName = "Tester";
            AMainMenuPanel.Instance.OnLaunchGameButtonClicked(mapParams);
            RunWhileLoading();
            APlayer player = AGame.Instance.Players.Single(p => p.PlayerType == APlayerType.PT_Human);
            // The launched human player must carry the custom nation's config ID and name.
            Assert.Equal(nation.ConfigID, player.SetupState.ConfigID);
            Assert.Equal("Free Marches", player.SetupState.NationName);
        }

        [Fact]
        public void NationBuiltFromTheNewGamePanelCanBePickedThere()
        {
            StartProgram();
            AMainMenuPanel.Instance.CustomGameButton.onClick.Invoke();
            HeadlessEngine.RunFrames(5);
            ANewGameSettingsPanel panel = ANewGameSettingsPanel.Instance;
            panel.NationBuilderButton.onClick.Invoke();
            ANationBuilderDialog builder = panel.NationBuilderDialog;
            // The base nation dropdown of the builder offers no "Random" entry in any letter case.
            Assert.DoesNotContain(builder.BaseNationDropdown.options, o => o.text.Equals("Random", StringComparison.OrdinalIgnoreCase));
            builder.NationNameInput.text = "Sylvaran";
            builder.CreateButton.onClick.Invoke();
            // Creating a nation completes its achievement.
            Assert.True(ASteamManager.Instance.GetAchievementComplete("ACH_CUSTOM_NATION"));
            // The player entry's nation dropdown already lists the new nation, without reopening
            // the panel.
            TMP_Dropdown nations = panel.PlayersContainer.GetComponentInChildren<ACustomPlayerEntry>().NationDropdown;
            Assert.Contains(nations.options, o => o.text == "Sylvaran");
        }

        [Fact]
        public void BrokenSaveFilesAreRefusedAndNothingLoads()
        {
            StartProgram();
            string folder = ASaveGameHelper.GetSaveGamePath(ASaveDirectoryType.SDT_Default);
            Directory.CreateDirectory(folder);
            // The first half of a serialized empty world gives a truncated save, for example 50 of
            // 101 bytes, and an XML document that is not a save gives a foreign one.
            byte[] whole = AApplicationState.CreateSaveSerializer().Serialize(new AWorldState());
            string truncated = folder + "/SAVE00001.save";
            File.WriteAllBytes(truncated, whole.Take(whole.Length / 2).ToArray());
            string foreign = folder + "/SAVE00002.save";
            File.WriteAllText(foreign, "<notasave/>");

            // The third file is never created, so a missing file is tried as well.
            foreach (string file in new[] { truncated, foreign, folder + "/missing.save" })
            {
                string errorText;
                // Each file must be refused with an error text, and LoadGame must start no load,
                // leave no game world and open a message, which is closed before the next file.
                Assert.Null(AApplicationState.ReadWorldState(file, null, out errorText));
                Assert.False(string.IsNullOrEmpty(errorText));

                AApplicationState.Instance.LoadGame(file, ASaveDirectoryType.SDT_Default);
                HeadlessEngine.RunFrames(2);
                Assert.False(AApplicationState.IsGameLoading());
                Assert.Null(AApplicationState.Instance.GameWorld);
                Assert.True(AMessageDialog.Instance.IsDialogOpen());
                AMessageDialog.Instance.OnResultButtonPress(0);
            }
        }

        [Fact]
        public void SaveOfAnotherFormatIsRefusedWithItsMessage()
        {
            StartProgram();
            ASaveGameInfo old = new ASaveGameInfo();
            // A save info with format 18 must be refused, and the message must show both that
            // format and the current one.
            old.SaveFormat = 18;
            old.BuildVersion = "1.0";
            Assert.False(AGame.ValidateGameLoadVersion(old, true));
            Assert.True(AMessageDialog.Instance.IsDialogOpen());
            string shown = AMessageDialog.Instance.MessageTextArea.GetComponent<TMP_Text>().text;
            Assert.Contains("18", shown);
            Assert.Contains(AGame.cCurrentSaveGameFormat.ToString(), shown);
        }

        [Fact]
        public void SteamCloudSaveStoresTheWorldUnderItsNameAndTheInfoBeside()
        {
            // Steam running: the program's Steam manager signs in to the (local) Steam client
            StartProgram();
            LaunchSmallGame();
            // The finally block turns cloud saves off and shuts the Steam client down even when an
            // assertion fails, so later tests do not run with them.
            try
            {
                ASteamManager.AllowSteamCloudSaves = true;
                string file = ASaveGameHelper.GetNewSaveGameFilename(ASaveDirectoryType.SDT_SteamCloudSingleplayer, 20);
                Assert.False(string.IsNullOrEmpty(file));

                ASaveLoadDialogPanel panel = AUIManager.Instance.SaveLoadDialog.GetComponent<ASaveLoadDialogPanel>();
                // The dialog's private cloud flag is set and its private save method called
                // directly, which skips the slot buttons.
                typeof(ASaveLoadDialogPanel).GetField("IsUsingSteamCloud", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(panel, true);
                typeof(ASaveLoadDialogPanel).GetMethod("SaveToFileInternal", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { file });

                // What loading reads back as the world state is the world state
                string errorText;
                // The bytes read back from remote storage are passed to ReadWorldState, which must
                // give a world with the running game's turn.
                AWorldState world = AApplicationState.ReadWorldState(file, ASteamManager.Instance.LoadRemoteFile(file), out errorText);
                Assert.NotNull(world);
                Assert.Equal(AGame.Instance.TurnCount, world.GameState.TurnCount);
                // and the listing finds its info
                ASaveDirectoryType cloud = ASaveDirectoryType.SDT_SteamCloudSingleplayer;
                // The cloud listing must hold exactly this save, marked as a cloud save.
                ASaveGameInfo listed = ASaveGameHelper.LoadSaveGameInfoList(ref cloud).Single();
                Assert.Equal(file, listed.GetFilename());
                Assert.True(listed.IsCloudSave);

                // A save that does not fit in the cloud says so and lists no slot without its game
                Assert.True(Steamworks.SteamRemoteStorage.FileWrite("filler", new byte[Steamworks.SteamRemoteStorage.QuotaRemainingBytes - 4096]));
                string second = ASaveGameHelper.GetNewSaveGameFilename(ASaveDirectoryType.SDT_SteamCloudSingleplayer, 20);
                typeof(ASaveLoadDialogPanel).GetMethod("SaveToFileInternal", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { second });
                Assert.Equal("The game could not be saved to Steam Cloud", AMessageDialog.Instance.MessageTextArea.GetComponent<TMP_Text>().text);
                Assert.Single(ASaveGameHelper.LoadSaveGameInfoList(ref cloud));
            }
            finally
            {
                ASteamManager.AllowSteamCloudSaves = false;
                Steamworks.SteamClient.Shutdown();
            }
        }
    }
}
