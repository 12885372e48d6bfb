/*
 * Exercises the combat jobs end to end on the small world that CombatWorld builds, where every
 * test calls Build first so it gets fresh managers and players 1 and 2 at war. The odds preview
 * goes through AGame's cached simulation, and the attacks go through the command manager's move
 * order. They are then read back from ACombatManager.Instance.StoredCombats or from the map, so
 * each check sees the state that a full command run leaves behind. The determinism test calls
 * ResolveCombat directly with explicit seeds and compares event logs and final health between
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Combat
{
    /// <summary>
    /// The combat jobs as a player meets them: the odds of an attack, the attack itself (an army
    /// moved onto an enemy army or city), and the same seed giving the same battle.
    /// </summary>
    public class CombatJobTests
    {
        [Fact]
        public void ArmyMovedOntoEnemyArmyShowsOddsThenFightsAndTheWinnerTakesTheTile()
        {
            // Build has to come before any Location or Unit call, because those register with the
            // map controller and read the game instance that it creates.
            AGame game = CombatWorld.Build();
            ALocation from = CombatWorld.Location(0, 0);
            ALocation target = CombatWorld.Location(1, 0);
            // Three attackers against one defender, so the first round's proxy list below holds
            // four entries, one for each unit on either side.
            List<AEntityCharacter> army = CombatWorld.Army(
                CombatWorld.Unit(from, 1, "U_WARRIOR", 20, 5, 6, 4),
                CombatWorld.Unit(from, 1, "U_WARRIOR", 20, 5, 6, 4),
                CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6));
            AEntityCharacter defender = CombatWorld.Unit(target, 2, "U_WARRIOR", 20, 5, 6, 4);

            // Odds preview: simulated on the simulation seeds, nothing changes on the map
            ACombatSimulation simulation = game.GetOrUpdateCachedCombatSimulation(from, target, army, game.CombatSimIterationsTooltip);
            string key = ACombatSimulationResult.GetResultKey(target);
            // One result per iteration proves the preview really ran the full tooltip count rather
            // than stopping early.
            Assert.Equal(game.CombatSimIterationsTooltip, simulation.Results[key].Count);
            Assert.True(ACombatSimulationResult.GetAttackerWinChance(simulation, key) > 0.9f);
            // Health is still the full 20, yet GetHealthFrac(true) reports less than 1, so the
            // true argument yields a fraction that differs from the stored health while the map
            // stays untouched.
            Assert.Equal(20f, CombatWorld.Health(defender));
            Assert.True(defender.GetHealthFrac(true) < 1f);
            // A second request with the same source, target, army and iteration count returns the
            // same object, so the preview is served from the cache and not re-simulated.
            Assert.Same(simulation, game.GetOrUpdateCachedCombatSimulation(from, target, army, game.CombatSimIterationsTooltip));

            // The move onto the enemy is an attack, fought round by round
            CombatWorld.Move(army, target);
            // The move stores the fought combat, and index 0 is this one because Build started the
            // manager with an empty list.
            ACombatCapture capture = ACombatManager.Instance.StoredCombats[0];
            Assert.Equal(1, capture.WinningPlayer);
            Assert.Equal(2, capture.DefenderPlayer);
            Assert.True(capture.Rounds.Count >= 1);
            // Three attackers plus the lone defender give four proxies in round 0.
            Assert.Equal(4, capture.Rounds[0].Proxies.Count);
            ACombatCaptureEvent first = capture.Rounds[0].Events[0];
            Assert.Equal(ACombatCaptureEventType.CCE_Attack, first.EventType);
            Assert.True(first.GetParam(ACombatCapture.cParamHealthDamage) > 0f);
            // The defender is no longer unbroken after losing, which is why it leaves the tile
            // instead of holding it.
            Assert.False(defender.IsUnbroken());

            // The beaten defender is gone from the tile (retreated or dead) and the winners stand on it
            Assert.True(defender == null || defender.CurrentLoc != target);
            foreach (AEntityCharacter unit in army)
            {
                Assert.Same(target, unit.CurrentLoc);
            }
        }

        [Fact]
        public void AttackOnAnEnemyCityTakesIt()
        {
            AGame game = CombatWorld.Build();
            // The game's UI manager, through which the loser's game over opens its result dialog
            GameObject ui = new GameObject("UIManager");
            ui.SetActive(false);
            AUIManager.Instance = ui.AddComponent<AUIManager>();
            ALocation from = CombatWorld.Location(0, 0);
            ALocation cityLoc = CombatWorld.Location(1, 0);
            // Ownership is set both on the location and on the city tile, so the capture can be
            // checked on the location and on the ACity component separately.
            cityLoc.PlayerNum = 2;
            GameObject cityObj = new GameObject("B_CITY");
            AEntityTile cityTile = cityObj.AddComponent<AEntityTile>();
            cityObj.AddComponent<ACity>();
            cityTile.TypeID = "B_CITY";
            cityTile.PlayerNum = 2;
            cityLoc.Entities.Add(cityTile);
            cityTile.CurrentLoc = cityLoc;
            // A garrison of health 15 against two swordsmen of health 30, so the attackers are
            // expected to win and walk in.
            AEntityCharacter garrison = CombatWorld.Unit(cityLoc, 2, "U_ARCHER", 15, 6, 5, 3);
            List<AEntityCharacter> army = CombatWorld.Army(
                CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6),
                CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6));

            CombatWorld.Move(army, cityLoc);

            Assert.Equal(1, ACombatManager.Instance.StoredCombats[0].WinningPlayer);
            // The location and the ACity component both switch to player 1, which shows the
            // capture rewrites ownership in two places.
            Assert.Equal(1, cityLoc.PlayerNum);
            Assert.Equal(1, cityObj.GetComponent<ACity>().PlayerNum);
            Assert.Same(cityLoc, army[0].CurrentLoc);
            Assert.True(garrison == null || garrison.CurrentLoc != cityLoc);
        }

        [Fact]
        public void ATownTakenWithItsCityPaysItsLoot()
        {
            AGame game = CombatWorld.Build();
            APlayer attacker = game.GetPlayer(1);
            GameObject ui = new GameObject("UIManager");
            ui.SetActive(false);
            AUIManager.Instance = ui.AddComponent<AUIManager>();
            // Loot values go through SetGameValue, which maps them to the player's internal game
            // value names.
            CombatWorld.SetGameValue(attacker, APlayer.cGameValTownLootPerTownLevel, 5f);
            CombatWorld.SetGameValue(attacker, APlayer.cGameValTownLootPerRegionSize, 1f);
            ALocation from = CombatWorld.Location(0, 0);
            ALocation cityLoc = CombatWorld.Location(1, 0);
            cityLoc.PlayerNum = 2;
            AEntityTile cityTile = new GameObject("B_CITY").AddComponent<AEntityTile>();
            ACity city = cityTile.gameObject.AddComponent<ACity>();
            cityTile.TypeID = "B_CITY";
            cityTile.PlayerNum = 2;
            // The city tile is its own city center, and the town tile below points at it, which
            // places both tiles in one region.
            cityTile.CityCenter = cityTile;
            cityLoc.Entities.Add(cityTile);
            cityTile.CurrentLoc = cityLoc;
            // A town of the region two tiles away: its tile, the town building and its level 2 specialization
            ALocation townLoc = CombatWorld.Location(3, 0);
            AEntityTile townTile = new GameObject("TILE_EMPTY").AddComponent<AEntityTile>();
            townTile.CityCenter = cityTile;
            townTile.CurrentLoc = townLoc;
            townLoc.Entities.Add(townTile);
            AEntityBuilding townBuilding = new GameObject("B_TOWN").AddComponent<AEntityBuilding>();
            townBuilding.CurrentLoc = townLoc;
            townLoc.Entities.Add(townBuilding);
            AEntityBuilding spec = new GameObject("B_TOWNSPEC_MARKET").AddComponent<AEntityBuilding>();
            spec.TagDict.AddTag(ATown.cTagTownSpecialization);
            // The specialization's level is stored in its own AGameData as 2; with 5 coin per
            // level it contributes 10.
            spec.gameObject.AddComponent<AGameData>().SetBaseValue(ATown.cSpecLevel, 2f);
            spec.CurrentLoc = townLoc;
            townLoc.Entities.Add(spec);
            city.AddLinkedTown(townBuilding.gameObject.AddComponent<ATown>());
            // Two controlled tiles, the city and the town, make a region size of 2; at 1 coin per
            // tile that adds 2.
            city.GetControlledLocations().Add(cityLoc.TileCoord);
            city.GetControlledLocations().Add(townLoc.TileCoord);
            List<AEntityCharacter> army = CombatWorld.Army(
                CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6),
                CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6));

            CombatWorld.Move(army, cityLoc);

            // 5 coin for each level of the specialization, 1 for each of the region's 2 tiles
            Assert.Equal(1, city.PlayerNum);
            // The attacker's coin is never set earlier in this test, so the full 12 comes from the
            // loot: 5 × 2 levels + 1 × 2 tiles.
            Assert.Equal(12f, attacker.GetComponent<AGameData>().GetFloatValue(APlayer.cResCoin));
        }

        [Fact]
        public void TheSameSeedGivesTheSameCombat()
        {
            CombatWorld.Build();
            ALocation from = CombatWorld.Location(0, 0);
            ALocation target = CombatWorld.Location(1, 0);
            AEntityCharacter a1 = CombatWorld.Unit(from, 1, "U_WARRIOR", 20, 5, 6, 4);
            // The archer's extra argument is a target priority of 2 where the others have 1, so
            // the two attackers are not interchangeable in the logged events.
            AEntityCharacter a2 = CombatWorld.Unit(from, 1, "U_ARCHER", 15, 6, 5, 3, 2);
            AEntityCharacter d1 = CombatWorld.Unit(target, 2, "U_WARRIOR", 20, 5, 6, 4);
            AEntityCharacter d2 = CombatWorld.Unit(target, 2, "U_WARRIOR", 20, 5, 6, 4);
            List<AEntityCharacter> attackers = CombatWorld.Army(a1, a2);
            List<AEntityCharacter> defenders = CombatWorld.Army(d1, d2);

            // Each run heals all four units first, so it starts from identical full health and
            // depends only on the seed; the log falls back to the event type name when an event
            // has no message.
            List<string> Fight(int seed)
            {
                CombatWorld.Heal(a1, a2, d1, d2);
                ACombatCapture capture = new ACombatCapture();
                ACombatManager.Instance.ResolveCombat(from, target, attackers, defenders, seed, capture);
                List<string> log = new List<string>();
                foreach (ACombatCaptureRound round in capture.Rounds)
                {
                    foreach (ACombatCaptureEvent evt in round.Events)
                    {
                        log.Add(evt.LogMessage ?? evt.EventType.ToString());
                    }
                }
                // Final health of all four units is appended, so two runs match only if both their
                // events and their outcome agree.
                log.Add(CombatWorld.Health(a1) + "/" + CombatWorld.Health(a2) + "/" + CombatWorld.Health(d1) + "/" + CombatWorld.Health(d2));
                return log;
            }

            List<string> firstRun = Fight(77);
            Assert.Equal(firstRun, Fight(77));
            // Seed 78 has to give a different log from 77; otherwise the equality above would
            // prove nothing about the seed being used.
            Assert.NotEqual(firstRun, Fight(78));

            // The odds preview runs on the stored simulation seeds: the same seeds, the same odds
            ACombatManager.Instance.SafeSetupCombatSimulationSeeds();
            // Copies the seed list before the second setup call, so the comparison below cannot
            // pass merely by comparing a list with itself.
            List<int> seeds = new List<int>(ACombatManager.Instance.CombatSimulationSeeds);
            ACombatManager.Instance.SafeSetupCombatSimulationSeeds();
            Assert.Equal(seeds, ACombatManager.Instance.CombatSimulationSeeds);
            // Units are healed again because the Fight calls above left them damaged, and both
            // simulations have to start from the same state.
            CombatWorld.Heal(a1, a2, d1, d2);
            ACombatSimulation sim1 = AGame.Instance.RunCombatSimulation(from, target, attackers, 10);
            ACombatSimulation sim2 = AGame.Instance.RunCombatSimulation(from, target, attackers, 10);
            string key = ACombatSimulationResult.GetResultKey(target);
            // Results are compared one by one in order, since the i-th iteration of each
            // simulation uses the same stored seed.
            for (int i = 0; i < 10; ++i)
            {
                Assert.Equal(sim1.Results[key][i].DefenderHealthLost, sim2.Results[key][i].DefenderHealthLost);
                Assert.Equal(sim1.Results[key][i].AttackerWon, sim2.Results[key][i].AttackerWon);
            }
        }
    }
}
