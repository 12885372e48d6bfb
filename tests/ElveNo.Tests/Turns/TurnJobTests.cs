/*
 * Runs whole turns through TurnWorld. The human's End Turn hands the action phase to each AI in
 * turn until the turn comes back to the human in turn 2. A game that skips human turns runs twenty
 * turns without ending, and an AI at its melee unit limit refuses to train another melee unit.
 */
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Turns
{
    public class TurnJobTests
    {
        [Fact]
        public void EndTurnHandsOverToTheAIsWhoPlayAndEndTheirTurns()
        {
            AGame game = TurnWorld.Create(1, 3);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            Assert.Equal(1, game.TurnCount);

            // The human's End Turn button
            AUIManager.Instance.NextTurnButton.GetComponent<ANextTurnButton>().OnNextTurnClicked();

            // Every AI gets its action phase and ends it itself; then turn 2 starts with the human
            for (int ai = 2; ai <= 4; ai++)
            {
                // Copied so that each lambda captures its own number rather than the shared loop
                // variable.
                int aiNum = ai;
                Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, aiNum)), "AI " + aiNum + " never got its turn");
            }
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)), "the turn never came back to the human");
            Assert.Equal(2, game.TurnCount);
            foreach (APlayer plr in game.Players)
            {
                // Every AI has done its setup by the end of turn 1; the human has no AI setup to
                // check.
                Assert.True(plr.GetComponent<APlayerAI>().DoneSetup || plr.PlayerType == APlayerType.PT_Human);
                Assert.False(plr.GetIsEliminated());
            }
        }

        [Fact]
        public void GameWithHumanTurnsSkippedRunsTwentyTurns()
        {
            AGame game = TurnWorld.Create(1, 3);
            game.AutoSkipHumanTurns = true;
            // Allows up to 5000 frames; on failure, the message gives the turn, the current player
            // and the phase.
            Assert.True(TurnWorld.RunUntil(() => game.TurnCount >= 20, 5000), "stuck at turn " + game.TurnCount + " player " + game.GetCurrentPlayerNum() + " " + game.CurrentPhase);
            Assert.False(game.IsGameOver);
        }

        [Fact]
        public void AnAITrainsNoMoreMeleeUnitsThanItsLimitAllows()
        {
            AGame game = TurnWorld.Create(1, 1);
            APlayer ai = game.GetPlayer(2);
            // The loop adds exactly the limit's number of tagged units, so one more warrior would
            // go over it.
            for (int i = 0; i < ai.GetGameValueInt("AIUnitTagCountLimit-Melee"); i++)
            {
                TurnWorld.GiveUnit(ai).TagDict.AddTag("Melee");
            }
            Assert.False(ai.GetComponent<APlayerAI>().CheckUnitLimit(AEntityInfoManager.Instance.Get("U_WARRIOR"), ai));
        }
    }
}
