/*
 * Tests how a game ends. A player with no entities is found eliminated, either when the turn
 * passes or when DetermineElimination is called directly. The game over type is a win or lose
 * prefix joined to the cause. The result dialog opens with that type as its key; it can be closed
 * to show the map and reopened from the post-victory button. A turn limit ends the game as the
 * next turn would begin.
 */
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Turns
{
    public class GameOverJobTests
    {
        [Fact]
        public void LastAIOutIsEliminatedAndTheHumanWins()
        {
            AGame game = TurnWorld.Create(1, 1);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            APlayer ai = game.GetPlayer(2);
            ai.Entities.Clear(); // its last unit is gone and it holds no city

            // Ending the turn lets the elimination check find the AI with no entities; as it is
            // the last AI, the game ends.
            AUIManager.Instance.NextTurnButton.GetComponent<ANextTurnButton>().OnNextTurnClicked();
            Assert.True(TurnWorld.RunUntil(() => game.IsGameOver));

            Assert.True(ai.GetIsEliminated());
            bool isVictory;
            Assert.True(game.GetIsGameOver(out isVictory));
            Assert.True(isVictory);
            // Conquest is the cause when the human is the only player left.
            Assert.Equal(AGame.cGameOverWinPrefix + AGame.cGameOverTypeConquest, game.GameOverType);
            AGameOverDialog dialog = AUIManager.Instance.GameOverWinDialog.GetComponent<AGameOverDialog>();
            Assert.True(dialog.IsDialogOpen());
            Assert.Equal(game.GameOverType, dialog.ResultKey);
        }

        [Fact]
        public void TheResultClosesToShowTheMapAndItsButtonBringsItBack()
        {
            AGame game = TurnWorld.Create(1, 2);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            // Player 1 is the human: clearing its entities and checking elimination right away
            // opens the lose dialog.
            game.GetPlayer(1).Entities.Clear();
            game.GetPlayer(1).DetermineElimination();
            AUIManager ui = AUIManager.Instance;
            AGameOverDialog dialog = ui.GameOverLoseDialog.GetComponent<AGameOverDialog>();
            Assert.True(dialog.IsDialogOpen());

            // The close button is clicked through its onClick event, then frames run so the dialog
            // can close.
            ui.GameOverLoseDialog.transform.Find("CloseButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            HeadlessEngine.RunFrames(2);

            Assert.False(dialog.IsDialogOpen());
            Assert.True(ui.PostVictoryDialogButton.activeSelf);
            // After the result, the End Turn button is hidden and the post-victory button shows in
            // its place.
            Assert.False(ui.NextTurnButton.activeSelf);
            ui.PostVictoryDialogButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(dialog.IsDialogOpen());
            Assert.Equal(game.GameOverType, dialog.ResultKey);
        }
    }

    public class GameOverRuleTests
    {
        [Fact]
        public void HumanOutLosesEvenWithAIsLeft()
        {
            AGame game = TurnWorld.Create(1, 2);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            game.GetPlayer(1).Entities.Clear();
            game.GetPlayer(1).DetermineElimination();
            bool isVictory;
            Assert.True(game.GetIsGameOver(out isVictory));
            Assert.False(isVictory);
            // The human's elimination ends the game with the lose prefix even though two AIs still
            // play.
            Assert.Equal(AGame.cGameOverLosePrefix + AGame.cGameOverTypeEliminated, game.GameOverType);
            Assert.True(AUIManager.Instance.GameOverLoseDialog.GetComponent<AGameOverDialog>().IsDialogOpen());
        }

        [Fact]
        public void PlayerWithASettlerButNoCityStaysInAndOneAIOutOfTwoEndsNothing()
        {
            AGame game = TurnWorld.Create(1, 2);
            // A unit that can found a city keeps the player in, even though it holds no city.
            game.GetPlayer(2).DetermineElimination();
            Assert.False(game.GetPlayer(2).GetIsEliminated());
            game.GetPlayer(2).Entities[0].TypeID = "U_WARRIOR"; // a unit left, but none to found a city
            game.GetPlayer(2).DetermineElimination();
            Assert.True(game.GetPlayer(2).GetIsEliminated());
            // One AI out of two leaves an AI and the human, so the game goes on.
            Assert.False(game.IsGameOver);
        }

        [Fact]
        public void TurnLimitEndsTheGameForTheHighestScore()
        {
            AGame game = TurnWorld.Create(1, 1);
            // A limit of 1 ends the game once turn 1 finishes.
            game.TurnCountLimit = 1;
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            Assert.False(game.IsGameOver);
            AUIManager.Instance.NextTurnButton.GetComponent<ANextTurnButton>().OnNextTurnClicked();
            Assert.True(TurnWorld.RunUntil(() => game.IsGameOver));
            // The game ends as turn 2 would begin
            Assert.Equal(1, game.TurnCount);
            // Only the cause is checked here, since the prefix depends on who has the highest
            // score.
            Assert.EndsWith(AGame.cGameOverTypeTurnLimit, game.GameOverType);
        }
    }
}
