/*
 * Builds a game the way the program does: first the main menu world, then the game world, then its
 * players, each taking a nation config not already picked. Location, Card, Data and Set are
 * shortcuts for placing tiles, looking up cards and reading or writing AGameData base values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ElveNo.Start;
using UnityEngine;

namespace ElveNo.Tests.Cards
{
    /// <summary>
    /// A game as the program makes one (main menu world, then the game world from the start's
    /// templates, which hold every deck file of the data, and the players through AGame.CreatePlayer).
    /// </summary>
    internal static class CardWorld
    {
        public static AGame Create(int humans, int ais)
        {
            // The engine is reset and each call gets a fresh temp persistentDataPath, so no files
            // are shared between runs.
            HeadlessEngine.Reset();
            HeadlessEngine.RethrowExceptions = false;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ElveNoCards-" + Guid.NewGuid().ToString("N"));
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrames(3);

            AApplicationState.Instance.CreateGameWorld();
            AGame game = AGame.Instance;
            HeadlessEngine.RunFrame();

            List<string> nations = new List<string>();
            for (int i = 0; i < humans + ais; i++)
            {
                APlayerSetupState setup = new APlayerSetupState();
                // nations holds the config IDs picked so far and is handed to each following pick.
                string configID = APlayerConfigManager.Instance.PickRandomConfig(nations);
                nations.Add(configID);
                APlayerConfigManager.Instance.SetupFromPlayerConfig(setup, configID);
                // The first humans players are human and the rest AI. Player 1 is then made
                // current at turn 1.
                game.CreatePlayer(i < humans ? APlayerType.PT_Human : APlayerType.PT_AI, setup, false);
            }
            AMapOverlayManager.StartUp();
            game.LoadGameValues();
            game.TurnCount = 1;
            game.SetCurrentPlayer(game.GetPlayer(1), true, false);
            return game;
        }

        public static ALocation Location(int x, int y)
        {
            ALocation loc = new GameObject("Loc" + x + "_" + y).AddComponent<ALocation>();
            loc.TileCoord = new ATileCoord(x, y);
            loc.TerrainType = "TerrainTypeGrassland";
            // The tile is registered under its coordinate's hash, replacing any tile already
            // stored there.
            AMapController.Instance.Locations[loc.TileCoord.GetHashCode()] = loc;
            return loc;
        }

        public static ACard Card(string cardID)
        {
            return ADeckManager.Instance.FindCardAuto(cardID);
        }

        public static float Data(Component obj, string key)
        {
            return obj.GetComponent<AGameData>().GetFloatValue(key);
        }

        public static void Set(Component obj, string key, float val)
        {
            obj.GetComponent<AGameData>().SetBaseValue(key, val);
        }
    }
}
