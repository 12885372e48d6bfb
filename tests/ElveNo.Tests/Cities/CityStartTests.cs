using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Cities
{
    /// <summary>
    /// What the runs from the start rest on: a city centre spawned on the map becomes its owner's
    /// city, its region grows onto the start's workable empty settled tile, the export picker hands
    /// the trade entry the goods ID, and the age advance can be picked in the research dialog (the
    /// command refuses it while its techs are missing).
    /// </summary>
    public class CityStartTests
    {
        [Fact]
        public void ACityCentreSpawnedOnTheMapBecomesItsOwnersCity()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            ALocation loc = CityWorld.Location(20, 20);
            AEntityInfo info = AEntityInfoManager.Instance.Get("B_CITY");
            AEntity ent = AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, plr, loc), "B_CITY", loc, plr.PlayerNum, false);
            HeadlessEngine.RunFrame();

            ACity city = ent.GetComponent<ACity>();
            Assert.Equal(plr.PlayerNum, city.PlayerNum);
            Assert.Contains(loc.TileCoord, city.GetControlledLocations());
            city.HasAnyFreeWorkers(out int free);
            Assert.Equal(1, free);
            Assert.Contains(city, plr.GetAllCities());
        }

        [Fact]
        public void ARegionGrowsByExpansionAndWorkersOnTheNewTileChangeTheIncomeAndBuildASettler()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            AMapController.Instance.DoSetup(false);
            ALocation loc = CityWorld.Location(20, 20);
            ALocation border = CityWorld.Location(21, 20);
            // Owned already: the test world has no neutral player to take the location from
            loc.PlayerNum = plr.PlayerNum;
            AEntityInfo info = AEntityInfoManager.Instance.Get("B_CITY");
            ACity city = AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, plr, loc), "B_CITY", loc, plr.PlayerNum, false).GetComponent<ACity>();
            HeadlessEngine.RunFrame();

            // 5 expansion points a turn against a cost of 12.5: the neighbour joins at the third turn start
            CityWorld.TurnStart(plr);
            CityWorld.TurnStart(plr);
            Assert.Equal(10f, city.GetExpansionProgress(border.TileCoord));
            Assert.DoesNotContain(border.TileCoord, city.GetControlledLocations());
            CityWorld.TurnStart(plr);
            Assert.Contains(border.TileCoord, city.GetControlledLocations());
            Assert.Equal(plr.PlayerNum, border.PlayerNum);
            Assert.Same(city.GetTile(), border.GetTile().CityCenter);
            Assert.Equal(0f, city.GetExpansionProgress(border.TileCoord));

            // The new tile's slot takes the city's worker, and its food counts from then on
            Assert.Equal(0f, city.GetProjectedIncome(ACity.cResCityFood));
            ACommandManager.Instance.CommandAdjustWorkerCount(city, border.GetTile().GetWorkerCode(), 1);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal("", ACommandManager.Instance.LastRefusalText);
            Assert.Equal(1f, city.GetProjectedIncome(ACity.cResCityFood));

            // Every worker on the new tile: the settler's population comes off a tile slot, past the city's own tile
            city.HasAnyFreeWorkers(out int free);
            ACommandManager.Instance.CommandAdjustWorkerCount(city, border.GetTile().GetWorkerCode(), free);
            ACommandManager.Instance.CommandSetProduction(city, "U_SETTLER", 0);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal("", ACommandManager.Instance.LastRefusalText);
            int pop = city.GetPopulation();

            city.GetComponent<AGameData>().SetBaseValue(ACity.cProductionPoints, 30f);
            CityWorld.TurnStart(plr);
            Assert.Contains(plr.Entities, ent => ent.TypeID == "U_SETTLER");
            Assert.Equal(pop - 1, city.GetPopulation());
        }

        [Fact]
        public void TheExportPickedInTheSelectorIsSetAsItsGoodsID()
        {
            CityWorld.Create(2);
            ACity maker = CityWorld.City(1, 3, 3, 1, (AGame.cGameDataGoodsPrefix + "Tools", 2f));
            AImportExportSelectorPanel selector = new GameObject("Selector").AddComponent<AImportExportSelectorPanel>();
            selector.GoodsContainer = new GameObject("Goods");
            GameObject buttonPrefab = new GameObject("GoodsButton");
            buttonPrefab.AddComponent<UnityEngine.UI.Button>();
            selector.GoodsButtonPrefab = buttonPrefab;

            // The export list holds the region's goods resources, as the workers tab makes it
            selector.Setup(new List<string> { AGame.cGameDataGoodsPrefix + "Tools" }, false, maker, 1);
            selector.GoodsContainer.transform.Find("Tools").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal("", ACommandManager.Instance.LastRefusalText);
            Assert.Equal("Tools", maker.GetTradeEntry(1).GoodsType);

            // A right click on the start's market slot clears it
            GameObject workers = AUIManager.Instance.CityPanel.GetComponent<ACityPanel>().WorkerPanel;
            AMarketSlotEntry slot = Object.Instantiate(workers.GetComponent<ACityPanelWorkers>().GoodsPanel.GetComponent<AGoodsPanel2>().MarketSlotEntryPrefab).GetComponent<AMarketSlotEntry>();
            slot.Configure("Tools", 1, false, maker, workers, true);
            ElveNo.Start.Program.Click(slot.InnerButton, "AddButton", new System.IO.StringWriter(), UnityEngine.EventSystems.PointerEventData.InputButton.Right);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal("", maker.GetTradeEntry(1).GoodsType);
        }

        [Fact]
        public void TheAgeAdvanceCanBePickedAndIsRefusedWhileItsTechsAreMissing()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            AGame.Instance.CurrPlayer = plr;
            GameObject techPanelObj = new GameObject("TechPanel");
            ATechPanel techPanel = techPanelObj.AddComponent<ATechPanel>();
            GameObject buttonObj = new GameObject("ResearchButton");
            buttonObj.transform.SetParent(techPanelObj.transform, false);
            buttonObj.AddComponent<UnityEngine.UI.Button>();
            techPanel.ResearchButton = buttonObj;
            AResearchPresentAge age = new GameObject("Age").AddComponent<AResearchPresentAge>();
            age.InitializeToAge(null, plr, "TECHAGE1-BASE", false);

            ACard advance = ADeckManager.Instance.FindCardAuto("TECHAGE1-ADVANCE_AGE2");
            GameObject panel = age.AddFutureAgePanel(techPanelObj, advance, null, false, AAgeType.AgeType_Default, null);
            UnityEngine.UI.Button button = panel.GetComponentInChildren<UnityEngine.UI.Button>(true);
            Assert.True(button.interactable);
            button.onClick.Invoke();
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Null(plr.GetCurrentTech());
            Assert.Equal(AStringTable.Instance.GetString("UI-Research-MissingPrerequisite"), ACommandManager.Instance.LastRefusalText);
        }
    }
}
