using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Turns
{
    public class BuffTurnTests
    {
        [Fact]
        public void BuffRunsOutAtItsOwnersTurnStartInTheTurnLoop()
        {
            AGame game = TurnWorld.Create(1, 1);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            APlayer ai = game.GetPlayer(2);
            // A tile of the map (under the locations root, where the turn loop finds entities)
            ALocation loc = Cards.CardWorld.Location(6, 6);
            loc.transform.SetParent(game.LocationsRoot.transform, false);
            AEntity warrior = AEntity.CreateEntity(null, "U_WARRIOR", loc, 2, false);
            AGameData gd = warrior.GetComponent<AGameData>();
            float baseCommand = gd.GetFloatValue("StatCommand");
            Cards.CardWorld.Card("EVENTS-WARDRUMS").Play(null, null, ai);
            Assert.Equal(baseCommand + 3f, gd.GetFloatValue("StatCommand"));
            int playedTurn = game.TurnCount;

            // The turns go on through End Turn; the AI's turn starts end the buff once its time is up
            for (int turn = 1; turn <= 2; turn++)
            {
                AUIManager.Instance.NextTurnButton.GetComponent<ANextTurnButton>().OnNextTurnClicked();
                int nextTurn = playedTurn + turn;
                Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1) && game.TurnCount == nextTurn));
            }

            Assert.Null(gd.FindExistingBuff("WARDRUMS"));
            Assert.Equal(baseCommand, gd.GetFloatValue("StatCommand"));
        }
    }
}
