/*
 * Drives the city and economy systems in a game made by CityWorld. It covers research and age
 * advances, tech discounts, growth and production, workers, trade, religion, culture powers with
 * their dialogs and undo, diplomacy, deployed workers, player discovery, megaprojects and the
 * social fabric. Player actions go through ACommandManager: a Command call queues the action and
 * ExecuteCommands(true) carries it out. Afterwards LastRefusalText holds the string-table text of
 * a refusal (empty when there was none), and AUndoManager shows whether an undo step was recorded.
 * Turn effects are read after CityWorld.TurnStart.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Cities
{
    /// <summary>
    /// One test per job of the cities and economy: research, production and growth, workers,
    /// trade, religion, diplomacy, megaprojects.
    /// </summary>
    public class CityJobTests
    {
        [Fact]
        public void TechIsResearchedOverTurnsAndTheAdvanceOpensTheNextAge()
        {
            AGame game = CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            Assert.Equal(1, plr.GetAgeNumber());
            ACard agriculture = ADeckManager.Instance.FindCardAuto("TECHAGE1-AGRICULTURE");
            // Setting the current tech is a queued command, so GetCurrentTech shows it only after
            // ExecuteCommands.
            ACommandManager.Instance.CommandSetCurrentTech(plr.PlayerNum, agriculture);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Same(agriculture, plr.GetCurrentTech());

            // 20 points: 12 knowledge a turn finishes it in the second turn
            AGameData gd = plr.GetComponent<AGameData>();
            // Stored knowledge flows into the current tech at turn start. After the first turn the
            // tech has 12 points. After the second it has 24 against its cost of 20, leaving 24 -
            // 20 = 4 knowledge over.
            gd.SetBaseValue(APlayer.cResKnowledge, 12f);
            CityWorld.TurnStart(plr);
            Assert.False(plr.HasResearched("TECHAGE1-AGRICULTURE"));
            Assert.Equal(12f, plr.GetTechPointsForTech(agriculture));
            gd.AdjustBaseValue(APlayer.cResKnowledge, 12f, true);
            CityWorld.TurnStart(plr);
            Assert.True(plr.HasResearched("TECHAGE1-AGRICULTURE"));
            Assert.Null(plr.GetCurrentTech());
            Assert.Equal(4f, CityWorld.Res(plr, APlayer.cResKnowledge));
            // Completing Agriculture unlocks the granary.
            Assert.True(plr.CheckUnlock("B_GRANARY"));

            // The advance into age 2 wants two techs of age 1: refused with one, taken with two
            ACard advance = ADeckManager.Instance.FindCardAuto("TECHAGE1-ADVANCE_AGE2");
            // With only one age-1 tech, the command is refused: no current tech is set, and the
            // missing-prerequisite text is the refusal.
            ACommandManager.Instance.CommandSetCurrentTech(plr.PlayerNum, advance);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Null(plr.GetCurrentTech());
            Assert.Equal(AStringTable.Instance.GetString("UI-Research-MissingPrerequisite"), ACommandManager.Instance.LastRefusalText);
            plr.SetResearched("TECHAGE1-TOOLMAKING");
            // SetCurrentTech is the direct call. Its out string carries the failure text, which
            // becomes the assert message if it returns false.
            Assert.True(plr.SetCurrentTech(advance, out string failure), failure);
            gd.SetBaseValue(APlayer.cResKnowledge, 1000f);
            // 1000 knowledge covers the advance in one turn. The player moves into TECHAGE2-BASE
            // and that age joins the game's chosen ages.
            CityWorld.TurnStart(plr);
            Assert.True(plr.HasResearched("TECHAGE1-ADVANCE_AGE2"));
            Assert.Equal("TECHAGE2-BASE", plr.GetAge());
            Assert.Equal(2, plr.GetAgeNumber());
            Assert.Contains("TECHAGE2-BASE", game.ChosenAges);
        }

        [Fact]
        public void AnAdvanceLockedByAnotherPlayersVariantPickIsNeitherCompletedNorKept()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            plr.SetResearched("TECHAGE1-AGRICULTURE");
            plr.SetResearched("TECHAGE1-TOOLMAKING");
            // Set up so the advance would complete this turn: both prerequisites are researched
            // and 1000 knowledge is stored.
            Assert.True(plr.SetCurrentTech(ADeckManager.Instance.FindCardAuto("TECHAGE1-ADVANCE_AGE2"), out string failure), failure);
            plr.GetComponent<AGameData>().SetBaseValue(APlayer.cResKnowledge, 1000f);

            // The other player reaches the variant age first: the advance being researched is locked
            CityWorld.Player(2).SetResearched("TECHAGE1-ADVANCE_AGE2V");
            // At turn start the locked advance is dropped unfinished, the current tech is cleared,
            // and the age stays TECHAGE1-BASE.
            CityWorld.TurnStart(plr);
            Assert.False(plr.HasResearched("TECHAGE1-ADVANCE_AGE2"));
            Assert.Null(plr.GetCurrentTech());
            Assert.Equal("TECHAGE1-BASE", plr.GetAge());
        }

        [Fact]
        public void EachFirstAgeTechBeyondTheTwoTheAdvanceNeedsTakesAPlainDiscountOffItsCost()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            ACard advance = ADeckManager.Instance.FindCardAuto("TECHAGE1-ADVANCE_AGE2");
            plr.SetResearched("TECHAGE1-AGRICULTURE");
            plr.SetResearched("TECHAGE1-TOOLMAKING");
            // With exactly the two techs the advance needs, the cost is the base 40.
            Assert.Equal(40f, ATechManager.Instance.GetCostForTech(advance, plr, null));
            // 5% off for each tech beyond the two, compounded
            plr.SetResearched("TECHAGE1-ARCHERY");
            // One extra tech gives 40 × 0.95 = 38. The 3 is the number of decimal places compared.
            Assert.Equal(38f, ATechManager.Instance.GetCostForTech(advance, plr, null), 3);
            plr.SetResearched("TECHAGE1-MYSTICISM");
            // Two extras give 40 × 0.95 × 0.95 = 36.1.
            Assert.Equal(36.1f, ATechManager.Instance.GetCostForTech(advance, plr, null), 3);
        }

        [Fact]
        public void CityGrowsAndBuildsTheQueuedBuildingAfterItsTurns()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            // Player 1's city at (3, 3) with population 1. Its 10 production, 8 food and 3 coin
            // are what each turn below adds.
            ACity city = CityWorld.City(1, 3, 3, 1, (ACity.cProductionPoints, 10f), (ACity.cResCityFood, 8f), (APlayer.cResCoin, 3f));
            ACommandManager.Instance.CommandSetProduction(city, "B_GRANARY", 0);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.True(city.PrimaryProductionQueue.ContainsEntity("B_GRANARY"));
            // The queue is no data an undo puts back: the pick is not offered for undo
            Assert.False(plr.GetComponent<AUndoManager>().CanPotentiallyUndo());
            float coin = CityWorld.Res(plr, APlayer.cResCoin);

            // 30 points at 10 a turn; growth to 2 wants 10 + 5 food, 8 a turn
            CityWorld.TurnStart(plr);
            CityWorld.TurnStart(plr);
            // After two turns the granary has 2 × 10 = 20 of its 30 points. Food reached 2 × 8 =
            // 16 against the 15 that growth at population 1 wants, so the city grew to 2 with 16 -
            // 15 = 1 stored.
            Assert.Equal(20f, city.PrimaryProductionQueue.GetProductionPoints(AEntityInfoManager.Instance.Get("B_GRANARY")));
            Assert.Equal(2, city.GetPopulation());
            Assert.Equal(1f, city.GetFoodStored());
            Assert.Equal(0, city.GetBuildingCount("B_GRANARY"));
            CityWorld.TurnStart(plr);
            // The third turn's 10 points reach 30, so the granary is built and the queue empties.
            Assert.Equal(1, city.GetBuildingCount("B_GRANARY"));
            Assert.True(city.PrimaryProductionQueue.IsEmpty());
            // Three turns at 3 coin each add 9.
            Assert.Equal(coin + 9f, CityWorld.Res(plr, APlayer.cResCoin));

            // The granary's food counts from then on
            Assert.Equal(10f, city.GetProjectedIncome(ACity.cResCityFood));
        }

        [Fact]
        public void WorkersMovedOntoTilesChangeTheYieldAndAFullSlotIsRefused()
        {
            CityWorld.Create(2);
            // Population 3, so there are three workers to place.
            ACity city = CityWorld.City(1, 3, 3, 3);
            // After the coordinates come the improvement, its worker slots, the resource it yields
            // and the yield per worker: the farm has 2 slots at 2 food, and the mine 1 slot at 3
            // production.
            CityWorld.WorkTile(city, 4, 3, "T_FARM", 2, ACity.cResCityFood, 2f);
            CityWorld.WorkTile(city, 3, 4, "T_MINE", 1, ACity.cProductionPoints, 3f);
            city.FullRefreshEconomy(false);
            // With no worker placed yet, projected food income is 0.
            Assert.Equal(0f, city.GetProjectedIncome(ACity.cResCityFood));

            ACommandManager.Instance.CommandAdjustWorkerCount(city, "T_FARM", 2);
            ACommandManager.Instance.CommandAdjustWorkerCount(city, "T_MINE", 1);
            ACommandManager.Instance.ExecuteCommands(true);
            // Two workers at 2 food give 4, and the one on the mine gives 3, so all three workers
            // are placed.
            Assert.Equal(4f, city.GetProjectedIncome(ACity.cResCityFood));
            Assert.Equal(3f, city.GetProjectedIncome(ACity.cProductionPoints));
            city.HasAnyFreeWorkers(out int free);
            Assert.Equal(0, free);

            // One back off the farm, and the mine has no room for it
            ACommandManager.Instance.CommandAdjustWorkerCount(city, "T_FARM", -1);
            ACommandManager.Instance.ExecuteCommands(true);
            // Taking one worker off the farm leaves 2 food and one free worker.
            Assert.Equal(2f, city.GetProjectedIncome(ACity.cResCityFood));
            ACommandManager.Instance.CommandAdjustWorkerCount(city, "T_MINE", 1);
            ACommandManager.Instance.ExecuteCommands(true);
            // The mine's single slot is already filled, so the move is refused, production stays
            // 3, and the worker stays free.
            Assert.Equal(AStringTable.Instance.GetString("UI-Workers-SlotsFull"), ACommandManager.Instance.LastRefusalText);
            Assert.Equal(3f, city.GetProjectedIncome(ACity.cProductionPoints));
            city.HasAnyFreeWorkers(out free);
            Assert.Equal(1, free);
        }

        [Fact]
        public void GoodsExportedByOnePlayerAreImportedByAnother()
        {
            CityWorld.Create(2);
            APlayer seller = CityWorld.Player(1);
            APlayer buyer = CityWorld.Player(2);
            CityWorld.Meet(seller, buyer, DiplomaticRelationship.DR_Peace);
            // Player 1's city gets a Tools goods value of 2. Player 2's city is placed at (8, 8).
            ACity maker = CityWorld.City(1, 3, 3, 1, (AGame.cGameDataGoodsPrefix + "Tools", 2f));
            ACity user = CityWorld.City(2, 8, 8, 1);
            // The seller starts at 0 coin so its balance afterwards is exactly what it was paid.
            seller.GetComponent<AGameData>().SetBaseValue(APlayer.cResCoin, 0f);
            // Too little stored coin to earn interest (5%, floored)
            buyer.GetComponent<AGameData>().SetBaseValue(APlayer.cResCoin, 19f);

            // Export slot after the one import slot of a level 1 region
            ACommandManager.Instance.CommandSetImportExportGood(maker, 1, "Tools");
            // Slot 0 of the buyer's city is its import slot.
            ACommandManager.Instance.CommandSetImportExportGood(user, 0, "Tools");
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal("", ACommandManager.Instance.LastRefusalText);
            // One Tools now moves, and each city projects 1 of it.
            Assert.Equal(1f, maker.GetProjectedIncome(AGame.cGameDataGoodsPrefix + "Tools"));
            Assert.Equal(1f, user.GetProjectedIncome(AGame.cGameDataGoodsPrefix + "Tools"));
            // Nor are the trade entries: the trade change is not offered for undo
            Assert.False(buyer.GetComponent<AUndoManager>().CanPotentiallyUndo());

            // The buyer pays the trade value with the markup to the seller
            CityWorld.TurnStart(buyer);
            float price = ACity.GetImportCost(buyer, "Tools");
            // The import costs 6: the buyer goes from 19 to 13 and the seller from 0 to 6.
            Assert.Equal(6f, price, 3);
            Assert.Equal(19f - price, CityWorld.Res(buyer, APlayer.cResCoin), 3);
            Assert.Equal(price, CityWorld.Res(seller, APlayer.cResCoin), 3);

            // Cleared, the goods stop moving
            ACommandManager.Instance.CommandClearImportExportGood(user, 0);
            ACommandManager.Instance.ExecuteCommands(true);
            // After the clear, the buyer's Tools income falls to 0 and no undo step is recorded.
            Assert.Equal(0f, user.GetProjectedIncome(AGame.cGameDataGoodsPrefix + "Tools"));
            Assert.False(buyer.GetComponent<AUndoManager>().CanPotentiallyUndo());

            // The empty slot's clear changes nothing, an earlier step's undo included
            ACommandManager.Instance.CommandRenameCity(user.GetComponent<AEntityTile>(), "Newburg");
            // The rename records an undo step, and clearing the already empty slot afterwards
            // leaves that step in place.
            ACommandManager.Instance.CommandClearImportExportGood(user, 0);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.True(buyer.GetComponent<AUndoManager>().CanPotentiallyUndo());
        }

        [Fact]
        public void ReligionFoundedInARegionSpreadsToTheRegionsAround()
        {
            AGame game = CityWorld.Create(2);
            APlayer founder = CityWorld.Player(1);
            // The founder's city at (3, 3) has population 4 and 5 faith. Player 2's city at (5, 3)
            // is two tiles away and also has population 4.
            ACity home = CityWorld.City(1, 3, 3, 4, (ACity.cResCityFaith, 5f));
            ACity near = CityWorld.City(2, 5, 3, 4);
            Assert.Contains("REL_SUN", game.GetAvailableDefaultReligions());
            game.GetDefaultReligionInfo("REL_SUN", out AReligionInfo sun);

            // Founding on the home tile takes REL_SUN out of the available default religions and
            // makes it the founder's religion.
            ACommandManager.Instance.CommandCreateReligion(sun, home.GetTileCoord(), true);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal(1, game.GetFoundedReligionCount());
            Assert.DoesNotContain("REL_SUN", game.GetAvailableDefaultReligions());
            Assert.Equal("REL_SUN", founder.GetReligion());
            // Player 1 controls REL_SUN, with the home city's tile as its birthplace.
            Assert.Equal(1, game.GetReligionController("REL_SUN", out AEntityTile birthplace));
            Assert.Same(home.GetTile(), birthplace);
            // All 4 of the home city's people follow it, while the near city has no religion yet.
            Assert.Equal(4, home.GetReligiousPopulation()["REL_SUN"]);
            Assert.False(near.HasAnyReligion());

            // The founder's turn: the faith presses on the region two tiles away
            CityWorld.TurnStart(founder);
            Assert.True(near.HasAnyReligion());
            Assert.True(near.GetReligions(false)["REL_SUN"] > 0f);
            // The global REL_SUN population is at least the home city's 4.
            Assert.True(game.GetGlobalReligionPopulation(false)["REL_SUN"] >= 4f);
        }

        [Fact]
        public void TheFoundReligionPowerPlaysTheCardAndTheBirthplaceGetsItsHolySite()
        {
            AGame game = CityWorld.Create(2);
            APlayer founder = CityWorld.Player(1);
            ACity home = CityWorld.Player(1).GetCityWithLargestPopulation();
            ACulturePowerManager powers = founder.GetComponent<ACulturePowerManager>();
            // Culture powers are loaded from their XMLs when this one is not present yet.
            if (powers.GetCulturePower("CP_FOUNDRELIGION") == null)
            {
                powers.LoadXMLs();
            }
            AGameData gd = founder.GetComponent<AGameData>();
            // 50 coin covers the founding, so the first refusal comes from the requirement alone.
            gd.SetBaseValue(APlayer.cResCoin, 50f);
            // Without Mysticism the card's requirement refuses it
            Assert.False(powers.UsePower("CP_FOUNDRELIGION", founder, null));

            // The human names it in the create dialog, which founds it in the region the card chose
            gd.SetBaseValue("CanFoundReligion", 1f);
            // As the human current player, using the power opens the religion create dialog.
            founder.PlayerType = APlayerType.PT_Human;
            game.CurrPlayer = founder;
            Assert.True(powers.UsePower("CP_FOUNDRELIGION", founder, null));
            GameObject dialog = AUIManager.Instance.ReligionCreateDialog;
            Assert.True(dialog.activeSelf);
            // Dropdown entry 1 is picked, and the create button queues the founding that
            // ExecuteCommands carries out.
            dialog.GetComponent<AReligionCreateDialog>().PickerDropdown.GetComponent<TMPro.TMP_Dropdown>().value = 1;
            dialog.GetComponent<AReligionCreateDialog>().OnCreateButtonPressed();
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal(1, game.GetFoundedReligionCount());
            // 50 - 30 = 20 coin is left. The birthplace city gains the starting building and the
            // founder's religion counts as real.
            Assert.Equal(20f, gd.GetFloatValue(APlayer.cResCoin));
            Assert.True(home.HasBuilding(AReligionInfo.cCreateReligionStartingBuildingEntity));
            Assert.True(ACity.IsReligionReal(founder.GetReligion()));

            // A player founds once: a second founding is refused before its cost
            gd.SetBaseValue(APlayer.cResCoin, 50f);
            // The second use is refused even with 50 coin back in store.
            Assert.False(powers.UsePower("CP_FOUNDRELIGION", founder, null));
        }

        [Fact]
        public void CancellingTheReligionDialogGivesBackTheFoundingsCost()
        {
            AGame game = CityWorld.Create(2);
            APlayer founder = CityWorld.Player(1);
            if (founder.GetComponent<ACulturePowerManager>().GetCulturePower("CP_FOUNDRELIGION") == null)
            {
                founder.GetComponent<ACulturePowerManager>().LoadXMLs();
            }
            AGameData gd = founder.GetComponent<AGameData>();
            gd.SetBaseValue(APlayer.cResCoin, 50f);
            gd.SetBaseValue("CanFoundReligion", 1f);
            founder.PlayerType = APlayerType.PT_Human;
            game.CurrPlayer = founder;
            // Using the power through the command pays the 30 coin up front, leaving 20 while the
            // dialog is open.
            ACommandManager.Instance.CommandUseCulture(null, "CP_FOUNDRELIGION");
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal(20f, gd.GetFloatValue(APlayer.cResCoin));

            // Cancelling the dialog refunds the 30, bringing coin back to 50.
            AUIManager.Instance.ReligionCreateDialog.GetComponent<AReligionCreateDialog>().OnCancelButtonPressed();
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal(50f, gd.GetFloatValue(APlayer.cResCoin));

            // The undo, with the dialog open, withdraws the founding as well and closes the dialog
            ACommandManager.Instance.CommandUseCulture(null, "CP_FOUNDRELIGION");
            ACommandManager.Instance.ExecuteCommands(true);
            // An undo while the dialog is open closes it and also refunds the 30.
            ACommandManager.Instance.CommandUndo();
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.False(AUIManager.Instance.ReligionCreateDialog.activeSelf);
            Assert.Equal(50f, gd.GetFloatValue(APlayer.cResCoin));
        }

        // The player's turn, with the Found Town power unlocked and its 40 culture
        private static ACulturePowerManager FoundTownUnlocked(AGame game, APlayer plr)
        {
            game.CurrPlayer = plr;
            ACulturePowerManager powers = plr.GetComponent<ACulturePowerManager>();
            if (powers.GetCulturePower("CP_FOUNDTOWN") == null)
            {
                powers.LoadXMLs();
            }
            AGameData gd = plr.GetComponent<AGameData>();
            // The power is unlocked through its prefixed game-data flag, and 40 culture is stored
            // for it.
            gd.SetBaseValue(ACulturePowerManager.cPowerUnlockedPrefix + "CP_FOUNDTOWN", 1f);
            gd.SetBaseValue(APlayer.cResCulture, 40f);
            return powers;
        }

        [Fact]
        public void FoundTownAndRallyRefuseACityTileAndAnotherPlayersCityAtNoCostAndZTakesARallyBack()
        {
            AGame game = CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            ACulturePowerManager powers = FoundTownUnlocked(game, plr);
            ALocation home = plr.GetAllCities()[0].GetLocation();
            ALocation theirs = CityWorld.Player(2).GetAllCities()[0].GetLocation();
            // home is the player's own city tile and theirs is player 2's. Each location is given
            // its owner.
            home.PlayerNum = plr.PlayerNum;
            theirs.PlayerNum = 2;
            // The terrain is registered with the Land tag, so the refusals below come from the
            // tile's city and owner rather than its terrain.
            AMapController.Instance.Terrains[home.TerrainType] = new ATerrainType { ID = home.TerrainType, Tags = { "Land" } };

            foreach ((string power, ALocation loc) in new[] { ("CP_FOUNDTOWN", home), ("CP_RALLY", theirs) })
            {
                int entities = loc.Entities.Count;
                // Found Town on the player's own city tile and Rally in another player's city are
                // both refused, and neither adds an entity.
                Assert.False(powers.UsePower(power, plr, loc.gameObject));
                Assert.Equal(entities, loc.Entities.Count);
            }
            // Neither refusal spent any culture.
            Assert.Equal(40f, CityWorld.Res(plr, APlayer.cResCulture));

            // Refused through the command, no undo step; rallied in its own region, the warrior and the 30 culture are taken back by Z
            plr.PlayerType = APlayerType.PT_Human;
            ACommandManager.Instance.CommandUseCulture(theirs.gameObject, "CP_RALLY");
            ACommandManager.Instance.ExecuteCommands(true);
            // The refused Rally recorded no undo step.
            Assert.False(plr.GetComponent<AUndoManager>().CanPotentiallyUndo());
            // Rallying on its own city tile spawns a warrior. The undo removes it and restores the
            // 40 culture.
            ACommandManager.Instance.CommandUseCulture(home.gameObject, "CP_RALLY");
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.NotNull(home.Entities.Find(e => e.TypeID == "U_WARRIOR"));
            ACommandManager.Instance.CommandUndo();
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Null(home.Entities.Find(e => e.TypeID == "U_WARRIOR"));
            Assert.Equal(40f, CityWorld.Res(plr, APlayer.cResCulture));
        }

        [Fact]
        public void TheFoundTownPowerNamesTheTownAndGivesItItsDefaultSpecialization()
        {
            AGame game = CityWorld.Create(2);
            // The name tables are made as a game is prepared (here as for a load)
            game.DoPregamePrep(false);
            APlayer plr = CityWorld.Player(1);
            ACulturePowerManager powers = FoundTownUnlocked(game, plr);
            // A city at (19, 20) with population 1. The neighbouring farm tile at (20, 20), with
            // no worker slots, supplies the location the town is founded on.
            ACity city = CityWorld.City(1, 19, 20, 1);
            ALocation loc = CityWorld.WorkTile(city, 20, 20, "T_FARM", 0, ACity.cResCityFood, 0f).CurrentLoc;
            loc.PlayerNum = plr.PlayerNum;
            AMapController.Instance.Terrains[loc.TerrainType] = new ATerrainType { ID = loc.TerrainType, Tags = { "Land" } };
            plr.PlayerType = APlayerType.PT_Human;
            // The town is founded through the command with a human player.
            ACommandManager.Instance.CommandUseCulture(loc.gameObject, "CP_FOUNDTOWN");
            ACommandManager.Instance.ExecuteCommands(true);
            // Its name, town list place and specialization can't be taken back: no undo is offered
            Assert.False(plr.GetComponent<AUndoManager>().CanPotentiallyUndo());

            AEntity town = loc.Entities.Find(e => e.TypeID == "B_TOWN");
            // The name tables as a save holds them
            AGameState state = new AGameState();
            // Capture writes the name tables into the state. The town's name must be in the table
            // of the player's town name collection.
            game.Capture(state);
            Assert.Contains(town.GetEntityName(), state.NameTables.Find(t => t.ID == plr.GetTownNameCollection()).Names);

            // It shows in its region's town list, as the city panel's towns tab lists it, with its default specialization
            ACityPanelTowns panel = new GameObject("Towns").AddComponent<ACityPanelTowns>();
            panel.TownListText = new GameObject("List").AddComponent<TMPro.TextMeshProUGUI>().gameObject;
            // A bare towns panel, holding just its text object, is set up on the city and
            // refreshed. Its line is the town's name followed by its default specialization.
            panel.Setup(city, null);
            panel.Refresh();
            Assert.Equal(town.GetEntityName() + " Market Town 1", panel.TownListText.GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void WarIsDeclaredAndPeaceMadeFromThePlayerView()
        {
            CityWorld.Create(2);
            APlayer me = CityWorld.Player(1);
            APlayer them = CityWorld.Player(2);
            CityWorld.Meet(me, them, DiplomaticRelationship.DR_Peace);
            // Both cards are the ones the player view dialog uses.
            ACard war = ADeckManager.Instance.FindCardAuto(APlayerViewDialog.cDeclareWarCard);
            ACard peace = ADeckManager.Instance.FindCardAuto(APlayerViewDialog.cMakePeaceCard);

            ACommandManager.Instance.CommandSendPlayerAction(me.PlayerNum, war, them.PlayerNum);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal(DiplomaticRelationship.DR_War, me.GetDiplomaticRelationship(them.PlayerNum));
            // Declaring war sets the relationship to war on both sides.
            Assert.Equal(DiplomaticRelationship.DR_War, them.GetDiplomaticRelationship(me.PlayerNum));
            Assert.True(me.IsAtWar());
            // Each side counts the players it is at war with, and no count is below zero
            Assert.Equal(1f, them.GetComponent<AGameData>().GetFloatValue(APlayer.cDiplomaticRelationshipCountRoot + DiplomaticRelationship.DR_War));
            // Every relationship's count is checked, and the failing one is named in the assert
            // message.
            foreach (DiplomaticRelationship dr in System.Enum.GetValues(typeof(DiplomaticRelationship)))
            {
                Assert.True(me.GetComponent<AGameData>().GetFloatValue(APlayer.cDiplomaticRelationshipCountRoot + dr) >= 0f, dr.ToString());
            }

            ACommandManager.Instance.CommandSendPlayerAction(me.PlayerNum, peace, them.PlayerNum);
            ACommandManager.Instance.ExecuteCommands(true);
            // The peace card brings the relationship back to peace, and player 1 is at war with no
            // one.
            Assert.Equal(DiplomaticRelationship.DR_Peace, them.GetDiplomaticRelationship(me.PlayerNum));
            Assert.False(me.IsAtWar());
        }

        [Fact]
        public void AWorkerDeployedIntoAForeignCityPaysItsIncomeEachTurn()
        {
            CityWorld.Create(2);
            APlayer me = CityWorld.Player(1);
            APlayer them = CityWorld.Player(2);
            ALocation theirCity = CityWorld.Location(20, 20);
            theirCity.PlayerNum = them.PlayerNum;
            // Player 2's city is created on (20, 20) with the prefab chosen for B_CITY, and one
            // frame runs before the worker is placed there.
            AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(AEntityInfoManager.Instance.Get("B_CITY"), them, theirCity), "B_CITY", theirCity, them.PlayerNum, false);
            HeadlessEngine.RunFrame();
            AGame.Instance.CurrPlayer = me;
            AEntityCharacter worker = (AEntityCharacter)AEntity.CreateEntity(null, "U_WORKER", theirCity, me.PlayerNum, false);
            // Coin starts at 0 so the balance shows only the worker's pay.
            me.GetComponent<AGameData>().SetBaseValue("ResCoin", 0f);

            ACommandManager.Instance.CommandPlayCard(worker, worker.GetActionCard("UNITACTIONS-WORKER_DEPLOY"));
            // Ten rounds of command execution and frames are given for the deploy card to finish.
            for (int i = 0; i < 10; i++)
            {
                AGame.Instance.ExecuteCommands();
                HeadlessEngine.RunFrame();
            }
            Assert.Same(theirCity.GetTile(), worker.GetDeployedTile());
            // Deployed on that city's tile, the worker adds 2 to projected coin.
            Assert.Equal(2f, CityWorld.Res(me, AGame.cProjectedResource + "-ResCoin"));

            // Each of its owner's turn starts pays the worker's 2 coin
            CityWorld.TurnStart(me);
            // Each turn start pays 2, so coin goes to 2 and then 4.
            Assert.Equal(2f, CityWorld.Res(me, "ResCoin"));
            CityWorld.TurnStart(me);
            Assert.Equal(4f, CityWorld.Res(me, "ResCoin"));
        }

        [Fact]
        public void AWorkerDeployedIntoItsOwnVassalRaisesItsProsperityAndIntegration()
        {
            CityWorld.Create(1);
            APlayer me = CityWorld.Player(1);
            ALocation loc = CityWorld.Location(5, 5);
            loc.PlayerNum = me.PlayerNum;
            ACity vassal = AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(AEntityInfoManager.Instance.Get("B_CITY"), me, loc), "B_CITY", loc, me.PlayerNum, false).GetComponent<ACity>();
            HeadlessEngine.RunFrame();
            // The player's own city on (5, 5) becomes a vassal with 0.5 prosperity.
            vassal.SetVassal(true);
            vassal.GetComponent<AGameData>().SetBaseValue(ACity.cStatVassalProsperity, 0.5f);
            AEntityCharacter worker = (AEntityCharacter)AEntity.CreateEntity(null, "U_WORKER", vassal.GetLocation(), me.PlayerNum, false);
            // The worker's deployed tile is written straight into its game data rather than set
            // through the deploy card.
            worker.GetComponent<AGameData>().SetBaseValue(AEntity.cDeployedTile, vassal.GetTile().GetUniqueID());

            // 2 from the worker, then its people times the prosperity, 55%
            CityWorld.TurnStart(me);
            vassal.GetIntegrationProgress(out float integration, out _, out _);
            // After the turn, prosperity is 0.5 + 0.05 = 0.55, and integration is 2 plus
            // population × 0.55.
            Assert.Equal(0.55f, vassal.GetVassalProsperity(), 3);
            Assert.Equal(2f + vassal.GetPopulation() * 0.55f, integration, 3);
        }

        [Fact]
        public void AUnitThatMovesInSightOfAnotherPlayersRegionMeetsThatPlayer()
        {
            CityWorld.Create(2);
            APlayer me = CityWorld.Player(1);
            APlayer them = CityWorld.Player(2);
            // The map is set up before the unit is placed at (17, 0).
            AMapController.Instance.DoSetup(false);
            AEntityCharacter unit = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", CityWorld.Location(17, 0), me.PlayerNum, false);
            ALocation far = CityWorld.Location(18, 0);
            ALocation near = CityWorld.Location(19, 0);

            // Moving to (18, 0) is allowed and reveals (19, 0) to player 1, but the players have
            // not met yet.
            unit.MoveTo(far, false, false, false, true, false, out MoveResult result, true);
            Assert.Equal(MoveResult.MV_Allowed, result);
            Assert.True(near.GetIsRevealed(me.PlayerNum));
            Assert.False(me.HasDiscoveredPlayer(them.PlayerNum, out _));

            // The region's tile (20, 0) is next to the unit's new tile: both players meet
            unit.MoveTo(near, false, false, false, true, false, out result, true);
            // After the second move each player has discovered the other, and player 2 appears
            // among player 1's other players.
            Assert.True(me.HasDiscoveredPlayer(them.PlayerNum, out _));
            Assert.True(them.HasDiscoveredPlayer(me.PlayerNum, out _));
            Assert.Contains(them, me.GetAllOtherPlayers(true));
        }

        [Fact]
        public void MegaprojectStageIsLaunchedAndTheNextOneOpens()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            AGameData gd = plr.GetComponent<AGameData>();
            gd.SetBaseValue(APlayer.cResCoin, 100f);
            // Knowledge is read first because stage 1's reward is measured against it.
            float knowledge = gd.GetFloatValue(APlayer.cResKnowledge);

            ACommandManager.Instance.CommandMegaprojectAttemptStage(plr.PlayerNum, "MEGAPROJECT_GREATLIBRARY", "MEGAPROJECTS-GREATLIBRARY_STAGE1");
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal("MEGAPROJECT_GREATLIBRARY", plr.GetActiveMegaproject());
            Assert.Equal(MegaprojectStageState.MSS_Completed, plr.GetMegaprojectStageStateFromData("MEGAPROJECT_GREATLIBRARY", "MEGAPROJECTS-GREATLIBRARY_STAGE1"));
            // Coin falls from 100 to 40, so stage 1 costs 60, and knowledge rises by 30.
            Assert.Equal(40f, gd.GetFloatValue(APlayer.cResCoin));
            Assert.Equal(knowledge + 30f, gd.GetFloatValue(APlayer.cResKnowledge));
            // Stage 2 is now the latest stage, and the project as a whole is not complete.
            Assert.Equal("MEGAPROJECTS-GREATLIBRARY_STAGE2", plr.GetLatestMegaprojectStage("MEGAPROJECT_GREATLIBRARY"));
            Assert.False(plr.IsMegaprojectComplete("MEGAPROJECT_GREATLIBRARY"));
        }

        // The first player at its turn, its social fabric set up with 2 wildcard points to spend
        private static APlayer FabricPlayerWithTwoPoints()
        {
            AGame game = CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            game.CurrPlayer = plr;
            plr.InitSocialFabric();
            // The two wildcard points are the only points there are to spend.
            plr.GetComponent<AGameData>().SetBaseValue(APlayer.cResSocialFabricWildcardPoints, 2f);
            return plr;
        }

        [Fact]
        public void SocialFabricPointsAreSpentFromTheWildcardsAndRefusedBeyondThem()
        {
            APlayer plr = FabricPlayerWithTwoPoints();
            AGameData gd = plr.GetComponent<AGameData>();
            // The fabric is switched on, so spent points take effect at once.
            gd.SetBaseValue(APlayer.cSocialFabricActive, 1f);
            float before = plr.GetSocialFabricValue(ADomainManager.cDomainGovernment);
            ACity city = plr.GetAllCities()[0];
            // The expansion cost for (11, 0) and the unrest change are read before any points are
            // spent.
            float cost = city.ComputeExpansionCost(CityWorld.Location(11, 0), 1);
            float unrest = city.GetUnrestDelta();

            ACommandManager.Instance.CommandSocialFabricPoints(new Dictionary<string, int> { { ADomainManager.cDomainGovernment, 3 } });
            ACommandManager.Instance.ExecuteCommands(true);
            // Asking 3 points from 2 wildcards is refused whole, leaving Government unchanged.
            Assert.Equal(before, plr.GetSocialFabricValue(ADomainManager.cDomainGovernment));
            Assert.Equal(AStringTable.Instance.GetString("UI-SocialFabric-NotEnoughPoints"), ACommandManager.Instance.LastRefusalText);

            ACommandManager.Instance.CommandSocialFabricPoints(new Dictionary<string, int> { { ADomainManager.cDomainGovernment, 2 } });
            ACommandManager.Instance.ExecuteCommands(true);
            // 2 points fit: Government rises by 2 and the wildcards drop to 0.
            Assert.Equal(before + 2f, plr.GetSocialFabricValue(ADomainManager.cDomainGovernment));
            Assert.Equal(0f, gd.GetFloatValue(APlayer.cResSocialFabricWildcardPoints));
            // Government takes 5% a point off the expansion cost and leaves the unrest to Arts
            Assert.Equal(cost * 0.9f, city.ComputeExpansionCost(CityWorld.Location(11, 0), 1), 3);
            Assert.Equal(unrest, city.GetUnrestDelta());
        }

        [Fact]
        public void DiplomacyPointsSpentBeforeTheFabricIsActivePayTheirCoinFromTheNextAgesTurnStarts()
        {
            APlayer plr = FabricPlayerWithTwoPoints();
            AGameData gd = plr.GetComponent<AGameData>();
            // The fabric is not active yet here, so these points do not show at once.
            ACommandManager.Instance.CommandSocialFabricPoints(new Dictionary<string, int> { { ADomainManager.cDomainDiplomacy, 2 } });
            ACommandManager.Instance.ExecuteCommands(true);
            string projected = AGame.cProjectedResource + "-" + APlayer.cResCoin;
            // The projected coin key is the projected-resource prefix, a dash and the coin key. It
            // is read before the age changes.
            float before = CityWorld.Res(plr, projected);

            // The second age makes the fabric active: its two points show as 2 more coin a turn
            plr.SetResearched("TECHAGE2-BASE");
            Assert.Equal(before + 2f, CityWorld.Res(plr, projected));
            // and the turn start pays what the projection shows
            float coin = CityWorld.Res(plr, APlayer.cResCoin);
            float income = CityWorld.Res(plr, projected);
            CityWorld.TurnStart(plr);
            // Coin after the turn equals the coin before plus the projected income.
            Assert.Equal(coin + income, CityWorld.Res(plr, APlayer.cResCoin));
        }
    }
}
