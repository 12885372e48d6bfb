using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ElveNo.Tests.Cards
{
    /// <summary>
    /// The jobs of the card engine, each as the game runs it: an entity made from its info, a tech
    /// played, an event offered through the card queue, a buff that runs out, a culture power used.
    /// </summary>
    public class CardJobTests
    {
        [Fact]
        public void EntityIsCreatedFromItsInfoOnALocationForAPlayer()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            ALocation loc = CardWorld.Location(3, 4);
            AEntityInfo info = AEntityInfoManager.Instance.Get("U_WARRIOR");

            AEntity unit = AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, p1, loc), "U_WARRIOR", loc, 1, false);

            Assert.IsType<AEntityCharacter>(unit);
            Assert.Equal(1, unit.PlayerNum);
            Assert.Same(loc, unit.CurrentLoc);
            Assert.Contains(unit, loc.Entities);
            Assert.Contains(unit, p1.Entities);
            Assert.True(unit.HasTag("Combatant"));
            Assert.Equal(20f, CardWorld.Data(unit, "StatHealth"));
            Assert.Equal(MovementType.MT_Land, ((AEntityCharacter)unit).MoveType);
            AEntity second = AEntity.CreateEntity(null, "U_WARRIOR", loc, 1, false);
            Assert.NotEqual(unit.InstanceID, second.InstanceID);

            Assert.Contains(unit, p1.Entities);
        }

        [Fact]
        public void PlayingATechChangesThePlayersGameData()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            ACard tech = CardWorld.Card("TECHAGE1-AGRICULTURE");

            Assert.Equal(CanPlayResult.CPR_CanPlay, tech.CanPlay(null, true, null, true, p1));
            tech.Play(null, null, p1);

            Assert.Equal(1f, CardWorld.Data(p1, "AvailableB_GRANARY"));
            Assert.Equal(1f, CardWorld.Data(p1, "AvailableB_TILEIMP_BAKERY"));
            Assert.Equal(0f, CardWorld.Data(game.GetPlayer(2), "AvailableB_GRANARY"));
        }

        [Fact]
        public void QueuedEventOffersItsChoicesAndTheChosenOneApplies()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            CardWorld.Set(p1, "ResCoin", 12f);
            AQueuedCard queued = new AQueuedCard();
            queued.Card = CardWorld.Card("EVENTS-WANDERINGSCHOLAR");
            queued.PlayerNum = 1;
            queued.PlayType = CardPlayType.CPT_Event;
            game.AddToCardQueue(queued);

            Assert.True(game.CheckCardQueue());
            GameObject dialog = AUIManager.Instance.ExplorationEventDialog;
            Assert.True(dialog.activeSelf);
            // The start's dialog: the card's title and a labelled button per choice
            Assert.Equal("Wandering Scholar", dialog.GetComponent<ACardPlayDialog>().TitleText.text);
            Button host = dialog.transform.Find("Choice0").GetComponent<Button>();
            Assert.True(host.interactable);
            Assert.Equal("Host the scholar", host.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            Assert.Equal("Send the scholar away", dialog.transform.Find("Choice1").GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            // Unanswered, neither Escape nor a click on the map closes it
            Assert.True(AUIManager.Instance.HandleEscapePressed());
            AInputHandler.Instance.CloseAllDialogs();
            Assert.True(dialog.activeSelf);

            host.onClick.Invoke();

            Assert.Equal(2f, CardWorld.Data(p1, "ResCoin"));
            Assert.Equal(15f, CardWorld.Data(p1, "ResKnowledge"));
            Assert.False(dialog.activeSelf);
            Assert.True(game.IsCardQueueEmpty());
            Assert.False(game.CheckCardQueue());
            // An undo could not show the event again: its answer is not offered
            Assert.False(p1.GetComponent<AUndoManager>().CanPotentiallyUndo());
        }

        [Fact]
        public void ACardsCostIsTakenBackByItsUndoAndAnEffectThatCannotBeEndsTheUndoHistoryAndABuildIsRefusedOnAnImprovedTile()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            ALocation loc = CardWorld.Location(1, 1);
            AEntityTile city = UI.UIWorld.AddCity(p1, loc, "Home");
            CardWorld.Set(p1, "ResCoin", 25f);
            ACommandManager.Instance.CommandPlayCard(city, CardWorld.Card("TILEACTIONS-VASSAL_INTEGRATE"));
            game.ExecuteCommands();
            Assert.Equal(5f, CardWorld.Data(p1, "ResCoin"));
            Assert.Equal(1f, CardWorld.Data(city, "StatVassalIntegration"));

            ACommandManager.Instance.CommandUndo();
            game.ExecuteCommands();
            Assert.Equal(25f, CardWorld.Data(p1, "ResCoin"));
            Assert.Equal(0f, CardWorld.Data(city, "StatVassalIntegration"));

            // A worker deployed into the city can't be taken back, so no undo is offered
            AEntity worker = AEntity.CreateEntity(null, "U_WORKER", loc, 1, false);
            ACommandManager.Instance.CommandPlayCard(worker, CardWorld.Card("UNITACTIONS-WORKER_DEPLOY"));
            game.ExecuteCommands();
            Assert.Equal(1f, CardWorld.Data(worker, AEntityCharacter.cIsDeployedKey));
            Assert.False(p1.GetComponent<AUndoManager>().CanPotentiallyUndo());

            // A worker's Build Farm, played as the army panel offers it: once on a tile, then refused there before its point is taken
            ALocation field = CardWorld.Location(2, 1);
            AEntity farmer = AEntity.CreateEntity(null, "U_WORKER", field, 1, false);
            ACard buildFarm = CardWorld.Card("UNITACTIONS-WORKER_BUILDFARM");
            CardWorld.Set(p1, "AvailableB_TILEIMP_FARM", 1f);
            CardWorld.Set(p1, "ResImprovementPoints", 2f);
            Assert.Equal(CanPlayResult.CPR_CanPlay, buildFarm.CanPlay(farmer, false, null, true, p1, false, true));
            ACommandManager.Instance.CommandPlayCard(farmer, buildFarm);
            game.ExecuteCommands();
            Assert.Single(field.GetEntitiesWithTag(AEntityTile.cTagTileImprovement));
            Assert.Equal(CanPlayResult.CPR_NoValidChoices, buildFarm.CanPlay(farmer, false, null, true, p1, false, true));
            Assert.Equal(1f, CardWorld.Data(p1, "ResImprovementPoints"));
        }

        [Fact]
        public void BuffRaisesAValueAndEndsWhenItsTimeRunsOut()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            AEntity unit = AEntity.CreateEntity(null, "U_WARRIOR", CardWorld.Location(1, 1), 1, false);
            AEntity settler = AEntity.CreateEntity(null, "U_SETTLER", CardWorld.Location(2, 1), 1, false);
            AGameData gd = unit.GetComponent<AGameData>();

            CardWorld.Card("EVENTS-WARDRUMS").Play(null, null, p1);

            Assert.Equal(8f, gd.GetFloatValue("StatCommand"));
            Assert.Equal(0f, CardWorld.Data(settler, "StatCommand"));
            Assert.NotNull(gd.FindExistingBuff("WARDRUMS"));
            // Refreshed to the card's 2 turns, it ends at the turn before start + 2
            gd.UpdateBuffs();
            Assert.Equal(8f, gd.GetFloatValue("StatCommand"));
            game.TurnCount += 1;
            gd.UpdateBuffs();
            Assert.Null(gd.FindExistingBuff("WARDRUMS"));
            Assert.Equal(5f, gd.GetFloatValue("StatCommand"));
        }

        [Fact]
        public void CulturePowerIsUsedPaidForAndCoolsDown()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            ACulturePowerManager powers = p1.GetComponent<ACulturePowerManager>();
            if (powers.GetCulturePower("CP_INSPIRE") == null)
            {
                powers.LoadXMLs();
            }
            CardWorld.Set(p1, "ResCulture", 45f);
            List<string> usable = new List<string>();
            powers.GetUsablePowers(usable, "DomainGovernment", p1, null, CulturePowerType.CPT_Direct, CulturePowerType.CPT_None);
            Assert.Equal(new List<string> { "CP_INSPIRE", "CP_JOINFACTION" }, usable);

            Assert.True(powers.UsePower("CP_INSPIRE", p1, null));

            Assert.Equal(25f, CardWorld.Data(p1, "ResCulture"));
            Assert.Equal(15f, CardWorld.Data(p1, "ResKnowledge"));
            // Affordable again, but on its 3-turn cooldown
            Assert.False(powers.UsePower("CP_INSPIRE", p1, null));
            Assert.Equal(25f, CardWorld.Data(p1, "ResCulture"));
            game.TurnCount += 3;
            Assert.True(powers.UsePower("CP_INSPIRE", p1, null));
            Assert.Equal(30f, CardWorld.Data(p1, "ResKnowledge"));
        }

        [Fact]
        public void FactionRewardIsGrantedOnceAtTheTurnStartItsStandingIsReached()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            Turns.TurnWorld.GiveUnit(p1);
            ACulturePowerManager powers = p1.GetComponent<ACulturePowerManager>();
            if (powers.GetCulturePower("CP_JOINFACTION") == null)
            {
                powers.LoadXMLs();
            }
            // Joined three times: standing 30, past the Wardens' Tithe (25 coin) at 25
            for (int i = 0; i < 3; i++)
            {
                Assert.True(powers.UsePower("CP_JOINFACTION", p1, null));
            }
            CardWorld.Set(p1, "ResCoin", 0f);
            p1.UpdatePhase(game.TurnCount, GamePhase.cPhaseTurnStart);
            Assert.Equal(25f, CardWorld.Data(p1, "ResCoin"));
            CardWorld.Set(p1, "ResCoin", 0f);
            p1.UpdatePhase(game.TurnCount, GamePhase.cPhaseTurnStart);
            Assert.Equal(0f, CardWorld.Data(p1, "ResCoin"));
        }
    }
}
