using System;
using System.Collections.Generic;
using System.IO;
using ElveNo.Start;
using UnityEngine;

namespace ElveNo.Tests.Turns
{
    /// <summary>
    /// A game as the program makes one: the main menu world, then the game world and its UI from
    /// the start's templates (AApplicationState.CreateGameWorld) and the players through
    /// AGame.CreatePlayer. The map is left out (its making is another job): the first turn starts
    /// as DoPregamePrep and OnMapCreated start it.
    /// </summary>
    internal static class TurnWorld
    {
        public static AGame Create(int humans, int ais)
        {
            HeadlessEngine.Reset();
            HeadlessEngine.RethrowExceptions = false;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ElveNoTurns-" + Guid.NewGuid().ToString("N"));
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrames(3);

            AApplicationState.Instance.CreateGameWorld();
            HeadlessEngine.RunFrame();
            AGame game = AGame.Instance;
            List<string> nations = new List<string>();
            for (int i = 0; i < humans + ais; i++)
            {
                APlayerSetupState setup = new APlayerSetupState();
                string configID = APlayerConfigManager.Instance.PickRandomConfig(nations);
                nations.Add(configID);
                APlayerConfigManager.Instance.SetupFromPlayerConfig(setup, configID);
                APlayerType type = (i < humans) ? APlayerType.PT_Human : APlayerType.PT_AI;
                if (i < humans)
                {
                    setup.PlayerName = "Human" + (i + 1);
                }
                game.CreatePlayer(type, setup, false);
            }
            // Every nation starts with a unit (the map would place it), so none is out at once
            foreach (APlayer plr in game.Players)
            {
                GiveUnit(plr);
            }
            AMapOverlayManager.StartUp();
            game.LoadGameValues();
            game.TurnCount = 0;
            game.CurrentPhase = GamePhase.cPhaseTurnStart;
            game.NextPhaseTargetFrame = game.FrameCount + 2;
            game.SetCurrentPlayer(game.GetPlayer(1), true, false);
            return game;
        }

        /// <summary>
        /// A settler of the player, not on the map (no unit logic runs for it).
        /// </summary>
        public static AEntityCharacter GiveUnit(APlayer plr)
        {
            GameObject unitObj = new GameObject("Unit" + plr.PlayerNum);
            unitObj.SetActive(false);
            AEntityCharacter unit = unitObj.AddComponent<AEntityCharacter>();
            unit.PlayerNum = plr.PlayerNum;
            unit.TypeID = "U_SETTLER";
            plr.Entities.Add(unit);
            return unit;
        }

        /// <summary>
        /// True when it is the player's action phase.
        /// </summary>
        public static bool IsActing(AGame game, int playerNum)
        {
            return game.CurrPlayer != null && game.CurrPlayer.PlayerNum == playerNum && game.CurrentPhase == GamePhase.cPhasePlayerAction;
        }

        /// <summary>
        /// Runs frames until the condition holds (at most maxFrames); true when it did.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 500)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                HeadlessEngine.RunFrame();
            }
            return condition();
        }
    }
}
