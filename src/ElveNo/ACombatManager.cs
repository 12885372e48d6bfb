using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Runs combats between armies; keeps the combat simulation seeds and captures.
    ///
    /// A combat is fought in rounds (at most cMaxCombatRounds). Each round every unit that can
    /// still fight (health and command above zero) strikes once, in initiative order (tactics plus
    /// a roll). A strike picks the enemy with the highest target priority and deals health damage
    /// from the striker's attack against the target's defense, scaled by the striker's
    /// effectiveness (its health fraction, never below the minimum game value), a 3d6 roll and the
    /// side's tactics modifier; the target loses command at cCommandDamageFactor of that. A unit at
    /// zero health is dead, at zero command it is routed and leaves the fight. The side left with
    /// units that can fight wins; if both still stand after the last round the defender holds.
    /// </summary>
    public class ACombatManager : MonoBehaviour
    {
        public static string cTagNonCombatant = "NonCombatant";
        public static ACombatManager Instance;
        public static string cStatTactics = "StatTactics";
        public static string cTagActInNavalBombardRound = "ActInNavalBombardRound";

        public static string cStatAttack = "StatAttack";
        public static string cStatDefense = "StatDefense";
        // ACombatModifier.ModStat values
        public static string cModStatAttack = "Atk";
        public static string cModStatDefense = "Def";
        // Set by the fortify unit action
        public static string cDataIsFortified = "IsFortified";
        // Terrain data value: added to the defender's defense multiplier (0.25 = +25%)
        public static string cTerrainDataDefenseBonus = "CombatDefenseBonus";
        public static float cRiverCrossingDefenseBonus = 0.25f;
        // Damage multiplier per point of tactics above the other side's
        public static float cTacticsModifierPerPoint = 0.05f;
        public static float cCommandDamageFactor = 0.5f;
        public static int cMaxCombatRounds = 5;
        public static int cCombatSimulationSeedCount = 20;
        public static int cMaxStoredCombats = 20;
        // Average of a 3d6 roll: a roll of 10.5 deals the plain damage
        public static float cAverageDiceRoll = 10.5f;

        public int NextCombatID;
        public List<ACombatCapture> StoredCombats = new List<ACombatCapture>();

        // Seeds for the combat simulations (odds preview, AI); drawn once from the game's random
        // state so the preview of one attack stays the same until the armies change.
        public List<int> CombatSimulationSeeds = new List<int>();

        public void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Moves the units tagged NonCombatant from units into nonCombatants (appended); units keeps
        /// the combatants in order.
        /// </summary>
        public static void ExtractNonCombatUnits(List<AEntityCharacter> units, List<AEntityCharacter> nonCombatants)
        {
            int keep = 0;
            for (int i = 0; i < units.Count; ++i)
            {
                AEntityCharacter unit = units[i];
                if (unit != null && unit.HasTag(cTagNonCombatant))
                {
                    nonCombatants.Add(unit);
                }
                else
                {
                    units[keep] = unit;
                    ++keep;
                }
            }
            units.RemoveRange(keep, units.Count - keep);
        }

        /// <summary>
        /// Draws the simulation seeds from the game's random state, once; seeds already present
        /// (a loaded game) are kept.
        /// </summary>
        public void SafeSetupCombatSimulationSeeds()
        {
            while (CombatSimulationSeeds.Count < cCombatSimulationSeedCount)
            {
                CombatSimulationSeeds.Add(UnityEngine.Random.Range(1, int.MaxValue));
            }
        }

        public int GetCombatSimulationSeed(int simulationIndex)
        {
            SafeSetupCombatSimulationSeeds();
            return CombatSimulationSeeds[simulationIndex % CombatSimulationSeeds.Count];
        }

        /// <summary>
        /// Trims an army to the units that take part in an attack on targetLoc: dead and routed
        /// units and non-combatants stay behind; water units stay behind from a land target unless
        /// naval bombardment is allowed and they act in the bombard round. isAirAttack is true when
        /// every remaining unit is on the air layer; useLoc is where the attack comes from.
        /// </summary>
        public static void DetermineAttackingArmyUnits(List<AEntityCharacter> tempCombatSimUseArmy, ALocation targetLoc, bool allowNavalBombardment, out bool isAirAttack, out ALocation useLoc)
        {
            isAirAttack = false;
            useLoc = null;

            List<AEntityCharacter> nonCombatants = new List<AEntityCharacter>();
            ExtractNonCombatUnits(tempCombatSimUseArmy, nonCombatants);

            bool targetIsWater = false;
            if (targetLoc != null && tempCombatSimUseArmy.Count > 0)
            {
                targetLoc.GetMoveTypes(tempCombatSimUseArmy[0].PlayerNum, out MovementType mt1, out MovementType mt2);
                targetIsWater = (mt1 == MovementType.MT_Water || mt1 == MovementType.MT_ShallowWater);
            }

            for (int i = tempCombatSimUseArmy.Count - 1; i >= 0; --i)
            {
                AEntityCharacter unit = tempCombatSimUseArmy[i];
                AGameData data = unit.GetComponent<AGameData>();
                if (data == null || !CanFight(data))
                {
                    tempCombatSimUseArmy.RemoveAt(i);
                    continue;
                }

                bool isWaterUnit = (unit.MoveType == MovementType.MT_Water || unit.MoveType == MovementType.MT_ShallowWater);
                if (isWaterUnit && !targetIsWater && targetLoc != null)
                {
                    if (!allowNavalBombardment || !unit.HasTag(cTagActInNavalBombardRound))
                    {
                        tempCombatSimUseArmy.RemoveAt(i);
                    }
                }
            }

            if (tempCombatSimUseArmy.Count > 0)
            {
                useLoc = tempCombatSimUseArmy[0].CurrentLoc;
                isAirAttack = true;
                foreach (AEntityCharacter unit in tempCombatSimUseArmy)
                {
                    if (unit.UnitLayer != AGame.cUnitLayerAir)
                    {
                        isAirAttack = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The units at targetLoc that defend against attackerPlayer: units of every other player
        /// on the attacked layer that can still fight. Non-combatants go to nonCombatants.
        /// </summary>
        public static void DetermineDefendingUnits(ALocation targetLoc, int attackerPlayer, int unitLayer, List<AEntityCharacter> defenders, List<AEntityCharacter> nonCombatants)
        {
            defenders.Clear();
            foreach (AEntityCharacter unit in targetLoc.GetEntitiesWithComponent<AEntityCharacter>())
            {
                if (unit == null || unit.IsRemoved || unit.PlayerNum == attackerPlayer)
                {
                    continue;
                }
                if (unitLayer != AGame.cUnitLayerAll && unit.UnitLayer != unitLayer)
                {
                    continue;
                }
                AGameData data = unit.GetComponent<AGameData>();
                if (unit.HasTag(cTagNonCombatant))
                {
                    nonCombatants.Add(unit);
                }
                else if (data != null && CanFight(data))
                {
                    defenders.Add(unit);
                }
            }
        }

        /// <summary>
        /// The pending-combat path of a move: when the army's move onto toLoc is an attack (toLoc
        /// holds units of a player the army's player is hostile to, or a hostile player's city),
        /// the combat is queued and fought at once, and true is returned: the army then moves only
        /// as the combat's outcome (the winner advances). An army of non-combatants never attacks.
        /// </summary>
        public static bool CheckMoveForCombat(List<AEntityCharacter> army, ALocation toLoc)
        {
            if (army == null || army.Count == 0 || toLoc == null || army[0] == null || army[0].CurrentLoc == toLoc)
            {
                return false;
            }
            if (AEntityCharacter.HasOnlyNonCombatants(army, false))
            {
                return false;
            }
            int playerNum = army[0].PlayerNum;
            APlayer player = AGame.Instance.GetPlayer(playerNum);
            bool isAttack = false;
            foreach (AEntityCharacter unit in toLoc.GetEntitiesWithComponent<AEntityCharacter>())
            {
                if (unit != null && !unit.IsRemoved && unit.PlayerNum != playerNum && unit.IsAlive()
                    && (player == null || player.IsHostileTo(unit.PlayerNum, true)))
                {
                    isAttack = true;
                    break;
                }
            }
            AEntityTile tile = toLoc.GetTile();
            if (!isAttack && tile != null && tile.GetComponent<ACity>() != null && toLoc.PlayerNum > 0 && toLoc.PlayerNum != playerNum
                && (player == null || player.IsHostileTo(toLoc.PlayerNum, true)))
            {
                isAttack = true;
            }
            if (!isAttack)
            {
                return false;
            }

            bool isAirAttack = true;
            foreach (AEntityCharacter unit in army)
            {
                if (unit.UnitLayer != AGame.cUnitLayerAir)
                {
                    isAirAttack = false;
                    break;
                }
            }
            AGame.Instance.PrepPendingCombat(army, army[0].CurrentLoc, toLoc, true, isAirAttack);
            return true;
        }

        public static bool CanFight(AGameData data)
        {
            return data.GetFloatValue(AEntityCharacter.cStatHealth) > 0f && data.GetFloatValue(AEntityCharacter.cStatCommand) > 0f;
        }

        /// <summary>
        /// Records the static facts of a combat (players, terrain, river and fortification bonus,
        /// tactics) in a new capture. The capture gets its ID when it is stored.
        /// </summary>
        public ACombatCapture CreateCapture(ALocation attackFromLoc, ALocation targetLoc, List<AEntityCharacter> attackers, List<AEntityCharacter> defenders)
        {
            ACombatCapture capture = new ACombatCapture();
            capture.TileCoord = targetLoc.TileCoord;
            capture.TerrainType = targetLoc.TerrainType;
            capture.TurnNumber = AGame.Instance.TurnCount;

            APlayer attackerPlayer = AGame.Instance.GetPlayer(attackers[0].PlayerNum);
            if (attackerPlayer != null)
            {
                capture.SetPlayer(attackerPlayer, targetLoc, true);
            }
            else
            {
                capture.AttackerPlayer = attackers[0].PlayerNum;
            }

            int defenderPlayerNum = defenders.Count > 0 ? defenders[0].PlayerNum : targetLoc.PlayerNum;
            APlayer defenderPlayer = AGame.Instance.GetPlayer(defenderPlayerNum);
            if (defenderPlayer != null)
            {
                capture.SetPlayer(defenderPlayer, targetLoc, false);
            }
            else
            {
                capture.DefenderPlayer = defenderPlayerNum;
            }

            capture.RiverCrossingBonus = GetRiverCrossingBonus(attackFromLoc, targetLoc);
            capture.FortificationBonus = Mathf.Max(GetFortificationBonus(attackers, false), GetFortificationBonus(defenders, true));
            capture.TacticsValueAttacker = GetSideTactics(attackers);
            capture.TacticsValueDefender = GetSideTactics(defenders);
            capture.TacticsModifierAttacker = GetTacticsModifier(capture.TacticsValueAttacker, capture.TacticsValueDefender);
            capture.TacticsModifierDefender = GetTacticsModifier(capture.TacticsValueDefender, capture.TacticsValueAttacker);
            return capture;
        }

        public static float GetTerrainDefenseBonus(string terrainType)
        {
            if (AMapController.Instance == null || string.IsNullOrEmpty(terrainType))
            {
                return 0f;
            }
            ATerrainType terrain = AMapController.Instance.GetTerrain(terrainType);
            return terrain != null ? terrain.GetData(cTerrainDataDefenseBonus, 0f) : 0f;
        }

        /// <summary>
        /// The defender's bonus when the attack crosses a river edge between the two locations.
        /// </summary>
        public static float GetRiverCrossingBonus(ALocation attackFromLoc, ALocation targetLoc)
        {
            if (attackFromLoc == null || targetLoc == null || attackFromLoc.DistanceTo(targetLoc) != 1)
            {
                return 0f;
            }
            int dir = AMapController.GetDeltaDirection(targetLoc.TileCoord, attackFromLoc.TileCoord);
            if (dir < 0 || !targetLoc.HasRiverEdge(dir))
            {
                return 0f;
            }
            return cRiverCrossingDefenseBonus;
        }

        // Highest fortify factor above 1 among fortified units of a side (as a bonus, 0.25 = +25%)
        private static float GetFortificationBonus(List<AEntityCharacter> units, bool isDefender)
        {
            float best = 0f;
            foreach (AEntityCharacter unit in units)
            {
                AGameData data = unit.GetComponent<AGameData>();
                if (data == null || !data.GetFloatValueAsBool(cDataIsFortified))
                {
                    continue;
                }
                APlayer plr = AGame.Instance.GetPlayer(unit.PlayerNum);
                if (plr != null && plr.TryGetGameValue(isDefender ? APlayer.cGameValueFortifyDefenseFactor : APlayer.cGameValueFortifyAttackFactor, out float factor))
                {
                    best = Mathf.Max(best, factor - 1f);
                }
            }
            return best;
        }

        // The best tactics of a side's units (its leader)
        public static float GetSideTactics(List<AEntityCharacter> units)
        {
            float best = 0f;
            foreach (AEntityCharacter unit in units)
            {
                AGameData data = unit.GetComponent<AGameData>();
                if (data != null)
                {
                    best = Mathf.Max(best, data.GetFloatValue(cStatTactics));
                }
            }
            return best;
        }

        public static float GetTacticsModifier(float ownTactics, float otherTactics)
        {
            return Mathf.Max(0f, ownTactics - otherTactics) * cTacticsModifierPerPoint;
        }

        /// <summary>
        /// Fights one combat between the two armies on their game data, with a random stream from
        /// seed. With a capture, every round and strike is recorded for the viewer. The units'
        /// health and command are changed; the caller applies deaths, retreats and the advance.
        /// </summary>
        public ACombatSimulationResult ResolveCombat(ALocation attackFromLoc, ALocation targetLoc, List<AEntityCharacter> attackers, List<AEntityCharacter> defenders, int seed, ACombatCapture capture)
        {
            System.Random rng = new System.Random(seed);
            ACombatSimulationResult result = new ACombatSimulationResult();
            result.Seed = seed;
            result.AttackerPlayer = attackers.Count > 0 ? attackers[0].PlayerNum : -1;
            result.DefenderPlayer = defenders.Count > 0 ? defenders[0].PlayerNum : targetLoc.PlayerNum;

            float defenseBonus = GetTerrainDefenseBonus(targetLoc.TerrainType) + GetRiverCrossingBonus(attackFromLoc, targetLoc);
            float attackerTactics = GetTacticsModifier(GetSideTactics(attackers), GetSideTactics(defenders));
            float defenderTactics = GetTacticsModifier(GetSideTactics(defenders), GetSideTactics(attackers));
            bool isAmphibious = IsAmphibiousAttack(attackFromLoc, targetLoc, attackers);

            List<ACombatEntity> attackEnts = BuildCombatEntities(attackers);
            List<ACombatEntity> defendEnts = BuildCombatEntities(defenders);
            float attackerHealthStart = GetTotalHealth(attackEnts);
            float defenderHealthStart = GetTotalHealth(defendEnts);

            List<ACombatInitiativeEntry> order = new List<ACombatInitiativeEntry>();
            int round = 0;
            while (round < cMaxCombatRounds && AnyCanFight(attackEnts) && AnyCanFight(defendEnts))
            {
                ++round;
                if (capture != null)
                {
                    capture.StartRoundCapture(attackers, defenders);
                }

                order.Clear();
                AddInitiative(order, attackEnts, rng);
                AddInitiative(order, defendEnts, rng);
                order.Sort((a, b) =>
                {
                    int cmp = b.Initiative.CompareTo(a.Initiative);
                    return cmp != 0 ? cmp : b.Tiebreaker.CompareTo(a.Tiebreaker);
                });

                foreach (ACombatInitiativeEntry entry in order)
                {
                    bool sourceIsAttacker = attackers.Contains(entry.Unit);
                    List<ACombatEntity> ownSide = sourceIsAttacker ? attackEnts : defendEnts;
                    List<ACombatEntity> enemySide = sourceIsAttacker ? defendEnts : attackEnts;
                    ACombatEntity source = ownSide.Find(e => e.Unit == entry.Unit);
                    if (!CanFight(source.DataComponent))
                    {
                        continue;
                    }
                    ACombatEntity target = ChooseTarget(enemySide, rng);
                    if (target == null)
                    {
                        break;
                    }
                    Strike(source, target, sourceIsAttacker, targetLoc, sourceIsAttacker ? attackerTactics : defenderTactics,
                        sourceIsAttacker ? defenseBonus : 0f, isAmphibious, rng, capture);
                }
            }

            bool attackersStand = AnyCanFight(attackEnts);
            bool defendersStand = AnyCanFight(defendEnts);
            result.RoundCount = round;
            result.AttackerWon = attackersStand && !defendersStand;
            result.WinningPlayer = result.AttackerWon ? result.AttackerPlayer : result.DefenderPlayer;
            result.AttackerHealthLost = attackerHealthStart - GetTotalHealth(attackEnts);
            result.DefenderHealthLost = defenderHealthStart - GetTotalHealth(defendEnts);
            result.AttackerStatus = GetStatus(attackEnts);
            result.DefenderStatus = GetStatus(defendEnts);
            return result;
        }

        private static bool IsAmphibiousAttack(ALocation attackFromLoc, ALocation targetLoc, List<AEntityCharacter> attackers)
        {
            if (attackFromLoc == null || attackers.Count == 0)
            {
                return false;
            }
            attackFromLoc.GetMoveTypes(attackers[0].PlayerNum, out MovementType fromType, out MovementType fromType2);
            targetLoc.GetMoveTypes(attackers[0].PlayerNum, out MovementType toType, out MovementType toType2);
            bool fromWater = (fromType == MovementType.MT_Water || fromType == MovementType.MT_ShallowWater);
            return fromWater && toType == MovementType.MT_Land;
        }

        private static List<ACombatEntity> BuildCombatEntities(List<AEntityCharacter> units)
        {
            List<ACombatEntity> ents = new List<ACombatEntity>();
            foreach (AEntityCharacter unit in units)
            {
                unit.SetupCombatModifiers();
                ents.Add(new ACombatEntity(unit, unit.GetComponent<AGameData>(), unit.PlayerNum));
            }
            return ents;
        }

        private static float GetTotalHealth(List<ACombatEntity> ents)
        {
            float total = 0f;
            foreach (ACombatEntity ent in ents)
            {
                total += Mathf.Max(0f, ent.DataComponent.GetFloatValue(AEntityCharacter.cStatHealth));
            }
            return total;
        }

        private static List<AUnitStatus> GetStatus(List<ACombatEntity> ents)
        {
            List<AUnitStatus> statuses = new List<AUnitStatus>();
            foreach (ACombatEntity ent in ents)
            {
                statuses.Add(AUnitStatus.FromCombatData(ent.Unit.TypeID, ent.DataComponent));
            }
            return statuses;
        }

        private static bool AnyCanFight(List<ACombatEntity> ents)
        {
            foreach (ACombatEntity ent in ents)
            {
                if (CanFight(ent.DataComponent))
                {
                    return true;
                }
            }
            return false;
        }

        private static void AddInitiative(List<ACombatInitiativeEntry> order, List<ACombatEntity> ents, System.Random rng)
        {
            foreach (ACombatEntity ent in ents)
            {
                if (!CanFight(ent.DataComponent))
                {
                    continue;
                }
                ACombatInitiativeEntry entry = new ACombatInitiativeEntry();
                entry.Unit = ent.Unit;
                entry.Initiative = ent.DataComponent.GetFloatValue(cStatTactics) + rng.Next(1, 7);
                entry.Tiebreaker = (float)rng.NextDouble();
                order.Add(entry);
            }
        }

        // The enemy that can fight with the highest target priority; ties go to a random one
        private static ACombatEntity ChooseTarget(List<ACombatEntity> enemies, System.Random rng)
        {
            ACombatEntity best = null;
            float bestPriority = float.MinValue;
            int ties = 0;
            foreach (ACombatEntity ent in enemies)
            {
                if (!CanFight(ent.DataComponent))
                {
                    continue;
                }
                float priority = ent.DataComponent.GetFloatValue(AEntityCharacter.cStatTargetPriority);
                if (best == null || priority > bestPriority)
                {
                    best = ent;
                    bestPriority = priority;
                    ties = 1;
                }
                else if (priority == bestPriority)
                {
                    ++ties;
                    if (rng.Next(ties) == 0)
                    {
                        best = ent;
                    }
                }
            }
            return best;
        }

        private void Strike(ACombatEntity source, ACombatEntity target, bool sourceIsAttacker, ALocation combatLoc, float tacticsModifier,
            float targetDefenseBonus, bool isAmphibious, System.Random rng, ACombatCapture capture)
        {
            float attack = GetModifiedStat(source, cStatAttack, cModStatAttack, sourceIsAttacker, target, combatLoc, isAmphibious, capture);
            float defense = GetModifiedStat(target, cStatDefense, cModStatDefense, !sourceIsAttacker, source, combatLoc, isAmphibious, capture);
            // The defending side's defense gets the terrain and river bonus
            defense *= (1f + targetDefenseBonus);

            int roll = rng.Next(1, 7) + rng.Next(1, 7) + rng.Next(1, 7);
            float healthDamage = 0f;
            if (attack > 0f && attack + defense > 0f)
            {
                float effectiveness = GetEffectiveness(source);
                healthDamage = attack * effectiveness * (roll / cAverageDiceRoll) * (1f + tacticsModifier) * (attack / (attack + defense));
            }
            float orgDamage = healthDamage * cCommandDamageFactor;

            AGameData targetData = target.DataComponent;
            float health = targetData.GetFloatValue(AEntityCharacter.cStatHealth);
            float command = targetData.GetFloatValue(AEntityCharacter.cStatCommand);
            healthDamage = Mathf.Min(healthDamage, Mathf.Max(0f, health));
            orgDamage = Mathf.Min(orgDamage, Mathf.Max(0f, command));
            targetData.AdjustBaseValue(AEntityCharacter.cStatHealth, -healthDamage);
            targetData.AdjustBaseValue(AEntityCharacter.cStatCommand, -orgDamage);
            float postHealth = targetData.GetFloatValue(AEntityCharacter.cStatHealth);
            float postCommand = targetData.GetFloatValue(AEntityCharacter.cStatCommand);

            if (capture != null && capture.CurrentRound != null)
            {
                ACombatCaptureEvent evt = new ACombatCaptureEvent();
                evt.EventType = ACombatCaptureEventType.CCE_Attack;
                evt.EventSourceID = ACombatCapture.GetUnitProxyID(source.Unit);
                evt.EventTargetID = ACombatCapture.GetUnitProxyID(target.Unit);
                evt.AddEventParam(ACombatCapture.cParamHealthDamage, healthDamage);
                evt.AddEventParam(ACombatCapture.cParamOrgDamage, orgDamage);
                evt.AddEventParam(ACombatCapture.cParamPostEventHealth, postHealth);
                evt.AddEventParam(ACombatCapture.cParamPostEventOrg, postCommand);
                evt.LogMessage = string.Format("{0} -> {1}: roll {2}, {3:0.0} health, {4:0.0} command", evt.EventSourceID, evt.EventTargetID, roll, healthDamage, orgDamage);
                capture.CurrentRound.Events.Add(evt);

                if (postHealth <= 0f)
                {
                    ACombatCaptureEvent death = new ACombatCaptureEvent();
                    death.EventType = ACombatCaptureEventType.CCE_Death;
                    death.EventSourceID = evt.EventSourceID;
                    death.EventTargetID = evt.EventTargetID;
                    capture.CurrentRound.Events.Add(death);
                }
            }
        }

        // Health fraction, never below the minimum combat effectiveness game value
        private static float GetEffectiveness(ACombatEntity ent)
        {
            AGameData data = ent.DataComponent;
            float health = data.GetFloatValue(AEntityCharacter.cStatHealth);
            float max = data.GetFloatValueCap(AEntityCharacter.cStatHealth, AGameData.cCapMax);
            float frac = max > 0f ? Mathf.Clamp01(health / max) : 1f;
            APlayer plr = AGame.Instance.GetPlayer(ent.PlayerNum);
            float minimum = 0f;
            if (plr != null && plr.TryGetGameValue(APlayer.cGameValueMinimumCombatEffectiveness, out float gameVal))
            {
                minimum = gameVal;
            }
            return Mathf.Max(minimum, frac);
        }

        /// <summary>
        /// The unit's stat (with its buffs, from its game data) after its combat modifiers for
        /// modStat whose conditions hold against the opponent; each modifier used is noted in the
        /// capture.
        /// </summary>
        public static float GetModifiedStat(ACombatEntity ent, string statName, string modStat, bool isAttacker, ACombatEntity opponent, ALocation combatLoc, bool isAmphibious, ACombatCapture capture)
        {
            float val = ent.DataComponent.GetFloatValue(statName);
            List<ACombatModifier> modifiers = ent.Unit.GetCombatModifiers(modStat);
            if (modifiers == null)
            {
                return val;
            }
            foreach (ACombatModifier modifier in modifiers)
            {
                if (!ModifierApplies(modifier, ent, isAttacker, opponent, combatLoc, isAmphibious))
                {
                    continue;
                }
                val = ApplyModifier(val, modifier.ModOp, modifier.ModVal);
                if (capture != null)
                {
                    capture.NoteCombatModifierUsed(ent.Unit, modifier);
                }
            }
            return val;
        }

        public static float ApplyModifier(float val, EffectOperator op, float modVal)
        {
            switch (op)
            {
                case EffectOperator.ADD:
                    return val + modVal;
                case EffectOperator.SUB:
                    return val - modVal;
                case EffectOperator.MUL:
                    return val * modVal;
                case EffectOperator.DIV:
                    return modVal != 0f ? val / modVal : val;
                case EffectOperator.SET:
                    return modVal;
                case EffectOperator.CAP:
                    return Mathf.Min(val, modVal);
                default:
                    return val;
            }
        }

        /// <summary>
        /// Every condition must hold: CMT_UnitType / CMT_Tag test the opponent's type or tag,
        /// CMT_Terrain the combat location's terrain, CMT_Role the holder's side, CMT_GameData a
        /// flag in the holder's game data, CMT_Amphibious an attack from water onto land.
        /// </summary>
        public static bool ModifierApplies(ACombatModifier modifier, ACombatEntity ent, bool isAttacker, ACombatEntity opponent, ALocation combatLoc, bool isAmphibious)
        {
            foreach (ACombatModifierCondition cond in modifier.ModConditions)
            {
                switch (cond.ModType)
                {
                    case ACombatModifierType.CMT_UnitType:
                        if (opponent == null || opponent.Unit.TypeID != cond.ModParam)
                        {
                            return false;
                        }
                        break;
                    case ACombatModifierType.CMT_Tag:
                        if (opponent == null || !opponent.Unit.HasTag(cond.ModParam))
                        {
                            return false;
                        }
                        break;
                    case ACombatModifierType.CMT_Terrain:
                        if (combatLoc == null || combatLoc.TerrainType != cond.ModParam)
                        {
                            return false;
                        }
                        break;
                    case ACombatModifierType.CMT_Role:
                        if ((cond.ModRole == CombatRole.CR_Attacker && !isAttacker) || (cond.ModRole == CombatRole.CR_Defender && isAttacker))
                        {
                            return false;
                        }
                        break;
                    case ACombatModifierType.CMT_GameData:
                        if (!ent.DataComponent.GetFloatValueAsBool(cond.ModParam))
                        {
                            return false;
                        }
                        break;
                    case ACombatModifierType.CMT_Amphibious:
                        if (!isAmphibious)
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps a finished capture for replay under the next combat ID; the oldest are dropped
        /// past cMaxStoredCombats.
        /// </summary>
        public int StoreCombat(ACombatCapture capture)
        {
            capture.ID = NextCombatID;
            ++NextCombatID;
            StoredCombats.Add(capture);
            while (StoredCombats.Count > cMaxStoredCombats)
            {
                StoredCombats.RemoveAt(0);
            }
            return capture.ID;
        }

        public ACombatCapture GetStoredCombat(int combatID)
        {
            foreach (ACombatCapture capture in StoredCombats)
            {
                if (capture.ID == combatID)
                {
                    return capture;
                }
            }
            return null;
        }

        public void Capture(ACombatManagerState state)
        {
            state.NextCombatID = NextCombatID;
            state.StoredCombats = new List<ACombatCapture>(StoredCombats);
        }

        public void Apply(ACombatManagerState state)
        {
            NextCombatID = state.NextCombatID;
            StoredCombats = state.StoredCombats != null ? new List<ACombatCapture>(state.StoredCombats) : new List<ACombatCapture>();
        }
    }
}
