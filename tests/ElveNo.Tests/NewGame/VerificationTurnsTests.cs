/*
 * Runs a full verification game headlessly, from a fresh engine and a new temporary data folder,
 * until the game asks to quit, then checks the turn count, the human's AutoEndTurn flag and the
 * remaining AutoAITurns.
 */
using System;
using System.IO;
using ElveNo.Start;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.NewGame
{
    /// <summary>
    /// The verification game: the AI plays the human's AutoAITurns turns, then the human plays
    /// again and validation finishes by quitting.
    /// </summary>
    public class VerificationTurnsTests
    {
        [Fact]
        public void VerificationGamePlaysItsAutoTurnsThenFinishes()
        {
            HeadlessEngine.Reset();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ElveNoVerification-" + Guid.NewGuid().ToString("N"));
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrames(3);
            // Cleared after the menu frames, so only a quit request from the verification run can
            // end the loop below.
            Application.quitRequested = false;

            AMainMenuPanel.Instance.RunVerificationTest();
            // The 20000-frame cap ends a run that never quits, which then fails on the quit
            // assertion instead of hanging.
            for (int i = 0; i < 20000 && !Application.quitRequested; ++i)
            {
                HeadlessEngine.RunFrame();
            }

            bool quit = Application.quitRequested;
            // Reset before asserting, so a failure here still leaves the static flag cleared for
            // later tests.
            Application.quitRequested = false;
            Assert.True(quit);
            AGame game = AGame.Instance;
            Assert.Equal(10, game.TurnCount);
            APlayer human = game.Players.Find(plr => plr.PlayerType == APlayerType.PT_Human);
            Assert.False(human.AutoEndTurn);
            Assert.Equal(0, AApplicationState.Instance.AutoAITurns);
        }
    }
}
