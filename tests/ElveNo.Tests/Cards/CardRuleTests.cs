/*
 * Checks the card engine inside a game built by CardWorld. It covers how CanPlay orders its
 * checks, which choices of a card are valid, how prerequisites gate cards, and how decks shuffle,
 * draw, filter and refill. It also covers the game-data operators, target lookup, effect filters
 * with play limits and cooldowns, the spawn and add-card effects, and unit movement points. Each
 * test begins with CardWorld.Create, which resets the headless engine. Cards are looked up by ID
 * from the loaded deck data, and cards whose fields a test changes are first wrapped in new
 * ACard(...).
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Cards
{
    /// <summary>
    /// The rules the card jobs rest on: requirements and costs deciding CanPlay, prerequisites,
    /// operators, targets and limits, effect filters, play limits, and drawing from decks.
    /// </summary>
    public class CardRuleTests
    {
        [Fact]
        public void CanPlayTellsCostsFromRequirementsAndPaysTheCost()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            ACard found = CardWorld.Card("PLAYERACTIONS-RELIGION_FOUND");

            CardWorld.Set(p1, "ResCoin", 50f);
            // With 50 coin but no CanFoundReligion, the result is NoValidChoices rather than
            // CanPlay or CannotAfford, so the requirement is checked before the cost.
            Assert.Equal(CanPlayResult.CPR_NoValidChoices, found.CanPlay(null, false, null, true, p1));
            CardWorld.Set(p1, "CanFoundReligion", 1f);
            CardWorld.Set(p1, "ResCoin", 29f);
            // 29 coin gives CannotAfford and 30 gives CanPlay, so founding costs 30 coin. With the
            // second argument true, the same 29-coin call passes, because that flag sets the
            // affordability check aside.
            Assert.Equal(CanPlayResult.CPR_CannotAfford, found.CanPlay(null, false, null, true, p1));
            Assert.Equal(CanPlayResult.CPR_CanPlay, found.CanPlay(null, true, null, true, p1));
            CardWorld.Set(p1, "ResCoin", 30f);
            Assert.Equal(CanPlayResult.CPR_CanPlay, found.CanPlay(null, false, null, true, p1));

            // A choice card stays playable through its free choice; the cost is paid on the paid one
            ACard scholar = CardWorld.Card("EVENTS-WANDERINGSCHOLAR");
            CardWorld.Set(p1, "ResCoin", 5f);
            // At 5 coin only choice 1 is valid, yet the card as a whole still reports CanPlay, and
            // its default choice falls to that option.
            Assert.Equal(CanPlayResult.CPR_CanPlay, scholar.CanPlay(null, false, null, true, p1));
            Assert.Equal(new List<int> { 1 }, scholar.GetValidChoices(null, false, null, true, p1));
            Assert.Equal(1, scholar.GetDefaultChoice(null, p1, null));
            CardWorld.Set(p1, "ResCoin", 10f);
            // At 10 coin the paid choice 0 becomes valid as well.
            Assert.Equal(new List<int> { 0, 1 }, scholar.GetValidChoices(null, false, null, true, p1));
            // OptionChoice is given no player, so the current player is set first for the choice
            // to act on p1.
            game.CurrPlayer = p1;
            scholar.OptionChoice(0, null);
            // Choice 0 took the whole 10 coin and gave 15 knowledge.
            Assert.Equal(0f, CardWorld.Data(p1, "ResCoin"));
            Assert.Equal(15f, CardWorld.Data(p1, "ResKnowledge"));
        }

        [Fact]
        public void PrerequisitesGateCardsAndDrawsSkipThem()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            ACard harvest = CardWorld.Card("EVENTS-GOODHARVEST");
            // Its prerequisite needs a city centre of the player with population
            Assert.Equal(CanPlayResult.CPR_NoValidChoices, harvest.CanPlay(null, true, null, true, p1));
            Assert.Equal(CanPlayResult.CPR_CanPlay, harvest.CanPlay(null, true, null, false, p1));

            ADeck deck = new ADeck();
            deck.DeckName = "TEST";
            deck.Definition.Add(new ACard(harvest));
            deck.Definition.Add(new ACard(CardWorld.Card("EVENTS-BANDITS")));
            // MaintainOrderWhenShuffled keeps the definition order, so GOODHARVEST lies ahead of
            // BANDITS after ResetShuffle.
            deck.MaintainOrderWhenShuffled = true;
            deck.ResetShuffle();
            // Draw(p1) passes over GOODHARVEST, whose prerequisite p1 fails, and returns the card
            // after it.
            ACard drawn = deck.Draw(p1);
            Assert.Equal("EVENTS-BANDITS", drawn.ID);
            // The skipped card is not drawn: the next draw finds nothing playable and returns
            // null, while Current still holds that one card.
            Assert.Null(deck.Draw(p1));
            Assert.Single(deck.Current);
        }

        [Fact]
        public void DeckShufflesByCountDrawsIntoHistoryFiltersAndRefills()
        {
            AGame game = CardWorld.Create(1, 1);
            ADeck deck = new ADeck();
            deck.DeckName = "TEST";
            ACard a = new ACard(CardWorld.Card("EVENTS-FESTIVAL"));
            // Count 3 makes ResetShuffle put three copies of this card into Current, so together
            // with b the deck holds 4.
            a.Count = 3;
            ACard b = new ACard(CardWorld.Card("TECHAGE1-AGRICULTURE"));
            deck.Definition.Add(a);
            deck.Definition.Add(b);

            deck.ResetShuffle();
            Assert.Equal(4, deck.Current.Count);
            Assert.Equal(3, deck.Current.FindAll(c => c.ID == a.ID).Count);
            // The copies in Current are new objects, not the definition entry itself.
            Assert.NotSame(a, deck.Current.Find(c => c.ID == a.ID));

            // DrawFiltered returns a card passing the named filter, and only the tech card does,
            // so a second call returns null. The drawn card moves from Current (4 down to 3) into
            // History.
            ACard tech = deck.DrawFiltered("ShowTechNotification", null);
            Assert.Equal(b.ID, tech.ID);
            Assert.Null(deck.DrawFiltered("ShowTechNotification", null));
            Assert.Equal(3, deck.Current.Count);
            Assert.Single(deck.History);

            // Three plain draws take the festival copies and empty Current. With
            // ReshuffleWhenEmpty still false, the fourth draw returns null.
            deck.Draw(null);
            deck.Draw(null);
            deck.Draw(null);
            Assert.Null(deck.Draw(null));
            deck.ReshuffleWhenEmpty = true;
            // Once ReshuffleWhenEmpty is set, the empty deck is rebuilt from its four definition
            // cards and one is drawn. That leaves 3 in Current, and History holds only this draw.
            Assert.NotNull(deck.Draw(null));
            Assert.Equal(3, deck.Current.Count);
            Assert.Single(deck.History);
        }

        [Fact]
        public void AReshuffleFollowsTheGamesSeedNotTheEnginesRandom()
        {
            AGame game = CardWorld.Create(1, 1);
            ADeck deck = new ADeck();
            // The TECHAGE1 definition gives the deck enough cards for two shuffle orders to be
            // compared.
            deck.Definition.AddRange(ADeckManager.Instance.GetDeck("TECHAGE1").Definition);
            // Order reseeds GameRand the same way each time, then takes engineDraws values from
            // UnityEngine.Random before shuffling. The bare Random is the UnityEngine one, because
            // System.Random is written out in full.
            List<string> Order(int engineDraws)
            {
                game.GameRand = new System.Random(4);
                for (int i = 0; i < engineDraws; i++)
                {
                    Random.Range(0, 10);
                }
                deck.ResetShuffle();
                return deck.Current.ConvertAll(c => c.ID);
            }

            // The orders match after 0 and after 1 engine draws, so ResetShuffle takes its
            // randomness from game.GameRand alone.
            Assert.Equal(Order(0), Order(1));
        }

        [Fact]
        public void EachPlayerDrawsFromItsOwnCopyOfAPerPlayerDeck()
        {
            AGame game = CardWorld.Create(2, 0);
            // CreatePlayerDecks gives each player its own EVENTS deck, so a draw from player 1's
            // copy leaves player 2's History empty.
            ADeckManager.Instance.CreatePlayerDecks(null);
            ADeck first = game.GetPlayer(1).GetDeck("EVENTS");
            ADeck second = game.GetPlayer(2).GetDeck("EVENTS");

            Assert.NotNull(first.Draw(null));
            Assert.Single(first.History);
            Assert.Empty(second.History);
        }

        [Fact]
        public void OperatorsChangeGameDataAsTheirPayloadSays()
        {
            AGame game = CardWorld.Create(1, 1);
            AGameData gd = game.GetPlayer(1).GetComponent<AGameData>();
            // Val starts at 10 with ValMax at 12. The Max-suffixed key bounds ADD and is the value
            // TOMAX copies.
            gd.SetBaseValue("Val", 10f);
            gd.SetBaseValue("ValMax", 12f);
            // Run parses a payload of the form key,OP[,amount] into operator info, applies it, and
            // asserts that the apply succeeded.
            void Run(string payload)
            {
                ACardOperatorInfo op = ACardEffect.SplitOperatorPayload(new AStringWrapper(payload), null, null, null, null);
                Assert.True(ACardEffects.ExecuteEffectAdjustGameData(gd, op, null));
            }

            Run("Val,ADD,5");
            // 10 + 5 = 15 is held to ValMax, giving 12.
            Assert.Equal(12f, gd.GetFloatValue("Val"));
            Run("Val,SUB,4");
            Assert.Equal(8f, gd.GetFloatValue("Val"));
            Run("Val,MUL,0.5");
            // 8 × 0.5 = 4.
            Assert.Equal(4f, gd.GetFloatValue("Val"));
            Run("Val,CAP,3");
            // CAP lowers 4 to 3.
            Assert.Equal(3f, gd.GetFloatValue("Val"));
            Run("Val,TOMAX");
            // TOMAX copies ValMax, giving 12.
            Assert.Equal(12f, gd.GetFloatValue("Val"));
            Run("Val,SET,7");
            Assert.Equal(7f, gd.GetFloatValue("Val"));
            Run("Flag,BOOL_TOGGLE");
            // Toggling the unset Flag gives 1.
            Assert.Equal(1f, gd.GetFloatValue("Flag"));
            ACardOperatorInfo cmp = ACardEffect.SplitOperatorPayload(new AStringWrapper("Val,DIV,0"), null, null, null, null);
            // Division by zero parses, but the apply returns false.
            Assert.False(ACardEffects.ExecuteEffectAdjustGameData(gd, cmp, null));
            // An unknown operator name makes the parse return null.
            Assert.Null(ACardEffect.SplitOperatorPayload(new AStringWrapper("Val,PLUS,1"), null, null, null, null));
        }

        [Fact]
        public void TargetsAreTheCurrentPlayersMatchesUpToTheLimit()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            APlayer p2 = game.GetPlayer(2);
            // w1, w2 and s1 belong to player 1 and enemy to player 2, each on a tile of its own.
            AEntity w1 = AEntity.CreateEntity(null, "U_WARRIOR", CardWorld.Location(1, 1), 1, false);
            AEntity w2 = AEntity.CreateEntity(null, "U_WARRIOR", CardWorld.Location(2, 1), 1, false);
            AEntity s1 = AEntity.CreateEntity(null, "U_SETTLER", CardWorld.Location(3, 1), 1, false);
            AEntity enemy = AEntity.CreateEntity(null, "U_WARRIOR", CardWorld.Location(4, 1), 2, false);

            // The fourth argument is the limit: -1 takes every match and 1 stops at one.
            // ENTTAG,Combatant matches only p1's two warriors, leaving out the settler and the
            // other player's warrior.
            List<GameObject> combat = ACardEffect.SplitTargetInfo("ENTTAG,Combatant", null, null, -1, null, p1).Targets;
            Assert.Equal(2, combat.Count);
            Assert.DoesNotContain(enemy.gameObject, combat);
            Assert.Single(ACardEffect.SplitTargetInfo("ENTTAG,Combatant", null, null, 1, null, p1).Targets);
            Assert.Equal(new List<GameObject> { s1.gameObject }, ACardEffect.SplitTargetInfo("ENTTYPE,U_SETTLER", null, null, -1, null, p1).Targets);
            // LOC,Executor resolves to the executor's location object.
            Assert.Equal(new List<GameObject> { w1.CurrentLoc.gameObject }, ACardEffect.SplitTargetInfo("LOC,Executor", w1, null, -1, null, p1).Targets);
            // PLAYER,Target resolves to the owner of the passed target object, which is player 2
            // for enemy.
            Assert.Equal(new List<GameObject> { p2.gameObject }, ACardEffect.SplitTargetInfo("PLAYER,Target", null, null, -1, enemy.gameObject, p1).Targets);
            // An empty target string yields null rather than an empty target list.
            Assert.Null(ACardEffect.SplitTargetInfo("", w2, null, -1, null, p1));
        }

        [Fact]
        public void FiltersPlayLimitsAndCooldownsStopAPlay()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            AEntity worker = AEntity.CreateEntity(null, "U_WORKER", CardWorld.Location(1, 1), 1, false);
            AEntity warrior = AEntity.CreateEntity(null, "U_WARRIOR", CardWorld.Location(2, 1), 1, false);
            ACard card = new ACard(CardWorld.Card("TECHAGE1-AIBUFF_VSBARBARIANS_BUFF"));
            // CX_All and the rewritten payload make the effect add 2 WorkDrive. PayloadWrapper is
            // rebuilt so it carries the same string as Payload.
            card.ExecutionType = CardEffectExecutionType.CX_All;
            ACardEffect effect = card.Choices[0].Effects[0];
            effect.Payload = "WorkDrive,ADD,2";
            effect.PayloadWrapper = new AStringWrapper(effect.Payload);
            effect.EffectFilters.Add(new AFilterEntry { Filter = CardEffectFilter.CEF_Worker });
            // The limit of 1 is tracked per player.
            card.PlayLimit = 1;
            card.PlayLimitTrackerPerPlayer = true;

            // Played on the warrior, the CEF_Worker filter blocks the effect and WorkDrive stays
            // 0. The play still uses up the limit, so the worker is then refused with PlayLimit.
            card.Play(warrior, null, p1);
            Assert.Equal(0f, CardWorld.Data(warrior, "WorkDrive"));
            Assert.Equal(CanPlayResult.CPR_PlayLimit, card.CanPlay(worker, false, null, true, p1));

            // PlayLimit 0 lifts the limit, and the Cooldown:2 tag starts a two-turn cooldown with
            // each play.
            card.PlayLimit = 0;
            card.CardTags.AddTag("Cooldown:2");
            card.Play(worker, null, p1);
            Assert.Equal(2f, CardWorld.Data(worker, "WorkDrive"));
            // The cooldown sits on the entity played on: the worker is refused, while the warrior
            // can still be played on.
            Assert.Equal(CanPlayResult.CPR_Cooldown, card.CanPlay(worker, false, null, true, p1));
            Assert.Equal(CanPlayResult.CPR_CanPlay, card.CanPlay(warrior, false, null, true, p1));
            // Two turns later the worker's remaining cooldown is 0.
            game.TurnCount += 2;
            Assert.Equal(0, card.CheckCooldown(worker));
        }

        [Fact]
        public void ChoiceEffectsSpawnAnEntityAndAddACardToADeck()
        {
            AGame game = CardWorld.Create(1, 1);
            APlayer p1 = game.GetPlayer(1);
            ALocation home = CardWorld.Location(5, 5);
            // B_HOMELAND is created as a tile entity, which the spawn's ENTTYPE target below finds
            // by type.
            AEntity homeland = AEntity.CreateEntity(null, "B_HOMELAND", home, 1, false);
            Assert.IsType<AEntityTile>(homeland);

            // A spawn at every homeland of the player, owned by the player
            ACard levy = new ACard();
            levy.ID = "TEST-LEVY";
            levy.Choices.Add(new ACardChoice());
            levy.Choices[0].Effects.Add(new ACardEffect { EffectType = CardEffectType.CE_SpawnEntity, Payload = "U_WARRIOR,U_WARRIOR", Target = "ENTTYPE,B_HOMELAND", Hidden = true });
            levy.Play(null, null, p1);
            AEntity spawned = home.Entities.Find(e => e.TypeID == "U_WARRIOR");
            // The spawned warrior sits on the homeland's tile, is owned by player 1, and is listed
            // among p1's entities.
            Assert.NotNull(spawned);
            Assert.Equal(1, spawned.PlayerNum);
            Assert.Contains(spawned, p1.Entities);

            ACard adder = new ACard();
            adder.ID = "TEST-ADDER";
            adder.Choices.Add(new ACardChoice());
            adder.Choices[0].Effects.Add(new ACardEffect { EffectType = CardEffectType.CE_AddCard, Payload = "EVENTS-FESTIVAL", Target = "DECK,TECHAGE1" });
            adder.Play(null, null, p1);
            // Even after two plays, player 1's current TECHAGE1 deck holds a single FESTIVAL.
            adder.Play(null, null, p1);
            ADeck techDeck = ADeckManager.Instance.GetDeckAuto("TECHAGE1", 1);
            Assert.Single(techDeck.FindCards("EVENTS-FESTIVAL", DeckZone.DZ_Current));
        }

        [Fact]
        public void UnitMovesRefillAtTurnStartAndAStackMovesAtItsSlowest()
        {
            AGame game = CardWorld.Create(1, 1);
            ALocation loc = CardWorld.Location(2, 2);
            AEntityCharacter a = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", loc, 1, false);
            AEntityCharacter b = (AEntityCharacter)AEntity.CreateEntity(null, "U_SETTLER", loc, 1, false);
            // Only a's movement is lowered to 0.5.
            CardWorld.Set(a, "StatMovement", 0.5f);

            List<AEntityCharacter> army = a.GetArmyUnits(false, false);
            Assert.Equal(2, army.Count);
            // A stack moves only as far as its slowest member, so the army's available moves are
            // a's 0.5.
            Assert.Equal(0.5f, AEntityCharacter.GetStackAvailMoves(army));
            // The maximum a unit refills to is 2.
            Assert.Equal(2f, a.GetMoveStatMax());
            Assert.True(b.IsArmyIdle());
            b.SetMultiTurnMoveTarget(new ATileCoord(7, 7), false);
            Assert.True(b.CanContinueMultiTurnMove());

            // The turn-start phase refills a's moves to that maximum of 2.
            a.DoPhaseUpdate(GamePhase.cPhaseTurnStart, true);
            Assert.Equal(2f, a.GetMoveStat());
            // Resetting the group's pending destination and multi-turn move also clears b's
            // target, even though only a is passed as the unit.
            AEntityCharacter.ResetGroupPendingDestinationAndMTM(army, a);
            Assert.False(b.CanContinueMultiTurnMove());
        }
    }
}
