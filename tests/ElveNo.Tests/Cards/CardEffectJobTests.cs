using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Cards
{
    /// <summary>
    /// Card effects run as a played card runs them (ACardEffect.ExecuteEffect): a message to a
    /// human that comes up in the message dialog, units deployed into a tile and converted, and
    /// the culture meter, crisis and data alert effects.
    /// </summary>
    public class CardEffectJobTests
    {
        private static bool Run(ACardEffect effect, AEntity executor, APlayer player, ACard fromCard = null)
        {
            bool clearUndo;
            return effect.ExecuteEffect(executor, fromCard, 0, 0, -1, null, player, out clearUndo);
        }

        [Fact]
        public void PlayerMessageCardReachesAHumanAsARequiredAlert()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer human = game.GetPlayer(1);
            APlayer ai = game.GetPlayer(2);
            ACard card = CardWorld.Card("EVENTS-WANDERINGSCHOLAR");
            ACardEffect effect = new ACardEffect { EffectType = CardEffectType.CE_PlayerMessage, Payload = card.ID, Target = "PLAYER,All" };

            Assert.True(Run(effect, null, ai, card));

            APlayerMessage msg = Assert.Single(human.PlayerMessages).Value;
            Assert.Equal(2, msg.FromPlayer);
            Assert.Equal(PlayerMessageType.PMT_Choice, msg.MessageType);
            Assert.Same(card, msg.GetChoiceCard(out string cardID));
            Assert.Empty(ai.PlayerMessages);
            // The choice waits for the human as a required alert naming the message (its button
            // opens the message dialog)
            AAlertManager.Instance.HandlePendingAlerts(1);
            AGameAlert alert = Assert.Single(AAlertManager.Instance.GetAllAlertsOfType(AGameAlertType.GAT_PlayerMessage, 1));
            Assert.Equal(AGameAlertSeverity.GAS_Required, alert.Severity);
            Assert.Same(msg, human.GetPlayerMessage(alert.TargetParam));
        }

        [Fact]
        public void UnitDeploysIntoItsTileAndEnemyUnitsAreConverted()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            ALocation loc = CardWorld.Location(2, 2);
            AEntity tile = AEntity.CreateEntity(null, "TILE_EMPTY", loc, 1, false);
            AEntityCharacter worker = (AEntityCharacter)AEntity.CreateEntity(null, "U_WORKER", loc, 1, false);

            Assert.True(Run(new ACardEffect { EffectType = CardEffectType.CE_UnitDeploy }, worker, p1));
            Assert.True(worker.IsDeployed());
            Assert.Same(tile, worker.GetDeployedTile());

            ALocation other = CardWorld.Location(4, 4);
            AEntityCharacter enemy = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", other, 2, false);
            Assert.True(Run(new ACardEffect { EffectType = CardEffectType.CE_FakeConvertUnits }, enemy, p1));
            HeadlessEngine.RunFrame();
            Assert.True(enemy == null || enemy.IsRemoved);
            AEntityCharacter converted = Assert.Single(other.GetEntitiesWithComponent<AEntityCharacter>(), u => !u.IsRemoved);
            Assert.Equal("U_WARRIOR", converted.TypeID);
            Assert.Equal(1, converted.PlayerNum);
            // Own units are left as they are
            Assert.False(Run(new ACardEffect { EffectType = CardEffectType.CE_FakeConvertUnits }, converted, p1));
        }

        [Fact]
        public void CultureMeterCrisisChargeAndDataAlertEffects()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            CardWorld.Set(p1, "ResCulture", 3f);

            Assert.True(Run(new ACardEffect { EffectType = CardEffectType.CE_RefillCultureMeter, Target = "PLAYER" }, null, p1));
            Assert.Equal(p1.GetCultureMeterMax(), CardWorld.Data(p1, "ResCulture"));
            Assert.Equal(50f, p1.GetCultureMeterMax());

            Assert.True(Run(new ACardEffect { EffectType = CardEffectType.CE_CrisisHistory, Payload = "PLAGUE,0.25" }, null, p1));
            Assert.True(Run(new ACardEffect { EffectType = CardEffectType.CE_CrisisHistory, Payload = "PLAGUE,0.5" }, null, p1));
            Assert.Equal(0.75f, ACrisisManager.Instance.GetCrisisCharge("PLAGUE"));
            Assert.False(Run(new ACardEffect { EffectType = CardEffectType.CE_CrisisHistory, Payload = "PLAGUE" }, null, p1));

            Assert.True(Run(new ACardEffect { EffectType = CardEffectType.CE_DataAlert, Payload = "ResCoin,100,UI-Alert-Coin", PayloadParam = "Thresholds:0.5|1", Target = "PLAYER" }, null, p1));
            ADataAlert alert = Assert.Single(p1.DataAlerts);
            Assert.Equal(new List<float> { 0.5f, 1f }, alert.Thresholds);
            Assert.False(Run(new ACardEffect { EffectType = CardEffectType.CE_DataAlert, Payload = "ResCoin" }, null, p1));
        }
    }
}
