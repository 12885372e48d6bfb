/*
 * Checks when the game refuses input: while a dialog has focus, while the view is frozen, after
 * the selected unit is destroyed, and while a culture power is being aimed. Each test builds a
 * headless game at the human player's turn through UIWorld. It then drives the game with simulated
 * keys and clicks and reads the shared input handler and UI manager singletons to see what the
 * input changed. Where the effect only shows after an update, frames are run through
 * HeadlessEngine before the check.
 */
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.UI
{
    public class InputRuleTests
    {
        [Fact]
        public void TheEndTurnKeyWaitsWhileADialogHasTheFocus()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AUIManager ui = AUIManager.Instance;

            ui.ResearchDialog.SetActive(true);
            UIWorld.Key(KeyCode.Return);
            // Three frames give the Return key time to be handled, so an unchanged player number
            // and phase show that the key was turned away rather than not yet processed.
            HeadlessEngine.RunFrames(3);
            Assert.Equal(1, game.GetCurrentPlayerNum());
            Assert.Equal(GamePhase.cPhasePlayerAction, game.CurrentPhase);

            ui.ResearchDialog.SetActive(false);
            UIWorld.Key(KeyCode.Return);
            // Once the dialog is closed, the same key must pass the turn; RunUntil keeps polling
            // until player 2 is current, and the message is shown if that never happens.
            Assert.True(Turns.TurnWorld.RunUntil(() => game.GetCurrentPlayerNum() == 2), "the end turn key did nothing");
        }

        [Fact]
        public void ClicksAndKeysDoNothingWhileTheViewIsFrozen()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            ALocation loc = UIWorld.AddLocation("Tile_1_1", Vector3.zero);
            AEntityCharacter unit = UIWorld.AddUnit(game.GetPlayer(1), loc, "Scout");

            // Freezing the game's view is enough to lock the input handler; nothing is set on the
            // handler itself.
            game.ViewFrozen = true;
            Assert.True(AInputHandler.Instance.IsInputLocked());
            // Neither the click on the unit nor F1, the key that opens the Infopedia in the other
            // tests, may have any effect while the view is locked.
            UIWorld.Click(unit.gameObject);
            UIWorld.Key(KeyCode.F1);
            Assert.Null(AInputHandler.Instance.SelectedEntity);
            Assert.False(AUIManager.Instance.InfopediaDialog.activeSelf);

            game.ViewFrozen = false;
            // After unfreezing, the same click on the same unit now selects it, which shows that
            // the earlier refusal came from the lock alone.
            UIWorld.Click(unit.gameObject);
            Assert.Same(unit, AInputHandler.Instance.SelectedEntity);
        }

        [Fact]
        public void ADestroyedUnitLetsGoOfTheSelectionAndTheArmyPanel()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            ALocation loc = UIWorld.AddLocation("Tile_2_2", Vector3.zero);
            AEntityCharacter unit = UIWorld.AddUnit(game.GetPlayer(1), loc, "Scout");
            UIWorld.Click(unit.gameObject);
            Assert.True(AUIManager.Instance.ArmyPanel.activeSelf);

            // This one call must clear three things together: the handler's selected entity, the
            // unit's own selected flag and the army panel.
            AUIManager.Instance.UpdateFromDestroyedEntity(unit);

            Assert.Null(AInputHandler.Instance.SelectedEntity);
            Assert.False(unit.GetComponent<ASelectable>().IsSelected);
            Assert.False(AUIManager.Instance.ArmyPanel.activeSelf);
        }

        [Fact]
        public void AClickWhileACulturePowerIsAimedUsesThePowerInsteadOfSelecting()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            APlayer plr = game.GetPlayer(1);
            AEntityCharacter unit = UIWorld.AddUnit(plr, UIWorld.AddLocation("Tile_3_3", Vector3.zero), "Scout");
            // The culture stock goes from 20 to 0 once the power is used, so the assertion after
            // the click shows that the power was paid for.
            plr.GetComponent<AGameData>().SetBaseValue(APlayer.cResCulture, 20f);
            plr.SetSelectedCulturePower("CP_INSPIRE");
            // Entering culture-target mode shows the targeting panel with the aimed power's prompt
            // before any click is made.
            AInputHandler.Instance.SetCursorMode(CursorMode.CM_CultureTarget);
            Assert.True(AUIManager.Instance.TargetingModePanel.activeSelf);
            Assert.Equal("Inspire: choose the tile.", AUIManager.Instance.TargetingModeText.GetComponent<TMPro.TextMeshProUGUI>().text);

            // In target mode, the click on a unit spends the power instead of selecting the unit;
            // afterwards the cursor is back to normal and the targeting panel is hidden.
            UIWorld.Click(unit.gameObject);

            Assert.Equal(0f, plr.GetComponent<AGameData>().GetFloatValue(APlayer.cResCulture));
            Assert.Equal(CursorMode.CM_Normal, AInputHandler.Instance.CursorMode);
            Assert.Null(AInputHandler.Instance.SelectedEntity);
            Assert.False(AUIManager.Instance.TargetingModePanel.activeSelf);
        }
    }
}
