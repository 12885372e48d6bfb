/*
 * Drives a headless quick-start game through its real buttons and checks how the next-turn button
 * and the army panel handle idle units. Each test first calls QuickStart. It resets the engine,
 * points persistent data at a new temporary folder, clicks through the main menu and waits for
 * loading to finish. The next-turn button first selects an idle unit, which fills the army panel
 * with that unit's action cards. Once no unit is idle, the button opens a pending alert or ends
 * the turn. The tests run a few frames after clicks so the engine can apply their effects before
 * the asserts.
 */
using System;
using System.IO;
using ElveNo.Start;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.UI
{
    /// <summary>
    /// The army panel's actions in a quick-start game: the selected unit's action cards show as
    /// buttons, and a played skip takes the units out of the idle cycle so the turn can end.
    /// </summary>
    public class UnitActionTests
    {
        private static void QuickStart()
        {
            HeadlessEngine.Reset();
            // A folder named with a new GUID keeps data saved by one test out of the next.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ElveNoUnitActions-" + Guid.NewGuid().ToString("N"));
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrames(3);
            AMainMenuPanel.Instance.QuickstartButton.onClick.Invoke();
            HeadlessEngine.RunFrame();
            AMainMenuPanel.Instance.QuickStartDialog.StartButton.onClick.Invoke();
            // This waits at most 30 frames for loading to end. If the game is still loading after
            // that, the test carries on and its later asserts fail.
            for (int i = 0; i < 30 && AApplicationState.IsGameLoading(); ++i)
            {
                HeadlessEngine.RunFrame();
            }
            HeadlessEngine.RunFrames(5);
        }

        [Fact]
        public void SkipButtonMarksTheUnitsDoneSoTheTurnEnds()
        {
            QuickStart();
            AGame game = AGame.Instance;
            AUIManager ui = AUIManager.Instance;
            // The end of the turn is detected by TurnCount moving past this value.
            int startTurn = game.TurnCount;

            // The next-turn button first selects the idle army, whose panel lists its actions
            UIWorld.Click(ui.NextTurnButton);
            AArmyPanel panel = ui.ArmyPanel.GetComponent<AArmyPanel>();
            Transform skip = panel.ActionContainer.transform.Find(AInputHandler.cUnitActionSkipCard);
            Assert.NotNull(skip);
            // Only the skip card must be present here, and the multi-turn move card must be absent
            // for this freshly selected unit.
            Assert.Null(panel.ActionContainer.transform.Find(AGame.cExecuteMultiTurnMoveCardName));

            UIWorld.Click(skip.gameObject);
            HeadlessEngine.RunFrames(2);
            AEntity idle = game.GetNextIdleEntity(null);
            // On failure, the message names the unit that is still idle and gives its tile, so the
            // leftover unit can be found.
            Assert.True(idle == null, "still idle: " + (idle == null ? "" : idle.name + " at " + idle.CurrentLoc.TileCoord));

            UIWorld.Click(ui.NextTurnButton);
            // This gives the turn up to 200 frames to advance. The loop stops as soon as TurnCount
            // changes.
            for (int i = 0; i < 200 && game.TurnCount == startTurn; ++i)
            {
                HeadlessEngine.RunFrame();
            }
            Assert.Equal(startTurn + 1, game.TurnCount);
        }

        [Fact]
        public void WithAnIdleArmyTheButtonReadsNextUnitOverARequiredAlertWhichItOpensOnceTheArmyIsDone()
        {
            QuickStart();
            AUIManager ui = AUIManager.Instance;
            APlayer human = AGame.Instance.CurrPlayer;
            // Two wildcard points and the researched tech set up a social fabric spend. The button
            // should offer it only after the idle army is dealt with.
            human.GetComponent<AGameData>().SetBaseValue(APlayer.cResSocialFabricWildcardPoints, 2f);
            human.SetResearched("TECHAGE2-BASE");
            HeadlessEngine.RunFrames(2);
            ANextTurnButton button = ui.NextTurnButton.GetComponent<ANextTurnButton>();
            // A click goes to the idle army first, as the label says
            ui.UpdateNextTurnButton();
            // The idle unit wins over the pending spend, so the label asks for the next unit
            // first.
            Assert.Equal("Next Unit", button.Label.text);
            UIWorld.Click(ui.NextTurnButton);
            UIWorld.Click(ui.ArmyPanel.GetComponent<AArmyPanel>().ActionContainer.transform.Find(AInputHandler.cUnitActionSkipCard).gameObject);
            HeadlessEngine.RunFrames(2);
            // With the army skipped, the label falls through to the pending social fabric alert,
            // and the next click opens its dialog.
            Assert.Equal("Spend Social Fabric Points", button.Label.text);
            UIWorld.Click(ui.NextTurnButton);
            Assert.True(ui.SocialFabricDialog.activeSelf);
        }

        [Fact]
        public void OnAMultiTurnMoveTheButtonReadsMoveAndItsClickMovesTheArmy()
        {
            QuickStart();
            AUIManager ui = AUIManager.Instance;
            UIWorld.Click(ui.NextTurnButton);
            AEntityCharacter unit = AInputHandler.Instance.SelectedEntity.GetComponent<AEntityCharacter>();
            ALocation from = unit.CurrentLoc;
            // This takes the first adjacent location that CanMoveTo allows and makes it the unit's
            // multi-turn target. If no neighbour is allowed, Find yields null and the test throws.
            unit.SetMultiTurnMoveTarget(from.GetAdjacentLocations().Find(loc => unit.CanMoveTo(loc, false, false) == MoveResult.MV_Allowed).TileCoord, true);
            // A unit with a multi-turn move set still counts as the next idle entity, which is why
            // the button targets it.
            Assert.Same(unit, AGame.Instance.GetNextIdleEntity(null));
            ui.UpdateNextTurnButton();
            Assert.Equal("Move", ui.NextTurnButton.GetComponent<ANextTurnButton>().Label.text);
            UIWorld.Click(ui.NextTurnButton);
            // Thirty frames let the move play out, and the assert only checks that the unit has
            // left its starting location.
            HeadlessEngine.RunFrames(30);
            Assert.NotSame(from, unit.CurrentLoc);
        }
    }
}
