/*
 * Drives the main game UI end to end in a headless world: selection, city and vassal panels, the
 * city link picker, turn passing, the menus, Escape handling, the timeline, help and Infopedia
 * text, the resource bar, the game log and the minimap. Each test builds a game at the human's
 * turn through UIWorld. It then acts through simulated clicks and keys, or calls the panel method
 * a button would reach, and reads the state of the AUIManager and AInputHandler singletons.
 * Changes to names made through the command manager only take effect once ExecuteCommands runs.
 * Closing menus and dialogs is checked after a few HeadlessEngine frames. Panel text is read back
 * through UIWorld.Show.
 */
using System.IO;
using ElveNo.Start;
using ElveNo.Tests.Turns;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace ElveNo.Tests.UI
{
    public class UIJobTests
    {
        [Fact]
        public void ClickingAUnitSelectsItShowsTheArmyPanelAndMovesTheCamera()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            APlayer human = game.GetPlayer(1);
            ALocation loc = UIWorld.AddLocation("Tile_3_4", new Vector3(30f, 0f, 40f));
            AEntityCharacter unit = UIWorld.AddUnit(human, loc, "Settler");
            // A second unit shares the tile, so the army panel must list both the settler and the
            // warrior.
            UIWorld.AddUnit(human, loc, "Warrior");
            AUIManager ui = AUIManager.Instance;

            Assert.Equal("", UIWorld.Click(unit.gameObject));

            Assert.Same(unit, AInputHandler.Instance.SelectedEntity);
            Assert.Same(loc, AInputHandler.Instance.SelectedLocation);
            Assert.True(unit.GetComponent<ASelectable>().IsSelected);
            Assert.True(ui.ArmyPanel.activeSelf);
            string shown = UIWorld.Show(ui.ArmyPanel);
            Assert.Contains("Settler", shown);
            Assert.Contains("Warrior", shown);
            // The camera looks at the unit's tile
            Vector3 lookAt = AInputHandler.Instance.GetWorldPosFromViewport(new Vector3(0.5f, 0.5f, 0f), false);
            Assert.Equal(30f, lookAt.x, 2);
            Assert.Equal(40f, lookAt.z, 2);
        }

        [Fact]
        public void ClickingACityShowsItInTheRegionPanelAndTheOutlinerListsIt()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            APlayer human = game.GetPlayer(1);
            ALocation loc = UIWorld.AddLocation("Tile_5_5", Vector3.zero);
            AEntityTile city = UIWorld.AddCity(human, loc, "Highgarden");
            UIWorld.AddUnit(human, loc, "Guard");
            AUIManager ui = AUIManager.Instance;

            UIWorld.Click(city.gameObject);

            Assert.Same(city, AInputHandler.Instance.SelectedEntity);
            // Selecting a city fills the region panel and leaves the army panel closed, even
            // though a unit stands on the same tile.
            Assert.False(ui.ArmyPanel.activeSelf);
            ARegionInfoPanel2 region = ui.RegionInfoPanel2.GetComponent<ARegionInfoPanel2>();
            Assert.Same(city.GetComponent<ACity>(), region.CurrentRegion);
            Assert.Equal("Highgarden", region.RegionNameText.text);

            // The outliner lists the city and the unit; its city entry opens the city again
            ui.OutlinerPanel.GetComponent<AOutlinerPanel>().Refresh();
            string outliner = UIWorld.Show(ui.OutlinerPanel);
            Assert.Contains("Highgarden", outliner);
            Assert.Contains("Guard", outliner);
        }

        [Fact]
        public void AVassalsRegionIsRenamedInItsPanelAndAnEmptyNameIsRefused()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AEntityTile city = UIWorld.AddCity(game.GetPlayer(1), UIWorld.AddLocation("Tile_5_5", Vector3.zero), "Elsalia");
            city.GetComponent<ACity>().SetVassal(true);
            AVassalPanel panel = AUIManager.Instance.VassalPanel.GetComponent<AVassalPanel>();
            AInputHandler.Instance.DoCitySelection(city, ACityPanelTabMode.CPTM_Workers);

            // "<>" sanitizes to an empty name: no rename
            foreach (string typed in new[] { "Thornvale", "<>" })
            {
                // Each pass clicks rename, types through Program.Set and runs the queued commands.
                // Both passes must end with the name Thornvale and the rename button showing
                // again, so the second, sanitized input must change nothing.
                UIWorld.Click(panel.RegionRenameButton);
                // The StringWriter only takes whatever Program.Set writes out; its contents are
                // never read.
                Program.Set(panel.RegionNameInputField, "RegionNameInputField", typed, new StringWriter());
                // The rename is queued as a command, so the entity's name and the label change
                // only once the queue is executed.
                ACommandManager.Instance.ExecuteCommands(true);
                Assert.Equal("Thornvale", city.GetComponent<AGameData>().GetStringValue(AEntity.cEntityName));
                Assert.Equal("Thornvale", panel.RegionNameLabel.GetComponent<TMP_Text>().text);
                Assert.True(panel.RegionRenameButton.activeSelf);
            }

            // The undo puts the old name back
            ACommandManager.Instance.CommandUndo();
            // The undo is queued too. A single undo brings back Elsalia, which shows that the
            // refused empty name added no command of its own.
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal("Elsalia", city.GetComponent<AGameData>().GetStringValue(AEntity.cEntityName));
        }

        [Fact]
        public void AVassalsTakeBackButtonSaysWhenItCannotBePaid()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AEntityTile city = UIWorld.AddCity(game.GetPlayer(1), UIWorld.AddLocation("Tile_5_5", Vector3.zero), "Elsalia");
            city.GetComponent<ACity>().SetVassal(true);
            // Four people cost culture to take back, and the player has none
            city.GetComponent<AGameData>().SetBaseValue(ACity.cPopulation, 4f);
            AInputHandler.Instance.DoCitySelection(city, ACityPanelTabMode.CPTM_Workers);

            GameObject button = AUIManager.Instance.VassalPanel.GetComponent<AVassalPanel>().DestroyButton;
            // The refusal reason is read from the tooltip's raw text, so no pointer event is
            // needed to check it.
            Assert.Equal("You cannot pay to take this vassal back.", button.GetComponent<ATooltip>().RawText);
        }

        [Fact]
        public void ChangeDestinationListsThePlayersOtherCityAndItsClickLinksIt()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AEntityTile home = UIWorld.AddCity(game.GetPlayer(1), AMapController.Instance.CreateLocation(new ATileCoord(3, 4)), "Highgarden");
            UIWorld.AddCity(game.GetPlayer(1), AMapController.Instance.CreateLocation(new ATileCoord(6, 4)), "Thornvale").InstanceID = 2;
            ACityLinkPickerDialog picker = AUIManager.Instance.CityLinkPickerDialog.GetComponent<ACityLinkPickerDialog>();

            // The picker is opened for the home city, so the list should hold the player's other
            // city.
            AUIManager.Instance.ShowCityLinkPickerDialog(home);
            Assert.Contains("Thornvale", UIWorld.Show(picker.ListViewerPanel));
            // The first row of the list viewer is Thornvale's entry, and clicking it chooses that
            // city as the link.
            UIWorld.Click(picker.ListViewerPanel.transform.GetChild(0).gameObject);
            // The link is also a queued command; only after it runs do the picker close and the
            // link become readable.
            ACommandManager.Instance.ExecuteCommands(true);

            Assert.False(picker.gameObject.activeSelf);
            Assert.Equal("Thornvale", home.GetComponent<ACity>().GetLinkedCity().GetTile().GetEntityName());
        }

        [Fact]
        public void TheNextTurnButtonEndsTheTurn()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            // The turn count only reaches 2 after the AI has acted and the turn has come back to
            // player 1, so both waits are needed.
            Assert.Equal(1, game.TurnCount);

            UIWorld.Click(AUIManager.Instance.NextTurnButton);

            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 2)), "the AI never got its turn");
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)), "the turn never came back");
            Assert.Equal(2, game.TurnCount);
        }

        [Fact]
        public void TheSettingsButtonOpensTheGameMenuAndResumeClosesIt()
        {
            UIWorld.CreateAtHumanTurn();
            AUIManager ui = AUIManager.Instance;

            // The buttons are looked up by their object names, so renaming them in the scene
            // breaks these lookups.
            UIWorld.Click(ui.MiscButtonPanel.transform.Find("SettingsButton").gameObject);
            Assert.True(ui.GameMenu.activeSelf);

            UIWorld.Click(ui.GameMenu.transform.Find("ResumeButton").gameObject);
            // The menu is checked as closed only after two frames, the same wait that the other
            // close buttons get here.
            HeadlessEngine.RunFrames(2);
            Assert.False(ui.GameMenu.activeSelf);
        }

        [Fact]
        public void EscapeClosesTheOpenDialogAndWithNoneOpensTheGameMenu()
        {
            UIWorld.CreateAtHumanTurn();
            AUIManager ui = AUIManager.Instance;
            UIWorld.Key(KeyCode.F1);
            Assert.True(ui.InfopediaDialog.activeSelf);

            // With a dialog open, Escape closes just that dialog, and the game menu stays shut.
            UIWorld.Key(KeyCode.Escape);
            HeadlessEngine.RunFrames(2);
            Assert.False(ui.InfopediaDialog.activeSelf);
            Assert.False(ui.GameMenu.activeSelf);

            // With nothing open, the next Escape opens the game menu at once, with no frames run.
            UIWorld.Key(KeyCode.Escape);
            Assert.True(ui.GameMenu.activeSelf);
        }

        [Fact]
        public void EscapeClosesTheCityPanelBeforeTheGameMenuComes()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AEntityTile city = UIWorld.AddCity(game.GetPlayer(1), UIWorld.AddLocation("Tile_5_5", Vector3.zero), "Highgarden");
            AUIManager ui = AUIManager.Instance;
            AInputHandler.Instance.DoCitySelection(city, ACityPanelTabMode.CPTM_Workers);
            Assert.True(ui.CityPanel.activeSelf);

            // The city panel counts as the open dialog, so Escape closes it and brings back the
            // next turn button instead of opening the menu.
            UIWorld.Key(KeyCode.Escape);

            Assert.False(ui.CityPanel.activeSelf);
            Assert.False(ui.GameMenu.activeSelf);
            Assert.True(ui.NextTurnButton.activeSelf);
        }

        [Fact]
        public void TheTimelineButtonOpensTheTimelineOnThePresentAgeAndTheAgesAfterIt()
        {
            // The first age's base tech, researched as a new game's player has it
            UIWorld.CreateAtHumanTurn().GetPlayer(1).SetResearched("TECHAGE1-BASE");
            AUIManager ui = AUIManager.Instance;

            Assert.Equal("", UIWorld.Click(ui.MiscButtonPanel.transform.Find("TimelineButton").gameObject));

            Assert.True(ui.TimelinePanel.activeSelf);
            // While the timeline is open, the next turn button is hidden, and closing the timeline
            // brings it back.
            Assert.False(ui.NextTurnButton.activeSelf);
            string shown = UIWorld.Show(ui.TimelinePanel);
            // The age titles are looked up from the string table and matched in quotes, which is
            // how Show renders text.
            Assert.Contains("\"" + AStringTable.Instance.GetString("TECHAGE1-AgeTitle") + "\"", shown);
            // At least one cloned timeline entry must have been built between the ages.
            Assert.Contains("TimelineEntry(Clone)", shown);
            Assert.Contains("\"" + AStringTable.Instance.GetString("TECHAGE2-AgeTitle") + "\"", shown);

            UIWorld.Click(ui.TimelinePanel.transform.Find("CloseButton").gameObject);
            HeadlessEngine.RunFrames(2);
            Assert.False(ui.TimelinePanel.activeSelf);
            Assert.True(ui.NextTurnButton.activeSelf);
        }

        [Fact]
        public void InfopediaTopicsMegaprojectStagesAndStatsReadTheirTextFromTheStringTable()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AUIManager ui = AUIManager.Instance;
            AInfopediaDialog pedia = ui.InfopediaDialog.GetComponent<AInfopediaDialog>();
            AInfopediaData data = AInfopediaData.Instance;
            // Every topic of every master category is rendered in turn, and a "[" in the body text
            // fails the test as text not read from the table.
            foreach (AInfopediaTopicType type in data.GetMasterTopicCategories())
            {
                foreach (string topic in data.GetTopics(type))
                {
                    pedia.SetContent(data.CreateContentCode(type, topic), false);
                    Assert.DoesNotContain("[", pedia.BodyText.text);
                }
            }

            // The stages must appear under their readable names such as Foundations, with no raw
            // MSS_ keys and no brackets left in the text.
            ui.MegaprojectViewDialog.GetComponent<AMegaprojectViewDialog>().OpenDialog(null);
            string stages = UIWorld.Show(ui.MegaprojectViewDialog);
            Assert.Contains("Foundations (", stages);
            Assert.DoesNotContain("MSS_", stages);
            Assert.DoesNotContain("[", stages);

            game.StringTable = AStringTable.Instance.gameObject; // as the pregame sets it
            // The stat key is looked up only after the string table has been attached to the game,
            // and it must resolve to its display name.
            Assert.Equal("Command", game.GetGameDataDisplayName("StatCommand"));
        }

        [Fact]
        public void TheHelpButtonShowsTheLastHelpTopic()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            // The latest entry in the help history is the topic that the Help button shows.
            game.GetPlayer(1).AddHelpTopicToHistory("MOVEMENT");
            AUIManager ui = AUIManager.Instance;

            UIWorld.Click(ui.MiscButtonPanel.transform.Find("HelpButton").gameObject);

            Assert.True(ui.ViewHelpDialog.activeSelf);
            Assert.Equal("MOVEMENT", ui.GetLastHelpTopic());
            string text = ui.ViewHelpDialog.GetComponent<AHelpDialog>().HelpTextArea.GetComponent<TextMeshProUGUI>().text;
            Assert.Equal(AStringTable.Instance.GetString("Help-TopicText-MOVEMENT"), text);
            // Its dismiss button closes it
            Transform dismiss = ui.ViewHelpDialog.GetComponent<AHelpDialog>().HelpButtonPanel.transform.GetChild(0);
            UIWorld.Click(dismiss.gameObject);
            HeadlessEngine.RunFrames(2);
            Assert.False(ui.ViewHelpDialog.activeSelf);
        }

        [Fact]
        public void TheInfopediaKeyOpensTheInfopediaAndARelatedTopicFollows()
        {
            UIWorld.CreateAtHumanTurn();
            AUIManager ui = AUIManager.Instance;
            AInfopediaDialog pedia = ui.InfopediaDialog.GetComponent<AInfopediaDialog>();

            UIWorld.Key(KeyCode.F1);

            Assert.True(ui.InfopediaDialog.activeSelf);
            // Content codes take the form category|topic, and F1 opens the getting-started topic
            // under ITT_Misc.
            Assert.Equal("ITT_Misc|GETTINGSTARTED", pedia.CurrentContentCode);
            Assert.Equal(AStringTable.Instance.GetString("Info-Topic-GETTINGSTARTED-Title"), pedia.TitleText.text);

            // Related entries are child objects named by their content codes, so Find with a code
            // reaches that link.
            UIWorld.Click(pedia.RelatedContainer.transform.Find("ITT_Unit|U_SETTLER").gameObject);
            Assert.Equal("ITT_Unit|U_SETTLER", pedia.CurrentContentCode);
            // The settler topic brings its own related list, including the homeland building.
            Assert.NotNull(pedia.RelatedContainer.transform.Find("ITT_Building|B_HOMELAND"));

            // Back returns to the topic that was shown before the related link was followed.
            UIWorld.Click(ui.InfopediaDialog.transform.Find("BackButton").gameObject);
            Assert.Equal("ITT_Misc|GETTINGSTARTED", pedia.CurrentContentCode);
        }
        [Fact]
        public void TheResourceBarShowsTheStockAndItsTooltipItemizesIt()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AGameData gd = game.GetPlayer(1).GetComponent<AGameData>();
            gd.SetBaseValue(APlayer.cResCoin, 42f);
            // The per-turn income shown is the projected one (cities' and the player's own buffs on it)
            gd.SetBaseValue(AGame.cProjectedResource + "-" + APlayer.cResCoin, 3f);
            AUIManager ui = AUIManager.Instance;
            ui.ResourcePanel2.GetComponent<AResourcePanel2>().Refresh();

            GameObject coin = ui.ResourcePanel2.transform.Find(APlayer.cResCoin).gameObject;
            // The bar shows the stock 42 first, with the projected +3 inside the parentheses after
            // it.
            Assert.StartsWith("42 (", coin.GetComponent<TextMeshProUGUI>().text);
            Assert.Contains("+3", coin.GetComponent<TextMeshProUGUI>().text);

            // The pointer over it shows the itemized tooltip
            coin.GetComponent<ATooltip>().OnPointerEnter(new PointerEventData(EventSystem.current));
            string tooltip = ATooltipController.Instance.CurrentText;
            Assert.Contains(game.GetGameDataDisplayName(APlayer.cResCoin), tooltip);
            Assert.Contains("42", tooltip);
            Assert.Contains("+3", tooltip);
        }
        [Fact]
        public void TheGameLogButtonListsTheGameLog()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AUIManager ui = AUIManager.Instance;
            // An entry for turn "1" is added, which the log shows as "Turn 1 begins.".
            game.GameResultLog.AddEntry(ResultLogEntryType.RLE_NextTurn, -1, -1, "1", "", "");

            UIWorld.Click(ui.MiscButtonPanel.transform.Find("GameLogButton").gameObject);

            Assert.True(ui.GameLog.activeSelf);
            string shown = UIWorld.Show(ui.GameLog);
            Assert.Contains("\"Turn 1 begins.\"", shown);
            // An undone event's line goes
            int eventID = game.GameResultLog.LogEntries[game.GameResultLog.LogEntries.Count - 1].EventID;
            game.UndoGameResultLog(eventID);
            HeadlessEngine.RunFrame();
            Assert.Null(ui.GameLog.transform.Find("Entries/Event" + eventID));
        }
        [Fact]
        public void AClickOnTheMinimapMovesTheView()
        {
            UIWorld.CreateAtHumanTurn();
            AMapController map = AMapController.Instance;
            // A 4 by 4 map with its far corner tile at (3, 3), placed at world x 70 and z 55.
            map.Width = 4;
            map.Height = 4;
            ALocation corner = UIWorld.AddLocation("Tile_3_3", new Vector3(70f, 0f, 55f));
            corner.TileCoord = new ATileCoord(3, 3);
            // The tile is registered under its coordinate's hash code, so the map's lookup by
            // coordinate finds it.
            map.Locations[corner.TileCoord.GetHashCode()] = corner;

            // "mouse 1850 170" then "press 0": the upper right quarter of the minimap
            Input.SetMousePosition(1850f, 170f);
            // One frame lets the new mouse position register before the button press.
            HeadlessEngine.RunFrame();
            // The Mouse0 press acts as a click on the minimap, and the view then centres on the
            // corner tile, checked through the viewport centre as in the unit-selection test.
            UIWorld.Key(KeyCode.Mouse0);

            Vector3 lookAt = AInputHandler.Instance.GetWorldPosFromViewport(new Vector3(0.5f, 0.5f, 0f), false);
            Assert.Equal(70f, lookAt.x, 2);
            Assert.Equal(55f, lookAt.z, 2);
        }
    }
}
