/*
 * Tests the alert manager, both through whole turns and through its rules directly. A required
 * alert holds the End Turn button back until the social fabric points are spent by a command. A
 * data alert on a player's value queues one pending alert for each threshold it crosses. At turn
 * end, ordinary alerts are dropped, while persistent ones come back the next time their player
 * acts. TurnWorld.Create builds the game, and RunUntil steps frames until its condition holds.
 */
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Turns
{
    public class AlertJobTests
    {
        [Fact]
        public void RequiredAlertBlocksEndTurnUntilDealtWith()
        {
            // The first age's wildcard points wait until the second age turns the social fabric on
            AGame game = TurnWorld.Create(1, 1);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            APlayer human = game.GetPlayer(1);
            // Two unspent wildcard points, together with the second age researched just below, are
            // what raise the required alert checked next.
            human.GetComponent<AGameData>().SetBaseValue(APlayer.cResSocialFabricWildcardPoints, 2f);
            human.SetResearched("TECHAGE2-BASE");
            Assert.NotNull(AAlertManager.Instance.GetFirstAlert(AGameAlertSeverity.GAS_Required, 1));
            ANextTurnButton endTurn = AUIManager.Instance.NextTurnButton.GetComponent<ANextTurnButton>();

            // While the required alert is open, clicking End Turn opens the social fabric dialog
            // instead, and player 1 keeps acting.
            endTurn.OnNextTurnClicked();
            HeadlessEngine.RunFrames(10);
            Assert.True(TurnWorld.IsActing(game, 1));
            Assert.True(AUIManager.Instance.SocialFabricDialog.activeSelf);

            // Spending both points through a command, which runs over the next frames, clears the
            // required alert, so the next click passes the turn to player 2.
            ACommandManager.Instance.CommandSocialFabricPoints(new System.Collections.Generic.Dictionary<string, int> { { "DomainGovernment", 2 } });
            HeadlessEngine.RunFrames(3);
            Assert.Null(AAlertManager.Instance.GetFirstAlert(AGameAlertSeverity.GAS_Required, 1));
            endTurn.OnNextTurnClicked();
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 2)));
        }
    }

    public class AlertRuleTests
    {
        [Fact]
        public void DataAlertRaisesOnePopupPerThresholdReachedAndEndsWhenAllAre()
        {
            AGame game = TurnWorld.Create(1, 1);
            APlayer human = game.GetPlayer(1);
            // The thresholds 0.5 and 1.0 are fractions of the target 10. Gold at 6 passes only the
            // mark at 5, giving one pending alert and leaving one threshold still watched.
            human.AddDataAlert("Gold", new System.Collections.Generic.List<float> { 0.5f, 1.0f }, 10f, "UI-GoldAlert");
            AGameData gd = human.GetComponent<AGameData>();
            gd.SetBaseValue("Gold", 6f);
            human.CheckDataAlerts("Gold");
            Assert.Single(AAlertManager.Instance.PendingAlerts[1]);
            Assert.Single(human.DataAlerts);
            // Gold at 10 reaches the mark at 10, which adds the second alert and empties
            // DataAlerts because no threshold is left.
            gd.SetBaseValue("Gold", 10f);
            human.CheckDataAlerts("Gold");
            Assert.Equal(2, AAlertManager.Instance.PendingAlerts[1].Count);
            Assert.Empty(human.DataAlerts);
            // The second alert's parameter joins, with bars, the value name, the threshold as a
            // percentage (1.0 becomes 100) and the text key.
            Assert.Equal("Gold|100|UI-GoldAlert", AAlertManager.Instance.PendingAlerts[1][1].TargetStringParam);
        }

        [Fact]
        public void AlertsLeftAtTurnEndGoExceptPersistentOnesWhichComeBackNextTurn()
        {
            AGame game = TurnWorld.Create(1, 1);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)));
            AGameAlert notice = AAlertManager.Instance.CreateGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_TechNotify, 1, true, false);
            AGameAlert persistent = AAlertManager.Instance.CreateGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_CrisisActive, 1, true, false);
            persistent.IsPersistent = true;
            AUIManager.Instance.NextTurnButton.GetComponent<ANextTurnButton>().OnNextTurnClicked();
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 2)));
            Assert.DoesNotContain(notice, AAlertManager.Instance.CurrentAlerts);
            Assert.DoesNotContain(persistent, AAlertManager.Instance.CurrentAlerts);
            // Player 2's turn starts without either alert; the persistent one is back only once
            // player 1 acts again in turn 2.
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1) && game.TurnCount == 2));
            Assert.Contains(persistent, AAlertManager.Instance.CurrentAlerts);
        }
    }
}
