using System;
using System.Collections.Generic;
using System.IO;
using ElveNo.Start;
using UnityEngine;

namespace ElveNo.Tests.Cities
{
    /// <summary>
    /// A game as the program makes one (main menu world, then the game world from the start's
    /// templates and the players through AGame.CreatePlayer), with the decks the research, the
    /// diplomacy and the megaprojects play, and regions set on locations the way a settled city
    /// stands: its tile entity with the city, its workers and its game data.
    /// </summary>
    internal static class CityWorld
    {
        private static int NextInstanceID = 1000;

        public static AGame Create(int players)
        {
            HeadlessEngine.Reset();
            HeadlessEngine.RethrowExceptions = false;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ElveNoCities-" + Guid.NewGuid().ToString("N"));
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrames(3);

            AApplicationState.Instance.CreateGameWorld();
            AGame game = AGame.Instance;
            AGoodsManager.Instance.LoadGoods();
            HeadlessEngine.RunFrame();

            List<string> nations = new List<string>();
            for (int i = 0; i < players; i++)
            {
                APlayerSetupState setup = new APlayerSetupState();
                string configID = APlayerConfigManager.Instance.PickRandomConfig(nations);
                nations.Add(configID);
                APlayerConfigManager.Instance.SetupFromPlayerConfig(setup, configID);
                game.CreatePlayer(APlayerType.PT_AI, setup, false);
            }
            AMapOverlayManager.StartUp();
            game.LoadGameValues();
            game.TurnCount = 1;
            foreach (APlayer plr in game.Players)
            {
                if (plr.IsReal())
                {
                    plr.SetResearched("TECHAGE1-BASE");
                    // A player without a region is out of the game
                    City(plr.PlayerNum, plr.PlayerNum * 10, 0, 1);
                }
            }
            return game;
        }

        public static APlayer Player(int playerNum)
        {
            return AGame.Instance.GetPlayer(playerNum);
        }

        public static ALocation Location(int x, int y)
        {
            ALocation loc = new GameObject("Loc" + x + "_" + y).AddComponent<ALocation>();
            loc.TileCoord = new ATileCoord(x, y);
            loc.TerrainType = "TerrainTypeGrassland";
            AMapController.Instance.Locations[loc.TileCoord.GetHashCode()] = loc;
            return loc;
        }

        private static T TileEntity<T>(ALocation loc, int playerNum, string typeID) where T : AEntityTile
        {
            GameObject obj = new GameObject(typeID + "-" + loc.TileCoord);
            obj.AddComponent<AGameData>();
            T tile = obj.AddComponent<T>();
            tile.TypeID = typeID;
            tile.InstanceID = ++NextInstanceID;
            tile.PlayerNum = playerNum;
            tile.CurrentLoc = loc;
            tile.TileSlots = new List<ATileSlot>();
            loc.Entities.Add(tile);
            return tile;
        }

        /// <summary>
        /// A region of the player at (x, y) with the given population (its workers idle) and the
        /// city's own yields per turn.
        /// </summary>
        public static ACity City(int playerNum, int x, int y, int population, params (string key, float val)[] yields)
        {
            ALocation loc = Location(x, y);
            AEntityTile tile = TileEntity<AEntityTile>(loc, playerNum, "B_HOMELAND");
            tile.CityCenter = tile;
            tile.TagDict.AddTag(AMapController.cTagMapTile);
            AGameData gd = tile.GetComponent<AGameData>();
            foreach ((string key, float val) in yields)
            {
                gd.SetBaseValue(key, val);
            }
            tile.gameObject.AddComponent<AWorkerManager>();
            ACity city = tile.gameObject.AddComponent<ACity>();
            city.PlayerNum = playerNum;
            city.GetControlledLocations().Add(loc.TileCoord);
            gd.SetBaseValue(ACity.cPopulation, population);
            tile.GetComponent<AWorkerManager>().AddWorkers(population);
            APlayer plr = Player(playerNum);
            plr.Entities.Add(tile);
            plr.ResetCityCache(true);
            city.InitProductionQueue();
            return city;
        }

        /// <summary>
        /// A workable tile of the region with slotCount empty slots and its yield per worker (in
        /// its game data, as "WorkableRes-&lt;key&gt;").
        /// </summary>
        public static AEntityTile WorkTile(ACity city, int x, int y, string workerCode, int slotCount, string resKey, float perWorker)
        {
            ALocation loc = Location(x, y);
            AEntityTile tile = TileEntity<AEntityTile>(loc, city.PlayerNum, workerCode);
            tile.CityCenter = city.GetTile();
            tile.TagDict.AddTag(AMapController.cTagMapTile);
            tile.GetComponent<AGameData>().SetBaseValue(AWorkerManager.cWorkableRes + "-" + resKey, perWorker);
            for (int i = 0; i < slotCount; i++)
            {
                GameObject slotObj = new GameObject("Slot" + i);
                slotObj.transform.SetParent(tile.transform, false);
                ATileSlot slot = slotObj.AddComponent<ATileSlot>();
                slot.SlotIndex = i;
                slot.Tile = tile;
                slot.SetWorker(WorkerType.WT_Empty, "", TileSlotModifier.TSM_Normal);
                tile.TileSlots.Add(slot);
            }
            city.GetControlledLocations().Add(loc.TileCoord);
            return tile;
        }

        public static void Meet(APlayer a, APlayer b, DiplomaticRelationship relationship)
        {
            a.SetDiscoveredPlayer(b.PlayerNum, true);
            b.SetDiscoveredPlayer(a.PlayerNum, true);
            a.GetComponent<AGameData>().SetBaseValueAsBool(a.GetDiplomaticActionKey(b.PlayerNum), true);
            b.GetComponent<AGameData>().SetBaseValueAsBool(b.GetDiplomaticActionKey(a.PlayerNum), true);
            a.SetDiplomaticRelationship(b.PlayerNum, relationship, false);
        }

        /// <summary>
        /// The player's turn start, as the phase updater hears it.
        /// </summary>
        public static void TurnStart(APlayer plr)
        {
            AGame.Instance.CurrPlayer = plr;
            plr.UpdatePhase(AGame.Instance.TurnCount, GamePhase.cPhaseTurnStart);
            AGame.Instance.TurnCount++;
        }

        public static float Res(APlayer plr, string key)
        {
            return plr.GetComponent<AGameData>().GetFloatValue(key);
        }
    }
}
