/*
 * Checks single combat rules by fighting one attacker against one defender on fixed seeds through
 * ACombatManager.ResolveCombat and reading the attacker's first strike from the capture. The
 * helpers heal both units before every combat, so comparisons between stat setups are not skewed
 * by earlier damage. Most tests compare damage summed over seeds 1 to 10 before and after one
 * change, such as a stat, terrain, fortification or buff, and then inspect one capture for what it
 * records. The last two tests cover how beaten or non-fighting units are handled, through
 * PrepPendingCombat and the attacking-unit filter.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Combat
{
    /// <summary>
    /// The rules a combat rests on: losses follow the units' stats, combat modifiers and buffs
    /// change them, beaten units retreat or die, and the capture records what happened.
    /// </summary>
    public class CombatRuleTests
    {
        // One combat of a lone attacker on a lone defender with a fixed seed; returns the defender's
        // health lost in the first strike the attacker made
        private static float FirstStrikeDamage(AEntityCharacter attacker, AEntityCharacter defender, int seed, out ACombatCapture capture)
        {
            // Healing first makes every call independent, since the same two units are fought
            // again and again within one test.
            CombatWorld.Heal(attacker, defender);
            capture = new ACombatCapture();
            ACombatManager.Instance.ResolveCombat(attacker.CurrentLoc, defender.CurrentLoc, CombatWorld.Army(attacker), CombatWorld.Army(defender), seed, capture);
            string attackerID = ACombatCapture.GetUnitProxyID(attacker);
            // Only round 0 is searched, and the first event sourced by the attacker's proxy ID
            // counts; if the attacker struck nothing in that round the result is 0.
            foreach (ACombatCaptureEvent evt in capture.Rounds[0].Events)
            {
                if (evt.EventSourceID == attackerID)
                {
                    return evt.GetParam(ACombatCapture.cParamHealthDamage);
                }
            }
            return 0f;
        }

        // The first-strike damage summed over ten seeds
        private static float TotalFirstStrikeDamage(AEntityCharacter attacker, AEntityCharacter defender)
        {
            float total = 0f;
            // Ten seeds smooth out the random rolls, so a change in stats shows up in the total
            // even when one seed happens to roll against it.
            for (int seed = 1; seed <= 10; ++seed)
            {
                total += FirstStrikeDamage(attacker, defender, seed, out ACombatCapture capture);
            }
            return total;
        }

        [Fact]
        public void LossesFollowAttackDefenseTerrainAndTactics()
        {
            CombatWorld.Build();
            ALocation from = CombatWorld.Location(0, 0);
            ALocation plain = CombatWorld.Location(1, 0);
            ALocation hills = CombatWorld.Location(0, 1, "TerrainTypeHills");
            AEntityCharacter weak = CombatWorld.Unit(from, 1, "U_WARRIOR", 20, 5, 4, 4);
            // The same as the weak unit except attack 8 instead of 4, so any difference in damage
            // comes from attack alone.
            AEntityCharacter strong = CombatWorld.Unit(from, 1, "U_SWORDSMAN", 20, 5, 8, 4);
            AEntityCharacter defender = CombatWorld.Unit(plain, 2, "U_WARRIOR", 20, 5, 6, 4);
            // Hills for this defender are given through the optional terrain type argument of
            // Location; every other location stays grassland.
            AEntityCharacter hillDefender = CombatWorld.Unit(hills, 2, "U_WARRIOR", 20, 5, 6, 4);

            float weakDamage = TotalFirstStrikeDamage(weak, defender);
            float strongDamage = TotalFirstStrikeDamage(strong, defender);
            Assert.True(weakDamage > 0f);
            Assert.True(strongDamage > weakDamage);
            // A single capture on seed 5 is taken only to read one strike's health and command
            // damage.
            FirstStrikeDamage(strong, defender, 5, out ACombatCapture strongCapture);
            // Command is lost at half the health damage
            ACombatCaptureEvent strike = strongCapture.Rounds[0].Events.Find(e => e.EventSourceID == ACombatCapture.GetUnitProxyID(strong));
            // The two values are compared to three decimal places, which allows for float rounding
            // in the product.
            Assert.Equal(strike.GetParam(ACombatCapture.cParamHealthDamage) * ACombatManager.cCommandDamageFactor, strike.GetParam(ACombatCapture.cParamOrgDamage), 3);

            // Hills give the defender +50% defense
            Assert.True(TotalFirstStrikeDamage(strong, hillDefender) < strongDamage);

            // Tactics above the enemy's add to the damage dealt
            strong.GetComponent<AGameData>().SetBaseValue(ACombatManager.cStatTactics, 10f);
            Assert.True(TotalFirstStrikeDamage(strong, defender) > strongDamage);
        }

        [Fact]
        public void FortifyModifierStrengthensTheDefenderAndIsNotedInTheCapture()
        {
            CombatWorld.Build();
            APlayer defenderPlayer = AGame.Instance.GetPlayer(2);
            // The fortify factor is a game value of the defending player, not of the unit; the
            // unit only carries the fortified flag set below.
            CombatWorld.SetGameValue(defenderPlayer, APlayer.cGameValueFortifyDefenseFactor, 2f);
            ALocation from = CombatWorld.Location(0, 0);
            ALocation target = CombatWorld.Location(1, 0);
            AEntityCharacter attacker = CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6);
            AEntityCharacter defender = CombatWorld.Unit(target, 2, "U_WARRIOR", 20, 5, 6, 4);

            float plainDamage = TotalFirstStrikeDamage(attacker, defender);
            // The flag is stored as 1 in the defender's game data; before this line the same
            // defender fought unfortified.
            defender.GetComponent<AGameData>().SetBaseValue(ACombatManager.cDataIsFortified, 1f);
            Assert.True(TotalFirstStrikeDamage(attacker, defender) < plainDamage);
            FirstStrikeDamage(attacker, defender, 9, out ACombatCapture capture);

            ACombatProxyStaticData staticData = capture.GetUnitStaticData(ACombatCapture.GetUnitProxyID(defender));
            // Picks the defender's modifier on the defense stat from the static data recorded for
            // its proxy.
            ACombatModifierProxy fortify = staticData.Modifiers.Find(m => m.ModStat == ACombatManager.cModStatDefense);
            Assert.Equal(2f, fortify.ModVal);
            // The modifier's event dictionary has an entry for round 1, so the capture notes when
            // the modifier applied.
            Assert.True(fortify.RoundEventDictionary.ContainsKey(1));

            // The same factor does nothing for the attacker's side (it is a defender's modifier)
            CombatWorld.SetGameValue(defenderPlayer, APlayer.cGameValueFortifyDefenseFactor, 1f);
            Assert.Equal(plainDamage, TotalFirstStrikeDamage(attacker, defender), 3);
        }

        [Fact]
        public void BuffsOnCombatStatsCountInCombatAndAreRecorded()
        {
            CombatWorld.Build();
            ALocation from = CombatWorld.Location(0, 0);
            ALocation target = CombatWorld.Location(1, 0);
            AEntityCharacter attacker = CombatWorld.Unit(from, 1, "U_WARRIOR", 20, 5, 6, 4);
            AEntityCharacter defender = CombatWorld.Unit(target, 2, "U_WARRIOR", 20, 5, 6, 4);

            float plainDamage = TotalFirstStrikeDamage(attacker, defender);
            // An additive buff of 4 on attack, applied on top of the base attack of 6.
            ABuff buff = ABuff.Create("BUFF_BATTLECRY", ACombatManager.cStatAttack, 4f, GameDataModifierType.GDMT_Add);
            buff.DisplayName = "Battle cry";
            attacker.GetComponent<AGameData>().AddBuff(buff);
            Assert.True(TotalFirstStrikeDamage(attacker, defender) > plainDamage);
            FirstStrikeDamage(attacker, defender, 3, out ACombatCapture capture);
            ACombatProxyStaticData staticData = capture.GetUnitStaticData(ACombatCapture.GetUnitProxyID(attacker));
            Assert.Single(staticData.Buffs);
            Assert.Equal("BUFF_BATTLECRY", staticData.Buffs[0].BuffID);
            // The round 0 proxy shows attack 10, which is base 6 plus the buff's 4, so buffed
            // values are what the combat uses.
            Assert.Equal(10f, capture.Rounds[0].GetProxy(attacker).GetData(ACombatManager.cStatAttack, 0f));
        }

        [Fact]
        public void BeatenDefendersRetreatToAFreeTileOrDie()
        {
            // No free tile beside the lost one: the beaten defender dies
            AGame game = CombatWorld.Build();
            ALocation from = CombatWorld.Location(0, 0);
            ALocation target = CombatWorld.Location(1, 0);
            // Attack and defense of 1 against two swordsmen make the defender lose; health 40
            // keeps it alive long enough to be beaten rather than killed outright.
            AEntityCharacter trapped = CombatWorld.Unit(target, 2, "U_WARRIOR", 40, 5, 1, 1);
            List<AEntityCharacter> army = CombatWorld.Army(CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6), CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6));
            // Only (0,0), held by the attackers, and (1,0) are registered beside this target, so
            // the beaten unit has nowhere to go.
            game.PrepPendingCombat(army, from, target, false, false);
            Assert.True(trapped.IsRemoved);
            Assert.Null(trapped.CurrentLoc);
            // Death clears the unit from its location as well as setting IsRemoved and nulling
            // CurrentLoc.
            Assert.DoesNotContain(trapped, target.Entities);

            // A free tile beside it: the routed unit and the worker withdraw to it
            game = CombatWorld.Build();
            from = CombatWorld.Location(0, 0);
            target = CombatWorld.Location(1, 0);
            // (2,0) is the only registered empty neighbour of the target, so a retreat has to end
            // there.
            ALocation free = CombatWorld.Location(2, 0);
            AEntityCharacter routed = CombatWorld.Unit(target, 2, "U_WARRIOR", 40, 5, 1, 1);
            AEntityCharacter worker = CombatWorld.Unit(target, 2, "U_WORKER", 10, 0, 0, 0);
            // The worker has zero combat stats and the non-combatant tag, yet it still withdraws
            // with the routed unit.
            worker.TagDict.AddTag(ACombatManager.cTagNonCombatant);
            army = CombatWorld.Army(CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6), CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6));
            CombatWorld.SetGameValue(game.GetPlayer(1), APlayer.cGameValCombatXPWinner, 2f);

            game.PrepPendingCombat(army, from, target, false, false);
            Assert.Equal(1, ACombatManager.Instance.StoredCombats[0].WinningPlayer);
            Assert.False(routed.IsUnbroken());
            Assert.True(routed.IsAlive());
            Assert.Same(free, routed.CurrentLoc);
            Assert.Same(free, worker.CurrentLoc);
            // Without advancing the winners stay where they were, with the winner's combat XP
            Assert.Same(from, army[0].CurrentLoc);
            // Every unit starts with 0 combat XP from Unit, so the 2 is exactly the winner's award
            // set above.
            Assert.Equal(2f, army[0].GetComponent<AGameData>().GetFloatValue(AEntityCharacter.cStatCombatXP));
        }

        [Fact]
        public void NonCombatantsAndBrokenUnitsDoNotAttack()
        {
            CombatWorld.Build();
            ALocation from = CombatWorld.Location(0, 0);
            ALocation target = CombatWorld.Location(1, 0);
            AEntityCharacter fighter = CombatWorld.Unit(from, 1, "U_WARRIOR", 20, 5, 6, 4);
            // Command 0 makes this unit start the combat already broken.
            AEntityCharacter broken = CombatWorld.Unit(from, 1, "U_WARRIOR", 20, 0, 6, 4);
            AEntityCharacter settler = CombatWorld.Unit(from, 1, "U_SETTLER", 10, 0, 0, 0);
            settler.TagDict.AddTag(ACombatManager.cTagNonCombatant);
            CombatWorld.Unit(target, 2, "U_WARRIOR", 20, 5, 6, 4);

            List<AEntityCharacter> army = CombatWorld.Army(settler, fighter, broken);
            // The list is filtered in place: the settler and the broken unit are removed and only
            // the fighter remains, which the next assertion checks on the same list.
            ACombatManager.DetermineAttackingArmyUnits(army, target, false, out bool isAirAttack, out ALocation useLoc);
            Assert.Equal(CombatWorld.Army(fighter), army);
            Assert.False(isAirAttack);
            // A land attack keeps the army's own location as the location to attack from.
            Assert.Same(from, useLoc);

            // An army of only non-combatants never starts a combat
            Assert.False(ACombatManager.CheckMoveForCombat(CombatWorld.Army(settler), target));
            // Build cleared the stored combats, so an empty list shows that nothing was fought.
            Assert.Empty(ACombatManager.Instance.StoredCombats);
        }
    }
}
