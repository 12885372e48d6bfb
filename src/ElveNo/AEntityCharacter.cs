using Ceras;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

using UnityEngine;
using static ElveNo.AUnitActionPanel;
using static ElveNo.AUnitPromotionAddOn;
using static ElveNo.AUnitFormation;

using TMPro;

namespace ElveNo
{
    /// <summary>
    /// Stats, movement, association with towns or resources, combat AI, auto harvesting and other activities
    /// </summary>
    public partial class AEntityCharacter : AEntity
    {
        protected List<AEntityCharacter> DeferredPathMoveUnits = new List<AEntityCharacter>();

        /// <summary>
        /// Moves a group toward a validated location, or falls back to a multi-turn move order when
        /// an immediate path move is not possible. A null location, an empty group or a first unit
        /// with no current location only logs a warning and returns.
        /// </summary>
        public static void OrderGroupTowardsLocation(List<AEntityCharacter> groupToMove,
            ALocation validatedLocation, MoveResult prevResult, int moveDist)
        {
            if (validatedLocation == null)
            {
                ALogger.LogWarning("Trying to move group to null Location");
                return;
            }

            if (groupToMove == null || groupToMove.Count == 0)
            {
                ALogger.LogWarning("Empty group trying to move to location " + validatedLocation.TileCoord);
                return;
            }

            // The first unit's location stands for the whole group, so every unit is expected to
            // share one tile.
            ALocation currLoc = groupToMove[0].CurrentLoc;
            if (currLoc == null)
            {
                ALogger.LogWarning("Group to move does not have a valid current location");
                return;
            }

            // The least moveable unit is the one that carries any multi-turn move target, so its
            // previous destination is read here before anything can change it.
            AEntityCharacter leastMoveableUnit = AEntityCharacter.GetLeastMoveableUnit(groupToMove);

            bool hadMoveMission = leastMoveableUnit.GetMultiTurnMoveTarget(out ATileCoord prevDestination);

            // Engage movement in the direction 
            List<ALocation> completePathLocList = new List<ALocation>();
            bool canMove = true;
            bool useMovementMomentum = false;         

            // A path is only built when the previous result allowed the move or more than one tile
            // of movement is asked for; otherwise the group drops to the fallback branch.
            if (canMove && (prevResult == MoveResult.MV_Allowed || moveDist > 1))
            {               
                // The group counts as an army when its size differs from the army on the tile for
                // its layer. Moving a subset of the tile's units therefore also counts as an army.
                bool isArmy = (currLoc.GetArmy(groupToMove[0].UnitLayer).Count != groupToMove.Count);

                bool hadPathToBlocker = ImmediatelyCreateMovePathUsingSlowestUnit(currLoc, groupToMove, validatedLocation.TileCoord, ref completePathLocList, out float moveCost);

                // A path costing more than the slowest unit's remaining movement is a partial
                // move, and it reuses the momentum mode that full moves already use.
                if(moveCost > (leastMoveableUnit.GetMoveStat()))
                {
                    useMovementMomentum = true;         // bandaid on control flow for partial moves (full moves uses this existing mode)
                }

                canMove = completePathLocList.Count > 0;

                // Without a path to a blocker, an army is not moved directly. It goes to the
                // multi-turn branch below, which restores its previous destination.
                if (canMove && !hadPathToBlocker)
                {
                    if(isArmy)
                    {
                        canMove = false;                // handle armies with multi-turn move-order instead
                    }
                }
            }
            else
            {
                canMove = false;
            }

            if (canMove)
            {
                // Foggy paths are used for every result except beginning combat, so a move that
                // starts combat must use a path through known tiles.
                bool hasRequiredMoveTargetTag = (prevResult != MoveResult.MV_BeginCombat);
                int p = groupToMove[0].PlayerNum;

                ACommandManager.Instance.CommandMoveToPath(groupToMove, completePathLocList, useAudio: true, useFoggyPath: hasRequiredMoveTargetTag, autoStopInUnmappedTile: true, allowUnstopping: false, p, useMovementMomentum);
            }
            else
            {
                // use this until unit can receive and follow the command
                if (hadMoveMission)
                {
                    // The previous multi-turn destination is written back onto the slowest unit
                    // before the group's pending destination is reset.
                    leastMoveableUnit.SetMultiTurnMoveTarget(prevDestination, true);
                }
                ResetGroupPendingDestinationAndMTM(groupToMove, leastMoveableUnit);        
            }
        }


        /// <summary>
        /// Looks through the units of given army to find the leader with the best tactics.
        /// Returns the name of that leader. 
        /// </summary>
        /// <param name="fromUnits"></param> units in a single player's army 
        public static string GetLeaderFromUnits(List<AEntityCharacter> fromUnits, out AEntityCharacter leaderUnit)
        {
            // With no leader name, or no positive tactics, this returns an empty string and a null
            // leader. Ties keep the first unit found, because the comparison is strict.
            leaderUnit = null;
            string leaderName = "";
            float bestLeaderScore = 0f;
            foreach (AEntityCharacter unit in fromUnits)
            {
                string name = unit.GetAttachedLeaderName();

                if (string.IsNullOrEmpty(name))
                    continue;

                AGameData data = unit.GetComponent<AGameData>();
                float tactics = data.GetFloatValue(ACombatManager.cStatTactics);
                if (tactics <= 0f)
                    continue;

                if (tactics > bestLeaderScore)
                {
                    leaderUnit = unit;
                    bestLeaderScore = tactics;
                    leaderName = name;
                }
            }
            return leaderName;
        }


        /// <summary>
        /// A unit that is not unbroken is always reported at zero health, whatever its health
        /// fraction is.
        /// </summary>
        public static List<AUnitStatus> GetUnitStatus(List<AEntityCharacter> fromUnits, bool useSimulatedDamage)
        {
            List<AUnitStatus> statuses = new List<AUnitStatus>();
            foreach (AEntityCharacter unit in fromUnits)
            {
                AUnitStatus status = new AUnitStatus();
                status.TypeID = unit.TypeID;

                float health = unit.GetHealthFrac(useSimulatedDamage);

                if (!unit.IsUnbroken())
                    health = 0;

                status.HealthFrac = health;

                statuses.Add(status);
            }
            return statuses;
        }
        

        /// <summary>
        /// An empty or null group returns false, never a vacuous true. The tag is sanitized once
        /// and then checked against every unit.
        /// </summary>
        public static bool HasTagForAllInGroup(List<AEntityCharacter> unitGroup, string checkTag, bool checkContained = false)
        {
            if (unitGroup == null || unitGroup.Count == 0)
                return false;

            string useTag = AGame.SanitizeTag(checkTag);
            for (int i = 0; i < unitGroup.Count; ++i)
            {
                if (!unitGroup[i].HasTag(useTag, checkContained))
                    return false;
            }
            return true;
        }


        public static APathParams GeneratePathParamsForUnits(List<AEntityCharacter> movingUnits)
        {
            if (movingUnits == null || movingUnits.Count == 0)
            {
                // hopefully never happens
                return new APathParams();
            }

            // Default and None movement types get default path parameters with no player or
            // movement set.
            MovementType moveType = GetArmyMovementType(movingUnits);
            if (moveType == MovementType.MT_Unspecified || moveType == MovementType.MT_None)
            {
                return new APathParams();
            }

            APathParams pathParams = new APathParams(movingUnits[0].PlayerNum);
            pathParams.SetMovement(movingUnits, moveType);

            return pathParams;
        }


        /// <summary>
        /// Builds path parameters capped at maxMoveCost. Border and non-combatant flags only change
        /// when every unit, including contained units, carries the tag.
        /// </summary>
        public static APathParams GeneratePathParams(List<AEntityCharacter> movingUnits, float maxMoveCost, bool useTerrainCost)
        {
            if (movingUnits == null || movingUnits.Count == 0)
            {
                // hopefully never happens
                return new APathParams();
            }

            MovementType moveType = GetArmyMovementType(movingUnits);
            if (moveType == MovementType.MT_Unspecified || moveType == MovementType.MT_None)
            {
                return new APathParams();
            }

            APathParams pathParams = new APathParams(movingUnits[0].PlayerNum, moveType, maxMoveCost, true, useTerrainCost);

            if (HasTagForAllInGroup(movingUnits, cTagEnterPeacefulTerritory, true))
            {
                pathParams.RespectBorders = false;
            }

            if (HasTagForAllInGroup(movingUnits, ACombatManager.cTagNonCombatant, true))
            {
                pathParams.IsNonCombatantArmy = true;
            }

            // Amphibious assault and naval bombardment are only considered for the visualized
            // player, and only for water or shallow-water movement.
            if (AGame.Instance.IsVisualizedPlayer(movingUnits[0].PlayerNum))
            {
                if (pathParams.MoveType == MovementType.MT_ShallowWater || pathParams.MoveType == MovementType.MT_Water)
                {
                    pathParams.AllowAmphibiousAssault = HasUnitWithAmphibiousAssaultAbility(movingUnits);
                    pathParams.AllowNavalBombardment = HasUnitWithNavalBombardmentAbility(movingUnits);
                }

            }
            return pathParams;
        }


        /// <summary>
        /// Returns float.MaxValue for an empty group or one without a location. The budget is the
        /// slowest maximum move times the turns, so a slowest max of 3 over 2 turns allows a cost
        /// of 6.
        /// </summary>
        public static float GetMoveCostTo(List<AEntityCharacter> unitsToMove, ATileCoord destCoord, int maxTurnsOfMovement = 1)
        {
            if (unitsToMove == null || unitsToMove.Count == 0)
            {
                return float.MaxValue;
            }

            AEntityCharacter firstUnit = unitsToMove[0];
            if (firstUnit == null || firstUnit.CurrentLoc == null )
            {
                return float.MaxValue;
            }

            float availableMoveStat = GetArmyMoveStat(unitsToMove, checkMax: true);
            availableMoveStat *= maxTurnsOfMovement;

            APathParams pathParams = GeneratePathParams(unitsToMove, availableMoveStat, useTerrainCost: true);

            return APathManager.Instance.FindPathCost(firstUnit.CurrentLoc.TileCoord, destCoord, pathParams);
        }


        /// <summary>
        /// Returns the smallest air attack range among units that have one, or 0 when none do. A
        /// single unit that already moved this turn makes the whole army return 0.
        /// </summary>
        public static float GetAirArmyAttackRange(List<AEntityCharacter> airArmyUnits, bool useOverrideForBrokenUnits = true, float overrideValue = 0f)
        {
            float attackRange = float.MaxValue;  // range in tiles

            bool canHasAirAttack = false;
            for (int i = 0; i < airArmyUnits.Count; ++i)
            {
                AEntityCharacter unit = airArmyUnits[i];
                AGameData unitData = unit.GetComponent<AGameData>();

                float unitAirAattackRange = unitData.GetFloatValue(cStatAirAttackRange);
                if (unitAirAattackRange != 0f)
                {
                    if (unitData.GetFloatValueAsBool(cMovedThisTurn))
                    {
                        return 0; // if there's  a single unit we've moved out of range of to attack, it stops the whole army from launching
                    }
                    // Broken units take overrideValue, which defaults to 0, so one broken plane
                    // can shrink the army's range to zero.
                    if (useOverrideForBrokenUnits && !unit.IsUnbroken()) // low health/low numbers planes have altered attack range
                    {
                        unitAirAattackRange = overrideValue;
                    }

                    if (unitAirAattackRange < attackRange)
                    {
                        attackRange = unitAirAattackRange;
                    }

                    canHasAirAttack = true;
                }
            }


            if (canHasAirAttack)
            {
                return attackRange;
            }
            return 0;
        }


        /// <summary>
        /// When getting the lowest value, an empty or fully filtered list returns int.MaxValue.
        /// When getting the highest, it returns 0.
        /// </summary>
        public static int GetArmyRevealStat(List<AEntityCharacter> armyUnits, bool getHighestValue, bool filterDeadUnits = false)
        {
            int statVal = getHighestValue ? 0 : int.MaxValue;

            for (int i = 0; i < armyUnits.Count; ++i)
            {
                AEntityCharacter mem = armyUnits[i];
                if (filterDeadUnits)
                {
                    if (mem.IsRemoved)
                    {
                        continue;
                    }
                }

                int memMove = mem.GetRevealRadius();
                if (getHighestValue && memMove > statVal)
                {
                    statVal = memMove;
                }
                else if (!getHighestValue && memMove < statVal)
                {
                    statVal = memMove;
                }
            }
            return statVal;
        }


        /// <summary>
        /// Returns the lowest current or maximum move of the group. Null entries are skipped, and
        /// an empty list returns float.MaxValue.
        /// </summary>
        public static float GetArmyMoveStat(List<AEntityCharacter> armyUnits, bool checkMax, bool filterDeadUnits = false)
        {
            float statVal = float.MaxValue;
            for (int i = 0; i < armyUnits.Count; ++i)
            {
                AEntityCharacter mem = armyUnits[i];
                if (mem == null) continue;

                if (filterDeadUnits)
                {
                    if (mem.IsRemoved) // dead units do not affect class-and-formation move restriction
                    {
                        continue;
                    }
                }

                float memMove = 0f;
                if (checkMax)
                {
                    memMove = armyUnits[i].GetMoveStatMax();
                }
                else
                {
                    memMove = armyUnits[i].GetMoveStat();
                }
                if (memMove < statVal)
                {
                    statVal = memMove;
                }
            }
            return statVal;
        }


        /// <summary>
        /// Picks the unit with the lowest current move. On a tie it prefers the lower maximum move,
        /// and with equal maximums the later unit wins because the comparison is &lt;=. Returns
        /// null for an empty list.
        /// </summary>
        public static AEntityCharacter GetLeastMoveableUnit(List<AEntityCharacter> candidateUnits, bool combineWithSlowestMovesAtRest = true)
        {
            float lowestMoveNow = float.MaxValue;
            float lowestMoveLater = float.MaxValue;
            AEntityCharacter leastMovableUnit = null;

            foreach (AEntityCharacter unit in candidateUnits)
            {
                float unitMoveNow = unit.GetMoveStat();
                float unitMoveLater = unit.GetMoveStatMax();

                // we don't the way to consider partial armies here, 
                // so just substitute the slowest one we find with the least available
                if (unitMoveNow < lowestMoveNow)
                {
                    lowestMoveNow = unitMoveNow;
                    lowestMoveLater = unitMoveLater;
                    leastMovableUnit = unit;
                }
                else if (combineWithSlowestMovesAtRest && unitMoveNow == lowestMoveNow)
                {
                    if (unitMoveLater <= lowestMoveLater)
                    {
                        lowestMoveLater = unitMoveLater;
                        leastMovableUnit = unit;
                    }
                }
            }

            return leastMovableUnit;
        }


        public static bool HasUnitWithNavalBombardmentAbility(List<AEntityCharacter> units)
        {
            foreach (AEntityCharacter unit in units)
            {
                if (unit.MoveType == MovementType.MT_Water || unit.MoveType == MovementType.MT_ShallowWater)
                {                   
                    if(unit.HasTag(ACombatManager.cTagActInNavalBombardRound))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        public static bool HasUnitWithAmphibiousAssaultAbility(List<AEntityCharacter> units)
        {
            foreach (AEntityCharacter unit in units)
            {
                if (unit.MoveType == MovementType.MT_Water || unit.MoveType == MovementType.MT_ShallowWater)
                {
                    // Only a water unit carrying a combatant counts toward an amphibious assault.
                    if (unit.IsContaining())
                    {
                        AEntityCharacter cont = unit.GetContainedUnit(true);
                        if(!cont.HasTag(ACombatManager.cTagNonCombatant))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Null or destroyed units are skipped, so an empty list returns true.
        /// </summary>
        public static bool HasAllMoveableAirUnits(List<AEntityCharacter> candidateUnits)
        {
            foreach (AEntityCharacter unit in candidateUnits)
            {
                if (unit == null || unit.gameObject == null)
                    continue;

                AGameData unitData = unit.GetComponent<AGameData>();
                if (unitData.GetFloatValueAsBool(cMovedThisTurn))
                {
                    // we've already moved!
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Joins unique IDs with ':' in list order, so the same units in a different order give a
        /// different key.
        /// </summary>
        public static string GetUnitListKey(List<AEntityCharacter> unitList)
        {
            string listKey = "";
            bool isFirst = true;

            foreach (AEntityCharacter unit in unitList)
            {
                if(isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    listKey += ":";
                }
                listKey += unit.GetUniqueID();
            }
            return listKey;
        }


        public static bool HasOnlyNonCombatants(List<AEntityCharacter> unitList, bool checkContained)
        {
            return HasTagForAllInGroup(unitList, ACombatManager.cTagNonCombatant, checkContained);
        }

        /// <summary>
        /// With returnIfFoundAny, the result is only 0 or 1.
        /// </summary>
        public static int GetLivingUnitCount(List<AEntityCharacter> unitList, bool returnIfFoundAny)
        {
            int count = 0;
            foreach (AEntityCharacter unit in unitList)
            {
                if (unit.IsAlive())
                {
                    ++count;
                    if (returnIfFoundAny)
                        break;
                }
            }
            return count;
        }


        /// <summary>
        /// An empty list returns 0 rather than dividing by zero.
        /// </summary>
        public static float GetAverageHealthFrac(List<AEntityCharacter> unitList)
        {
            if(unitList.Count == 0)
            {
                return 0f;
            }

            float total = 0f;
            foreach (AEntityCharacter unit in unitList)
            {
                float val = unit.GetHealthFrac();
                total += val;
            }
            return total / unitList.Count;
        }


        /// <summary>
        /// The resource ID is the second '-' separated part of the key, so a key needs at least one
        /// '-'.
        /// </summary>
        public static string UpkeepTextHelper(string upkeepKey, float resVal)
        {
            return GetIconMarkup(AGame.Split(upkeepKey, '-')[1], resVal);
        }


        public static string GetIconMarkup(string resID, float resVal)
        {
            string iconName = AGame.Instance.GetIconNameForResource(resID);
            string resourceLabel = string.Format("<sprite name=\"{0}\"> {1}", iconName, AGame.Instance.GetGameDataDisplayName(resID));
            // The localized upkeep string receives the value as {0} and the sprite-and-name label
            // as {1}.
            return string.Format(AStringTable.Instance.GetString("UI-Tooltip-Upkeep"), resVal, resourceLabel);
        }


        public static void RefreshOverlays(AEntityCharacter ec)
        {
            RefreshAirOverlay(ec);
        }


        /// <summary>
        /// A null entity still refreshes the overlay; only a non-null unit without air movement
        /// skips it.
        /// </summary>
        public static void RefreshAirOverlay(AEntityCharacter ec)
        {
            if (ec != null && !ec.UseAirMovement())
            {
                return;
            }

            AMapOverlayManager overlayManager = AMapOverlayManager.Instance;
            if (overlayManager != null && overlayManager.IsAirOverlayVisible())
            {
                AMapOverlayManager.Instance.Refresh();
            }
        }

        private List<AGameDataEntry> TempGameDataEntryList = new List<AGameDataEntry>();

        




        private Dictionary<int, float> CheckPathCompleteResultBuffer = new Dictionary<int, float>();

        private List<AEntityCharacter> TempEntityListUnitLayerHidden = new List<AEntityCharacter>();
        private List<ARevealCloudCover> RevealingCloudCovers = new List<ARevealCloudCover>();

        protected List<AEntity> TempEntityListQuery = new List<AEntity>();
        public bool EnableMoveArrows = true;
        public float MapScale = 1f;

        protected Dictionary<string, List<ACombatModifier>> CombatModifiers
            = new Dictionary<string, List<ACombatModifier>>();


        public static UnityEngine.Color cFlagDimmedColor = UnityEngine.Color.grey;
        public static UnityEngine.Color cFlagNormalColor = UnityEngine.Color.white;
        public static string cStatHealth = "StatHealth";
        public static string cStatCommand = "StatCommand";
        public static string cStatMovement = "StatMovement";
        public static string cStatTargetPriority = "StatTargetPriority";
        public static string cStatCombatXP = "StatCombatXP";
        public static string cStatPromotionLevel = "StatPromotionLevel";
        public static string cStatHealAfterCombat = "StatHealAfterCombat";

        public static string cCombatEffectiveness = "NS_CombatEffectiveness";

        public static string cSimulatedDamageHealth = "NS_SimDmgHealth";
        public static string cSimulatedDamageCommand = "NS_SimDmgCommand";

        

        public static string cStatUnrestSuppression = "StatUnrestSuppression";
        public static string cStatDeployedVassalIntegration = "StatDeployedVassalIntegration";

        public static string cStatAirAttackRange = "StatAirAttackRange";
        public static string cStatAirInterceptRange = "StatAirInterceptRange";


        public static string cKillReward = "KillReward";


        public static string cTagPinEnemy = "PinEnemy";
        public static string cPinPlayerEntities = "PinPlayerEntities";
        public static string cStringIconSuffix = "IconSuffix";

        /// <summary>Player adjustable attitude towards movement: speed, alertness, farthest from objective vs close by</summary>
        public static string cDataMoveMode = "MoveMode";

        /// <summary>Execute a multiple of a single movement action, such as to move via zipping to the nearest Academy</summary>
        public static string cDataMoveModeParam = "MoveModeParam";


        /// <summary>Restrict destination for character movement by terrain tag</summary>
        public static string cMoveRestrictByTag = "MoveRestrictByTag";

        public static string cSetOnMove = "SetOnMove";
        public static string cRequiredToMove = "RequiredToMove";

        /// <summary> Used to track whether a CharacterEntity has moved this turn. </summary>
        public static string cMovedThisTurn = "MovedThisTurn";

        /// <summary>This string will be used when calling Use on the Character entity</summary>
        public static string cUseAction = "UseAction";

        /// <summary>When "UseAction" is executed, the action card's "ApplyToAll" flag set BY THE UI BUTTON will match this tag to apply it's action</summary>
        public static string cCardTagUnitActionAffectsGroup = "UnitActionAffectsGroup";

        public static string cCardTagUnitActionApplyToAllSelected = "UnitActionApplyToAllSelected";

        public static string cUndoMoveLoc = "UndoMoveLocation";

        public static string cCanUndo = "CanUndo";

        public static string cMarkedAsNotIdle = "MarkedAsNotIdle";


        /// <summary>
        /// Represents a bit flag populated by AArmyExclusionCard entries that occupy army column.
        /// </summary>
        public static string cArmyGuardStatus = "ArmyGuardStatus";


        /// <summary>
        /// Used by movement actions.
        /// If a unit possesses this tag, they will try to create a commerce(import) route to a building that possesses
        /// or gains a building with this tag.
        /// </summary>
        public static string cTagRequiredBuildingTag = "RequiredBuildingTag";
        public static string cTagRequiredImprovementTag = "RequiredImprovementTag";

        public static string cTagUnit = "Unit";
        public static string cTagCreateImportRoute = "CreateImportRoute";
        public static string cTagEnterPeacefulTerritory = "EnterPeacefulTerritory";

        public static string cMultiTurnMoveTarget = "MultiTurnMoveTarget";

        /// <summary>If unit has a current multi-turn move target, this will be true.  Used by actions UI, so query records are not constantly performed for enablement checks.</summary>
        public static string cHasMultiTurnMove = "HasMultiTurnMove";

        /// <summary> This holds turn date that is current when unit is created, and another value is desired.  It does not update if it already holds a non-zero value. </summary>
        public static string cSpawnTurn = "SpawnTurn";

        // ---- Required Tags: 
        public static string cTerrainTagLandMovement = "LandMovement";
        public static string cTerrainTagWaterMovement = "WaterMovement";
        public static string cTerrainTagShallowWater = "ShallowWater";


        public static string cContainedUnitKey = "ContainedUnitID";
        public static string cContainedByUnitKey = "ContainedByUnitID";

        /// <summary>
        /// Tile coord used to store the "center" tile when deploying a blimp.
        /// </summary>
        public static string cDeployedTileKey = "DeployedTile";

        /// <summary>  Changes visibility only. Not connected to 'IsGarrisoned'. 'Garrisoning' has been generalized to ProtectItem. </summary>
        public static string cIsDeployedKey = "IsDeployed";
        /// <summary>  Used by HarvestTile action marker. </summary>
        public static string cIsHarvestingKey = "IsHarvesting";

        /// <summary> Unit's with this tag will be automatically attached to an army leader , and when removed, will attempt to use
        /// leader replacement mechanics, e.g. Leader replacement research </summary>
        public static string cTagLeader = "Leader";

        /// <summary> If a unit has this tag, it appears in the army "combatant" buttons, eg upgrade, disband combatant icons that act on multiple units
        /// Used to exclude Leader, and Civilian units from being included in army combatant buttons lists  </summary>
        public static string cTagCombatant = "Combatant";

        /// <summary> If a unit has this tag, and is expected to launch 'air attacks' if units enter its health radius. In strictest terms
        /// this just selects who holds the air attack color channel within the array if attackers are within range, so any entity
        /// can hold this attribute if desired... </summary>
        public static string cTagAirDefenseTarget = "AirDefenseTarget";

        public static string cTagAirUnit = "AirUnit";

        /// <summary>
        /// "If a unit has this tag, it will be destroyed if it is moved into a SpawnRegion whose city owner is  no longer in spawn area"
        /// This delayed destruction is used when spawning the port on a land/water map and may later be useful
        /// for purchasing/deploying buildings that have spawn areas
        /// </summary>
        public static string cTagDestroyIfSpawnRegionLost = "DestroyIfSpawnRegionLost";

        /// <summary>
        /// If a unit has this tag, the tooltip will show its spawn region.
        /// </summary>
        public static string cTagShowSpawnRegionInTooltip = "ShowSpawnRegionInTooltip";



        public static string cTagReligionNameOverride = "ReligionNameOverride";

        //3rd party support tags ---
        public static string cTagScalingStats = "ScalingStats";

        /// <summary>  E.g. If unit IsContaining this type of unit, to perform an assault requires a navy with a supported entity </summary>
        public static string cTagWaterTransport = "WaterTransport";


        /// <summary>  E.g. If unit has this tag, it can perform bombardment actions onto land tiles from water tiles </summary>
        public static string cTagNavalBombardier = "NavalBombardier";



        public static string cTransportEntityType = "TransportEntityType";

        /// <summary>  Determines if new unit spawn's leader will seek to this unit, rather than Area's capital seat</summary>
        public static string cAutoAttachLeader = "AutoAttachLeader";

        /// <summary> If true, this unit will draw in leader names from APopEntityNames, and use changed icon. </summary>
        public static string cUseEntityNameTable = "UseEntityNameTable";


        public static string cIsTrading = "IsTrading";

        public static string cUnitXPLevelTable = "UnitPromotionXPTable";

        public static string cCombatPromotionBuffRoot = "CombatPromotionBuff";
        public static string cPromotionCardModLeader = "_LEADER";
        public static string cLeaderPromotionUnitType = "LeaderPromotionType";
        public static string cLeaderPromotionCost = "LeaderPromotionCost";


        public static string cTeamMarkerPrefab = "Entities/Units/TeamMarker";

        public static string cEDUnitMember = "UnitFormation";
        public static string cEDaUnitMemberWidth = "UnitMemberWidth";
        public static string cEDUnitMemberScale = "UnitMemberScale";
        /// <summary>
        /// Seconds of movement animation per hex.
        /// </summary>
        public static float OptionSecondsToMoveOneHex = 0.65f;
        public static float cDefaultPathDeferralDelaySeconds = 0.05f;

        public static string cCancelHarvestCardName = "UNITACTIONS-TILEHARVEST_FORCECANCEL";

        public static string cAIBarbBuffCardName = "TECHAGE1-AIBUFF_VSBARBARIANS_BUFF";


        public static string cArmyNameKey = "ArmyName";
        public static string cArmyHasUniqueName = "ArmyHasUniqueName";
        public static string cNextArmyNumber = "NextArmyNumber"; // used by cards do decide signal for first (valid) army spawned from multi-army card


        public static string cUnitRouted = "Game-Misc-UnitRouted";

        /// <summary>If player has this tech, this unit is obsolete, and upkeep is halved, and icons are changed for this unit</summary>
        public static string cObsoleteAge = "ObsoleteAge";

        //debug stuff
        public static int cPlayerPathDebugLevel = 0;

        public List<GameObject> HealthPips = new List<GameObject>();

        // ---- instance part: unit state, movement, army and visuals ----

        public int UnitLayer;
        public AUnitFormation UnitFormation;
        // Visual state, kept as plain data (headless: nothing is drawn)
        public bool UnitModelVisible = true;
        public bool ArmyMarkerVisible;
        public bool MapSpriteVisible;
        public int ArmyMarkerUnitCount;
        public string ArmyMarkerTooltip = "";
        public bool IsArmyMarkerPrimary;
        public int FormationIndex;
        public Vector3 TeamMarkerOffset;

        // The viewing player sees the unit: its own, or on a tile it sees
        protected bool IsSeenBy(int playerNum)
        {
            return PlayerNum == playerNum || (CurrentLoc != null && CurrentLoc.GetIsVisible(playerNum));
        }
        public MovementType MoveType;
        public int HexUnitStation;

        public AEntityCharacter GetContainedUnit(bool p0 = false)
        {
            // The unit this one carries (its unique ID kept in the entity's game data)
            return FindUnitByUniqueID(GetComponent<AGameData>().GetStringValue(cContainedUnit));
        }

        /// <summary>
        /// Health above zero (less the simulated combat damage when asked).
        /// </summary>
        public bool IsAlive(bool useSimulatedDamage = false)
        {
            return GetStatLessSimulatedDamage(cStatHealth, cSimulatedDamageHealth, useSimulatedDamage) > 0f;
        }

        public float GetMoraleFrac(bool useSimulatedDamage = false)
        {
            return GetStatFrac(cStatCommand, cSimulatedDamageCommand, useSimulatedDamage);
        }

        public float GetHealthFrac(bool useSimulatedDamage = false)
        {
            return GetStatFrac(cStatHealth, cSimulatedDamageHealth, useSimulatedDamage);
        }

        private float GetStatLessSimulatedDamage(string statName, string simDamageName, bool useSimulatedDamage)
        {
            AGameData data = GetComponent<AGameData>();
            if (data == null)
            {
                return 0f;
            }
            float val = data.GetFloatValue(statName);
            if (useSimulatedDamage)
            {
                val -= data.GetFloatValue(simDamageName);
            }
            return val;
        }

        // The stat as a fraction of its Max (0..1); without a Max, 1 while above zero
        private float GetStatFrac(string statName, string simDamageName, bool useSimulatedDamage)
        {
            AGameData data = GetComponent<AGameData>();
            if (data == null)
            {
                return 0f;
            }
            float val = GetStatLessSimulatedDamage(statName, simDamageName, useSimulatedDamage);
            float max = data.GetFloatValueCap(statName, AGameData.cCapMax);
            if (max <= 0f)
            {
                return val > 0f ? 1f : 0f;
            }
            return Mathf.Clamp01(val / max);
        }

        public float GetMoveStat()
        {
            // Move points left this turn; StatMovementMax holds the turn's full amount
            AGameData gd = GetComponent<AGameData>();
            return gd != null ? gd.GetFloatValue(cStatMovement, 0f) : 0f;
        }

        public MovementType GetMovementType()
        {
            if (MoveType != MovementType.MT_Unspecified)
            {
                return MoveType;
            }
            AEntityInfo info = GetEntityInfo();
            return info != null ? info.GetMovementType() : MovementType.MT_Land;
        }

        public void GetArmyUnits(List<AEntityCharacter> results, bool selectedOnly, bool includeContained = false)
        {
            // The army: this player's live units of this unit's layer standing on its location
            // (the location caches the list it asks for here)
            results.Clear();
            ALocation loc = GetLocation(includeContained, false);
            if (loc == null)
            {
                results.Add(this);
                return;
            }
            foreach (AEntity e in loc.Entities)
            {
                AEntityCharacter unit = e as AEntityCharacter;
                if (unit == null || unit.IsRemoved || unit.PlayerNum != PlayerNum || unit.UnitLayer != UnitLayer)
                {
                    continue;
                }
                if (selectedOnly)
                {
                    ASelectable sel = unit.GetComponent<ASelectable>();
                    if (sel == null || !sel.IsSelected)
                    {
                        continue;
                    }
                }
                results.Add(unit);
            }
        }

        public List<AEntityCharacter> GetArmyUnits(bool selectedOnly, bool includeContained)
        {
            List<AEntityCharacter> results = new List<AEntityCharacter>();
            GetArmyUnits(results, selectedOnly, includeContained);
            return results;
        }

        public float GetMoveStatMax()
        {
            AGameData gd = GetComponent<AGameData>();
            if (gd == null)
            {
                return 0f;
            }
            return gd.HasKey(cStatMovement + AGameData.cCapMax) ? gd.GetFloatValueCap(cStatMovement, AGameData.cCapMax) : GetMoveStat();
        }

        /// <summary>
        /// Alive and with command left (not routed).
        /// </summary>
        public bool IsUnbroken(bool useSimulatedDamage = false)
        {
            return IsAlive(useSimulatedDamage) && GetStatLessSimulatedDamage(cStatCommand, cSimulatedDamageCommand, useSimulatedDamage) > 0f;
        }

        public static MoveResult ValidateGroupMove(IEnumerable<AEntity> linkEnts, ALocation targetLoc, bool p2, bool p3, bool p4, bool p5, bool transportOnly, bool allowNavalBombardment, bool p8, bool p9)
        {
            // The group moves as one: every unit must have move points left (unless p2 asks only
            // whether the target suits the units), then the target is judged for the whole group
            List<AEntityCharacter> units = new List<AEntityCharacter>();
            foreach (AEntity ent in linkEnts)
            {
                AEntityCharacter unit = (ent != null) ? ent.GetComponent<AEntityCharacter>() : null;
                if (unit != null && !unit.IsRemoved)
                {
                    units.Add(unit);
                }
            }
            if (units.Count == 0 || targetLoc == null)
            {
                return MoveResult.MV_Invalid;
            }
            if (units[0].CurrentLoc == targetLoc)
            {
                return MoveResult.MV_AlreadyPresent;
            }
            foreach (AEntityCharacter unit in units)
            {
                if (unit.IsContained())
                {
                    return MoveResult.MV_Contained;
                }
                if (unit.GetMoveStatMax() <= 0f)
                {
                    return MoveResult.MV_Immobile;
                }
                if (!p2 && unit.GetMoveStat() <= 0f)
                {
                    return MoveResult.MV_NoActionPoints;
                }
            }
            return GetMoveResultForLocation(units, targetLoc, units[0].PlayerNum, p3, p4, p5, transportOnly, allowNavalBombardment, p8, p9);
        }

        /// <summary>
        /// The sum of the units' combat power; null or destroyed units count nothing.
        /// </summary>
        public static float GetStackCombatPower(List<AEntityCharacter> enemyStack)
        {
            float total = 0f;
            foreach (AEntityCharacter unit in enemyStack)
            {
                if (unit != null)
                {
                    total += unit.GetCombatPower();
                }
            }
            return total;
        }

        public MoveResult CanMoveTo(ALocation targetLoc, bool p1, bool p2)
        {
            // This unit alone; p1 also asks for move points left this turn
            return ValidateGroupMove(new List<AEntity> { this }, targetLoc, !p1, false, true, false, false, false, false, p2);
        }

        public bool UseAirMovement()
        {
            return UnitLayer == AGame.cUnitLayerAir;
        }

        /// <summary>
        /// The unit's attack plus defense (with buffs), as at full health; non-combatants have none.
        /// </summary>
        public float GetHealthyCombatPower()
        {
            AGameData data = GetComponent<AGameData>();
            if (data == null || HasTag(ACombatManager.cTagNonCombatant))
            {
                return 0f;
            }
            return data.GetFloatValue(ACombatManager.cStatAttack) + data.GetFloatValue(ACombatManager.cStatDefense);
        }

        public void UpdateMapSpriteVisibility(int visPlayerNum)
        {
            // The unit's map sprite shows where the viewing player sees the unit
            MapSpriteVisible = IsSeenBy(visPlayerNum);
        }

        public static MoveResult GetMoveResultForLocation(List<AEntityCharacter> pathingUnits, ALocation nextLoc, int playerNum, bool p3, bool p4, bool p5, bool allowAmphibiousAssault, bool allowNavalBombardment, bool p8, bool p9, APathParams internalPathParams = null)
        {
            // What entering nextLoc means for the units (or, in a search without units, for the
            // path's player and movement type): refused by terrain, borders or units that bar the
            // way, a fight with hostile units or a hostile city, or a plain move
            if (nextLoc == null)
            {
                return MoveResult.MV_Invalid;
            }
            AEntityCharacter firstUnit = (pathingUnits != null && pathingUnits.Count > 0) ? pathingUnits[0] : null;
            if (firstUnit != null)
            {
                playerNum = firstUnit.PlayerNum;
                if (firstUnit.CurrentLoc == nextLoc)
                {
                    return MoveResult.MV_AlreadyPresent;
                }
            }
            else if (playerNum < 0 && internalPathParams != null)
            {
                playerNum = internalPathParams.PlayerNum;
            }
            MovementType moveType = (firstUnit != null) ? GetArmyMovementType(pathingUnits) : ((internalPathParams != null) ? internalPathParams.MoveType : MovementType.MT_None);
            MovementType transportType = (internalPathParams != null) ? internalPathParams.TransportMoveType : MovementType.MT_None;
            bool isAir = moveType == MovementType.MT_Air;

            // Terrain
            bool terrainOk;
            if (moveType == MovementType.MT_None || moveType == MovementType.MT_Unspecified)
            {
                terrainOk = !nextLoc.BlockMovement;
            }
            else
            {
                bool requiresTransport;
                terrainOk = nextLoc.CanMoveToByType(moveType, transportType, playerNum, out requiresTransport);
            }

            // Units of other players on the tile: hostile living ones are fought, others bar the way
            APlayer player = AGame.Instance.GetPlayer(playerNum);
            bool nonCombatantArmy = (firstUnit != null) ? HasOnlyNonCombatants(pathingUnits, false) : (internalPathParams != null && internalPathParams.IsNonCombatantArmy);
            bool hostileUnits = false;
            bool hostileCombatants = false;
            bool otherUnits = false;
            foreach (AEntityCharacter unit in nextLoc.GetEntitiesWithComponent<AEntityCharacter>())
            {
                if (unit == null || unit.IsRemoved || unit.PlayerNum == playerNum || !unit.IsAlive() || unit.IsContained())
                {
                    continue;
                }
                if (isAir != (unit.UnitLayer == AGame.cUnitLayerAir))
                {
                    continue;
                }
                if (player == null || player.IsHostileTo(unit.PlayerNum, true))
                {
                    hostileUnits = true;
                    hostileCombatants |= !unit.HasTag(ACombatManager.cTagNonCombatant);
                }
                else
                {
                    otherUnits = true;
                }
            }
            AEntityTile tile = nextLoc.GetTile();
            bool hostileCity = tile != null && tile.GetComponent<ACity>() != null && nextLoc.PlayerNum > 0 && nextLoc.PlayerNum != playerNum
                && (player == null || player.IsHostileTo(nextLoc.PlayerNum, true));

            if (isAir)
            {
                return hostileUnits ? MoveResult.MV_BeginAirCombat : MoveResult.MV_AllowedAir;
            }
            if (!terrainOk)
            {
                // A loaded ship may land its troops on hostile units on the shore
                if ((hostileUnits || hostileCity) && allowAmphibiousAssault && firstUnit != null && HasUnitWithAmphibiousAssaultAbility(pathingUnits) && nextLoc.CanMoveToByType(MovementType.MT_Land, playerNum))
                {
                    return MoveResult.MV_WaterToGroundCombat;
                }
                return MoveResult.MV_Invalid;
            }
            if (otherUnits)
            {
                return MoveResult.MV_Diplomacy;
            }
            if (hostileUnits || hostileCity)
            {
                if (nonCombatantArmy)
                {
                    return MoveResult.MV_Invalid;
                }
                if (hostileUnits && !hostileCombatants && !hostileCity)
                {
                    // Only civilians stand there: they are sent home
                    return MoveResult.MV_SendNonComHome;
                }
                return MoveResult.MV_BeginCombat;
            }
            bool respectBorders = (internalPathParams != null) ? internalPathParams.RespectBorders : (firstUnit == null || !HasTagForAllInGroup(pathingUnits, cTagEnterPeacefulTerritory, true));
            if (respectBorders && !nextLoc.CanEnterDiplomatically(playerNum))
            {
                return MoveResult.MV_Diplomacy;
            }
            return MoveResult.MV_Allowed;
        }

        /// <summary>
        /// The name of the army the unit belongs to (its ArmyName string data; empty if unnamed).
        /// </summary>
        public string GetArmyName()
        {
            AGameData data = GetComponent<AGameData>();
            return data != null ? data.GetStringValue(cArmyNameKey) : "";
        }

        public static float GetStackAvailMoves(List<AEntityCharacter> army)
        {
            // A stack moves as far as its slowest unit
            if (army == null || army.Count == 0)
            {
                return 0f;
            }
            float moves = float.MaxValue;
            foreach (AEntityCharacter unit in army)
            {
                moves = Mathf.Min(moves, unit.GetMoveStat());
            }
            return moves;
        }

        public int TurnsSinceSpawned()
        {
            AGameData gd = GetComponent<AGameData>();
            if (gd == null || !gd.HasBaseValue(cSpawnTurn))
            {
                return 0;
            }
            return AGame.Instance.TurnCount - gd.GetFloatValueAsInt(cSpawnTurn);
        }

        public int GetNeutralSubtype()
        {
            AGameData gd = GetComponent<AGameData>();
            return gd != null ? gd.GetFloatValueAsInt(cNeutralSubtype) : 0;
        }

        public bool GetMultiTurnMoveTarget(out ATileCoord prevDestination)
        {
            AGameData gd = GetComponent<AGameData>();
            string target = gd != null ? gd.GetStringValue(cMultiTurnMoveTarget) : null;
            if (string.IsNullOrEmpty(target))
            {
                prevDestination = new ATileCoord(-1, -1);
                return false;
            }
            prevDestination = new ATileCoord(target);
            return true;
        }

        public static bool ImmediatelyCreateMovePathUsingSlowestUnit(ALocation currLoc, List<AEntityCharacter> groupToMove, ATileCoord tileCoord, ref List<ALocation> completePathLocList, out float moveCost)
        {
            // The path of the group (as fast as its slowest unit) to tileCoord, start tile first,
            // cut where the slowest unit's move points for this turn run out; moveCost is the cost
            // of the whole path. False when there is no path.
            moveCost = 0f;
            if (completePathLocList == null)
            {
                completePathLocList = new List<ALocation>();
            }
            completePathLocList.Clear();
            if (currLoc == null || groupToMove == null || groupToMove.Count == 0)
            {
                return false;
            }
            AEntityCharacter slowest = GetLeastMoveableUnit(groupToMove);
            // An air army flies over any terrain, no further than its air range (its units' path parameters)
            APathParams pathParams = slowest.UseAirMovement() ? GeneratePathParamsForUnits(groupToMove) : GeneratePathParams(groupToMove, APathManager.cPathCostUnlimited, true);
            float pathCost;
            List<ATileCoord> path = APathManager.Instance.FindPathImmediate(currLoc.TileCoord, tileCoord, pathParams, out pathCost, slowest);
            if (path == null || path.Count == 0)
            {
                return false;
            }
            List<ATileCoord> steps = new List<ATileCoord>(path);
            moveCost = pathCost;
            float movesLeft = slowest.GetMoveStat();
            float spent = 0f;
            ATileCoord prev = currLoc.TileCoord;
            completePathLocList.Add(currLoc);
            foreach (ATileCoord coord in steps)
            {
                if (coord.Equals(currLoc.TileCoord))
                {
                    continue;
                }
                float stepCost = pathParams.UseTerrainCost ? APathManager.Instance.GetCost(slowest, prev.GetHashCode(), coord.GetHashCode()) : 1f;
                // A unit with any move points left may always take one step
                if (spent > 0f && spent + stepCost > movesLeft)
                {
                    break;
                }
                if (movesLeft <= 0f)
                {
                    break;
                }
                ALocation loc = AMapController.Instance.GetLocation(coord);
                if (loc == null)
                {
                    break;
                }
                completePathLocList.Add(loc);
                spent += stepCost;
                prev = coord;
            }
            // A path that takes a step is moved (the move command follows): its undo restores the
            // group as it was before its target is written or reset
            AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(slowest.GetPlayer());
            if (undoMan != null && completePathLocList.Count > 1)
            {
                undoMan.CaptureUnitList(groupToMove);
            }
            // What is left for later turns is kept as the group's multi-turn move target
            if (!prev.Equals(tileCoord))
            {
                slowest.SetMultiTurnMoveTarget(tileCoord, true);
            }
            else
            {
                ResetGroupPendingDestinationAndMTM(groupToMove, slowest);
            }
            if (completePathLocList.Count == 1)
            {
                completePathLocList.Clear();
            }
            return true;
        }

        public void SetMultiTurnMoveTarget(ATileCoord prevDestination, bool p1)
        {
            // p1: the whole army takes the target
            List<AEntityCharacter> units = p1 ? GetArmyUnits(false, false) : new List<AEntityCharacter> { this };
            foreach (AEntityCharacter unit in units)
            {
                unit.GetComponent<AGameData>().SetBaseValue(cMultiTurnMoveTarget, prevDestination.ToString());
            }
        }

        public static void ResetGroupPendingDestinationAndMTM(List<AEntityCharacter> groupToMove, AEntityCharacter leastMoveableUnit)
        {
            foreach (AEntityCharacter unit in groupToMove)
            {
                unit.GetComponent<AGameData>().RemoveStringValue(cMultiTurnMoveTarget);
            }
        }

        public string GetAttachedLeaderName()
        {
            // The name of a leader unit standing in this unit's army, or empty
            foreach (AEntityCharacter unit in GetArmyUnits(false, false))
            {
                if (unit.HasTag(cTagLeader))
                {
                    return unit.GetDisplayName();
                }
            }
            return "";
        }

        public int GetRevealRadius()
        {
            // StatRevealRadius, one tile when the unit has none
            AGameData gd = GetComponent<AGameData>();
            return (gd != null && gd.HasKey(cStatRevealRadius)) ? gd.GetFloatValueAsInt(cStatRevealRadius) : 1;
        }

        public void ClearArmyGuardStatus()
        {
            // The whole army wakes up: no unit keeps its guard flags
            foreach (AEntityCharacter unit in GetArmyUnits(false, false))
            {
                AGameData gd = unit.GetComponent<AGameData>();
                if (gd != null && gd.HasBaseValue(cArmyGuardStatus))
                {
                    gd.SetBaseValue(cArmyGuardStatus, 0f);
                }
            }
        }

        public bool CanContinueMultiTurnMove()
        {
            ATileCoord target;
            if (!GetMultiTurnMoveTarget(out target) || CurrentLoc == null)
            {
                return false;
            }
            return GetMoveStat() > 0f && !CurrentLoc.TileCoord.Equals(target);
        }

        /// <summary>
        /// The healthy combat power scaled by the health fraction (as combat effectiveness is);
        /// nothing for a dead or routed unit.
        /// </summary>
        public float GetCombatPower()
        {
            if (!IsUnbroken())
            {
                return 0f;
            }
            return GetHealthyCombatPower() * GetHealthFrac();
        }

        public void SetStackSplitDeselectFlagStatus(bool deselectStatus)
        {
            StackSplitDeselectFlag = deselectStatus;
        }

        public void SetUnitModelVisibility(bool shouldBeActive)
        {
            UnitModelVisible = shouldBeActive;
        }

        public void UpdateArmyMarkerVisibility(bool shouldBeActive, int visualizedPlayerNum)
        {
            // The army marker shows with the models, where the viewing player sees the unit
            ArmyMarkerVisible = shouldBeActive && IsSeenBy(visualizedPlayerNum);
        }

        public void ReturnHome()
        {
            // The unit goes back to the nearest of its player's cities; with no city to go to it is
            // disbanded
            APlayer plr = GetPlayer();
            ALocation home = null;
            int bestDist = int.MaxValue;
            if (plr != null)
            {
                foreach (ACity city in plr.GetAllCities())
                {
                    AEntityTile cityTile = (city != null) ? city.GetTile() : null;
                    ALocation loc = (cityTile != null) ? cityTile.CurrentLoc : null;
                    if (loc == null)
                    {
                        continue;
                    }
                    int dist = (CurrentLoc != null) ? CurrentLoc.TileCoord.TileDistance(loc.TileCoord) : 0;
                    if (dist < bestDist)
                    {
                        bestDist = dist;
                        home = loc;
                    }
                }
            }
            if (home == null)
            {
                DestroyEntity();
                return;
            }
            if (home == CurrentLoc)
            {
                return;
            }
            MoveResult moveResult;
            MoveTo(home, false, false, false, false, false, out moveResult, false);
        }

        /// <summary>
        /// Puts the unit on targetLoc at once (one step of a move order, a retreat or an advance
        /// after combat): it leaves its location, joins the target's and counts as moved this turn.
        /// The step costs the unit its move points for the target tile (never below zero), and the
        /// unit's sight (GetRevealRadius) reveals the tiles around the target. Audio is not handled here.
        /// </summary>
        public void MoveTo(ALocation targetLoc, bool p1, bool p2, bool p3, bool p4, bool p5, out MoveResult moveResult, bool p7)
        {
            if (targetLoc == null || targetLoc == CurrentLoc)
            {
                moveResult = MoveResult.MV_AlreadyPresent;
                return;
            }
            ALocation fromLoc = CurrentLoc;
            if (CurrentLoc != null)
            {
                CurrentLoc.RemoveEntity(this, false);
            }
            targetLoc.AddEntity(this, false);
            AGameData data = GetComponent<AGameData>();
            if (data != null)
            {
                data.SetBaseValueAsBool(cMovedThisTurn, true);
                if (fromLoc != null && APathManager.Instance != null && data.HasBaseValue(cStatMovement))
                {
                    float cost = APathManager.Instance.GetCost(this, fromLoc.TileCoord.GetHashCode(), targetLoc.TileCoord.GetHashCode());
                    data.SetBaseValue(cStatMovement, Mathf.Max(0f, GetMoveStat() - cost));
                }
            }
            // The tiles in sight are revealed, and the players whose borders or entities stand there are met both ways
            APlayer plr = GetPlayer();
            foreach (ATileCoord tc in AMapController.GetTileCoordsInArea(targetLoc.TileCoord, GetRevealRadius()))
            {
                ALocation seen = AMapController.Instance.GetLocation(tc);
                if (seen == null || plr == null || !plr.IsReal())
                {
                    continue;
                }
                seen.SetRevealed(true, PlayerNum);
                List<int> holders = seen.Entities.ConvertAll(e => e.PlayerNum);
                holders.Add(seen.PlayerNum);
                foreach (int otherNum in holders)
                {
                    APlayer other = AGame.Instance.GetPlayer(otherNum);
                    if (other != null && other != plr && other.IsReal())
                    {
                        plr.SetDiscoveredPlayer(otherNum, true);
                        other.SetDiscoveredPlayer(PlayerNum, true);
                    }
                }
            }
            moveResult = MoveResult.MV_Allowed;
        }

        public void AdjustForTerrainHeight()
        {
            // The unit stands on its tile's surface
            if (CurrentLoc == null)
            {
                return;
            }
            Vector3 pos = transform.position;
            pos.y = CurrentLoc.transform.position.y;
            transform.position = pos;
        }

        public void UpdateArmyMarkerPowerLevel(int unitCount, string tooltipText, bool p2)
        {
            ArmyMarkerUnitCount = unitCount;
            ArmyMarkerTooltip = tooltipText;
            IsArmyMarkerPrimary = p2;
        }

        public void SetUnitPositionAndFacing(int formationIndex, Vector3 newPos, Vector3 groupfacing, bool ignoreInterpolation, bool clearLocalOffset)
        {
            FormationIndex = formationIndex;
            transform.position = newPos;
            if (groupfacing != Vector3.zero)
            {
                transform.rotation = Quaternion.LookRotation(groupfacing);
            }
        }

        public void SetTeamMarkerOffset(Vector3 hexCenter, Vector3 edgeCenter, int formationIndex, int unitCount)
        {
            // The team marker sits toward the hex edge
            FormationIndex = formationIndex;
            TeamMarkerOffset = edgeCenter - hexCenter;
        }

        public static bool DoesMoveCauseAmphibiousAssault(AEntityCharacter pathUnit, ALocation nextLoc, bool allowPathThroughBlackmap)
        {
            // A ship carrying combat troops that moves onto land held by hostile units (or a hostile city)
            if (pathUnit == null || nextLoc == null || !HasUnitWithAmphibiousAssaultAbility(new List<AEntityCharacter> { pathUnit }))
            {
                return false;
            }
            if (!allowPathThroughBlackmap && !nextLoc.GetIsRevealed(pathUnit.PlayerNum))
            {
                return false;
            }
            if (!nextLoc.CanMoveToByType(MovementType.MT_Land, pathUnit.PlayerNum))
            {
                return false;
            }
            return GetMoveResultForLocation(new List<AEntityCharacter> { pathUnit }, nextLoc, pathUnit.PlayerNum, false, true, false, true, false, false, true) == MoveResult.MV_WaterToGroundCombat;
        }

        public static bool DoesMoveCauseNavalBombardment(AEntityCharacter pathUnit)
        {
            // A warship that shells the shore from the water
            return pathUnit != null && HasUnitWithNavalBombardmentAbility(new List<AEntityCharacter> { pathUnit });
        }

        public static MovementType GetArmyMovementType(List<AEntityCharacter> army)
        {
            // One kind of movement for the whole army, else none that suits all
            MovementType mt = MovementType.MT_Unspecified;
            foreach (AEntityCharacter unit in army)
            {
                MovementType unitMt = unit.GetMovementType();
                if (mt == MovementType.MT_Unspecified)
                {
                    mt = unitMt;
                }
                else if (mt != unitMt)
                {
                    return MovementType.MT_None;
                }
            }
            return mt;
        }

        /// <summary>
        /// Rebuilds the unit's combat modifiers from its player's game values: the fortify factors
        /// for a fortified unit (defense when defending, attack) and the amphibious factors for an
        /// attack from water onto land.
        /// </summary>
        public void SetupCombatModifiers()
        {
            CombatModifiers.Clear();
            APlayer plr = GetPlayer();
            if (plr == null)
            {
                return;
            }
            AddGameValueCombatModifier(plr, APlayer.cGameValueFortifyDefenseFactor, ACombatManager.cModStatDefense, CombatRole.CR_Defender, ACombatModifierType.CMT_GameData, ACombatManager.cDataIsFortified);
            AddGameValueCombatModifier(plr, APlayer.cGameValueFortifyAttackFactor, ACombatManager.cModStatAttack, CombatRole.CR_Any, ACombatModifierType.CMT_GameData, ACombatManager.cDataIsFortified);
            AddGameValueCombatModifier(plr, APlayer.cGameValueAmphibAttackFactor, ACombatManager.cModStatAttack, CombatRole.CR_Attacker, ACombatModifierType.CMT_Amphibious, null);
            AddGameValueCombatModifier(plr, APlayer.cGameValueAmphibDefenseFactor, ACombatManager.cModStatDefense, CombatRole.CR_Attacker, ACombatModifierType.CMT_Amphibious, null);
        }

        private void AddGameValueCombatModifier(APlayer plr, string gameValue, string modStat, CombatRole role, ACombatModifierType condType, string condParam)
        {
            // A factor of 1 changes nothing and is left out
            if (!plr.TryGetGameValue(gameValue, out float factor) || factor == 1f)
            {
                return;
            }
            ACombatModifier modifier = new ACombatModifier();
            modifier.ModStat = modStat;
            modifier.ModVal = factor;
            modifier.ModOp = EffectOperator.MUL;
            modifier.ModConditions.Add(new ACombatModifierCondition { ModType = ACombatModifierType.CMT_Role, ModRole = role });
            modifier.ModConditions.Add(new ACombatModifierCondition { ModType = condType, ModParam = condParam, IsTagParam = false });
            if (!CombatModifiers.ContainsKey(modStat))
            {
                CombatModifiers.Add(modStat, new List<ACombatModifier>());
            }
            CombatModifiers[modStat].Add(modifier);
        }

        /// <summary>
        /// The unit's combat modifiers on modStat (ACombatManager.cModStatAttack/Defense), or null.
        /// </summary>
        public List<ACombatModifier> GetCombatModifiers(string modStat)
        {
            CombatModifiers.TryGetValue(modStat, out List<ACombatModifier> modifiers);
            return modifiers;
        }

        /// <summary>
        /// Every combat modifier of the unit, for the combat capture.
        /// </summary>
        public List<ACombatModifier> GetAllCombatModifiers()
        {
            List<ACombatModifier> all = new List<ACombatModifier>();
            foreach (List<ACombatModifier> modifiers in CombatModifiers.Values)
            {
                all.AddRange(modifiers);
            }
            return all;
        }

        public AEntityCharacter GetContainerUnit()
        {
            return FindUnitByUniqueID(GetComponent<AGameData>().GetStringValue(cContainerUnit));
        }

        public AEntityTile GetDeployedTile()
        {
            string tileID = GetComponent<AGameData>().GetStringValue(cDeployedTile);
            if (string.IsNullOrEmpty(tileID))
            {
                return null;
            }
            List<AEntityTile> tiles = new List<AEntityTile>();
            AGame.Instance.EntityRegistry.GetEntitiesByType(tiles, null, false, -1, t => t.GetUniqueID() == tileID);
            return tiles.Count > 0 ? tiles[0] : null;
        }

        public void OnUnitSpawned(bool newEntChar)
        {
            // The unit's age (TurnsSinceSpawned) counts from here
            GetComponent<AGameData>().SetBaseValue(cSpawnTurn, AGame.Instance.TurnCount);
            // An AI player's new unit joins its army groups
            APlayer plr = GetPlayer();
            APlayerAI ai = (plr != null && plr.PlayerType == APlayerType.PT_AI) ? plr.GetComponent<APlayerAI>() : null;
            if (ai != null)
            {
                ai.OnUnitSpawned(this);
            }
        }

        public override void OnGameDataChange(string dataName, float deltaVal)
        {
            base.OnGameDataChange(dataName, deltaVal);
            // The multi-turn move action: the unit asks for its path on toward its target
            if (dataName == cHasMultiTurnMove)
            {
                AGame.Instance.RequestPathUnit(new APathRequestParams(this));
            }
        }

        public void RemoveRevealingTile(ARevealCloudCover p0)
        {
            RevealingCloudCovers.Remove(p0);
        }

        public void AddRevealingTile(ARevealCloudCover p0)
        {
            if (!RevealingCloudCovers.Contains(p0))
            {
                RevealingCloudCovers.Add(p0);
            }
        }

        // Unit game data: the turn it appeared, its neutral subtype, its multi-turn move target, its sight
        public static string cNeutralSubtype = "NeutralSubtype";
        public static string cStatRevealRadius = "StatRevealRadius";

        // Set while a stack split should deselect the units left behind
        public bool StackSplitDeselectFlag;

        protected static AEntityCharacter FindUnitByUniqueID(string uniqueID)
        {
            if (string.IsNullOrEmpty(uniqueID))
            {
                return null;
            }
            List<AEntityCharacter> units = new List<AEntityCharacter>();
            AGame.Instance.EntityRegistry.GetEntitiesByType(units, null, false, -1, u => u.GetUniqueID() == uniqueID);
            return units.Count > 0 ? units[0] : null;
        }
    }

}
