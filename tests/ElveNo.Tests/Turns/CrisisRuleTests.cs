/*
 * Tests a crisis's age stage as charge entries pile up in the crisis history. Charges that add up
 * to a full meter move Plague from charging to active at the next processing, which records a
 * started entry and queues a crisis alert for player 2. Clearing the charging crises resets the
 * stage to none, and later charges bring it back no further than that.
 */
using Xunit;

namespace ElveNo.Tests.Turns
{
    public class CrisisRuleTests
    {
        [Fact]
        public void ChargingCrisisBreaksOutOnlyOnceItsMeterIsFull()
        {
            AGame game = TurnWorld.Create(1, 1);
            game.GetComponent<AGameData>().SetBaseValue(ACrisisManager.cCrisisSetup + "-Plague", 1f);
            ACrisisManager crises = ACrisisManager.Instance;
            crises.AddCrisisHistory(ACrisisHistoryEntryType.CHE_Charge, "Plague", 0.6f, "test");
            // With 0.6 of a full meter, the crisis is charging but has not broken out.
            crises.DoCrisisTurnProcessing();
            Assert.Equal(AAgeStage.AS_ChargingCrisis, ATechManager.Instance.GetAgeStage("Plague"));

            crises.AddCrisisHistory(ACrisisHistoryEntryType.CHE_Charge, "Plague", 0.4f, "test");
            // 0.6 plus 0.4 makes 1.0, which fills the meter, so this processing starts the crisis.
            crises.DoCrisisTurnProcessing();
            Assert.Equal(AAgeStage.AS_Active, ATechManager.Instance.GetAgeStage("Plague"));
            Assert.Equal(ACrisisHistoryEntryType.CHE_Started, crises.CrisisHistory[crises.CrisisHistory.Count - 1].EntryType);
            Assert.Equal(AGameAlertType.GAT_CrisisActive, AAlertManager.Instance.PendingAlerts[2][0].AlertType);
        }

        [Fact]
        public void NewAgeCallsOffTheCrisesStillCharging()
        {
            AGame game = TurnWorld.Create(1, 1);
            game.GetComponent<AGameData>().SetBaseValue(ACrisisManager.cCrisisSetup + "-Plague", 1f);
            ACrisisManager.Instance.ClearAllChargingCrises();
            Assert.Equal(AAgeStage.AS_None, ATechManager.Instance.GetAgeStage("Plague"));
            // Even a charge of 2, past a full meter, leaves the stage at none after the clearing.
            ACrisisManager.Instance.AddCrisisHistory(ACrisisHistoryEntryType.CHE_Charge, "Plague", 2f, "test");
            ACrisisManager.Instance.DoCrisisTurnProcessing();
            Assert.Equal(AAgeStage.AS_None, ATechManager.Instance.GetAgeStage("Plague"));
        }
    }
}
