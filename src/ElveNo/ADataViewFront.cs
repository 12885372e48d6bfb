using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Runtime state (threats, targets, power ratings) is excluded from serialization; only ID,
    /// type, coords and radius persist, and PostLoad rebuilds the rest.
    /// </summary>
    [Serializable]
    public class ADataViewFront
    {
        public int FrontID;
        public ADataViewFrontType FrontType;
        [NonSerialized][XmlIgnore] public ACity FrontRegion;
        /// <summary>
        /// Stands in for FrontRegion on save, since the city reference itself is not serialized;
        /// PostLoad resolves it back through the map tile.
        /// </summary>
        public ATileCoord FrontRegionCoord; // For serialization only
        public ATileCoord TileCoord;
        public int TileRadius;

        /// <summary>
        /// Keyed by an int per threat source; every value is summed into GetTotalThreat, and any
        /// entry above zero makes HasAnyThreat true.
        /// </summary>
        [NonSerialized][XmlIgnore] public Dictionary<int, float> ThreatLevels = new Dictionary<int, float>();       // An amount that increases the priority of creating/sending armies to the front.  If the city is dedicating defenses, this will cause more defending troops to appear more quickly.
        [NonSerialized][XmlIgnore] public List<ADataViewArmy> Threats = new List<ADataViewArmy>();                  // A list of enemy forces in the region.  Also includes enemy forces that we see in the area while in move range of the front.
        [NonSerialized][XmlIgnore] public float CityDefenses;                                                       // A strength rating for defenses in the city.  If over 0, will cause troops to appear in the city.  Higher value will increase the rate at which units spawn.
        [NonSerialized][XmlIgnore] public List<int> AttackTargets = new List<int>();                                // Specific tiles we might be able to attack!
        [NonSerialized][XmlIgnore] public float Importance;                                                         // The more important it is, the higher priority we give to defending.
        [NonSerialized][XmlIgnore] public float Priority;                                                           // An amount that increases the priority of creating/sending armies to the front.  Scales with how close to a city you are.


        /// <summary>
        /// Leaves CityDefenses, AttackTargets and Priority untouched, so a front can still report
        /// threat through CityDefenses after this.
        /// </summary>
        public void ClearThreat()
        {
            ThreatLevels.Clear();
            Threats.Clear();
        }

        public float GetTotalThreat()
        {
            // City defenses count as threat, so a defended front with no enemies still has a
            // positive total and blocks relocation.
            float theSum = CityDefenses;

            foreach (int aKey in ThreatLevels.Keys)
            {
                theSum += ThreatLevels[aKey];
            }

            return theSum;
        }

        public bool HasAnyThreat(bool includeCityDefenses = true)
        {
            // Callers that pass false ask only about ThreatLevels, ignoring the city's own defense
            // rating.
            if (includeCityDefenses && (CityDefenses > 0))
                return true;

            foreach (int aKey in ThreatLevels.Keys)
            {
                if (ThreatLevels[aKey] > 0)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Returns true if the passed army is within TileRadius of the front
        /// </summary>
        /// <param name="forArmy"></param>
        /// <returns></returns>
        public bool IsRelevantTo(ADataViewArmy forArmy)
        {
            // The radius is inclusive: an army exactly TileRadius tiles away counts as relevant.
            if (GetDistance(forArmy) <= TileRadius)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true if the passed entity is within TileRadius of the front
        /// </summary>
        /// <param name="forEntity"></param>
        /// <returns></returns>
        public bool IsRelevantTo(ADataViewEntity forEntity)
        {
            if (GetDistance(forEntity.KnownPosition) <= TileRadius)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the smallest distance from any army of this group to the front
        /// </summary>
        /// <param name="forArmy">AArmy.</param>
        public int GetDistance(AArmyGroup forArmy)
        {
            // With no stacks the loop never runs and int.MaxValue comes back, which fails any
            // TileRadius comparison.
            int theMinVal = int.MaxValue;

            for (int i = 0; i < forArmy.Stacks.Count; i++)
            {
                AArmyStack stack = forArmy.Stacks[i];
                int theDist = GetDistance(stack.TileCoord);

                if (theDist < theMinVal)
                    theMinVal = theDist;
            }

            return theMinVal;
        }

        /// <summary>
        /// Returns the distance from the passed army to the front
        /// </summary>
        /// <param name="forArmy">AArmy.</param>
        public int GetDistance(ADataViewArmy forArmy)
        {
            ATileCoord theCoord = forArmy.GetTileCoord();
            return GetDistance(theCoord);
        }

        public int GetDistance(ATileCoord armyCoord)
        {
            // Starts from the front's own tile, then friendly regions may lower it to the nearest
            // of the city tile or any town tile.
            int theMinDist = armyCoord.TileDistance(TileCoord, true);

            if (FrontRegion != null && FrontType == ADataViewFrontType.DVF_FriendlyRegion)
            {
                // Skips the city tile when it is the front tile, since that distance was already
                // taken above.
                if (!FrontRegion.GetTileCoord().Equals(TileCoord))
                {
                    int theCityDist = FrontRegion.GetTileCoord().TileDistance(armyCoord, true); // true -> account for ocean tile crossings

                    if (theCityDist < theMinDist)
                        theMinDist = theCityDist;
                }

                foreach (ATown aTown in FrontRegion.GetTowns())
                {
                    int theTownDist = aTown.GetTileCoord().TileDistance(armyCoord, true);   // true -> account for ocean tile crossings

                    if (theTownDist < theMinDist)
                        theMinDist = theTownDist;
                }
            }

            return theMinDist;
        }


        /// <summary>
        /// Determines whether or not we can move troops away from this front to reinforce elsewhere.
        /// </summary>
        /// <returns><c>true</c> if this instance allow relocation; otherwise, <c>false</c>.</returns>
        public bool AllowRelocation()
        {
            float threat = GetTotalThreat();

            // Any positive total, including city defenses alone, keeps troops here; a zero or
            // negative total allows relocation.
            if (threat > 0)
                return false;
            else
                return true;
        }


        /// <summary>
        /// Returns a list of hashed coords of the data view entities within range of the front,
        /// plus the front's attack targets if requested.
        /// </summary>
        public List<int> GetThreatStacks(APlayerAIDataView dataView, bool includeAttackTargets)
        {
            // Holds position hashes, not entity IDs, so several entities on one tile collapse into
            // a single entry.
            List<int> theStackList = new List<int>();

            foreach (ADataViewEntity aThreat in GetThreatDataViewEntities(dataView))
            {
                if (aThreat.IsValid())
                {
                    int theHash = aThreat.KnownPosition.GetHashCode();

                    if (!theStackList.Contains(theHash))
                        theStackList.Add(theHash);
                }
            }

            if (includeAttackTargets)
            {
                foreach (int anAttackTarget in AttackTargets)
                {
                    // Attack targets are the same coord hashes, so a target already occupied by a
                    // threat is not added twice.
                    if (!theStackList.Contains(anAttackTarget))
                        theStackList.Add(anAttackTarget);
                }
            }

            return theStackList;
        }


        /// <summary>
        /// Returns the data view entities whose known position is within TileRadius of the front.
        /// </summary>
        public List<ADataViewEntity> GetThreatDataViewEntities(APlayerAIDataView dataView, bool hostileOnly = false)
        {
            List<ADataViewEntity> theList = new List<ADataViewEntity>();

            // Every entity in range is returned regardless of owner; hostileOnly is not applied
            // here.
            foreach (ADataViewEntity aStack in dataView.Entities.Values)
            {
                if (IsRelevantTo(aStack))
                    theList.Add(aStack);
            }

            return theList;
        }


        /// <summary>
        /// Returns the sum of all power within the threat zone for the passed player.  If includeEnRoute is true, also includes enroute armies not technically in the zone yet.
        /// </summary>
        public float GetCombinedPower(APlayerAI plrAI, bool forFriendly, bool includeEnRoute)
        {
            float powerSum = 0;

            if (forFriendly)
            {
                // Friendly power counts groups assigned to this front, not whatever happens to
                // stand inside the radius.
                AArmyGroupController agc = plrAI.GetComponent<AArmyGroupController>();
                List<AArmyGroup> theGroups = agc.GetAllGroupsAssignedToFront(this);

                for (int i = 0; i < theGroups.Count; i++)
                {
                    AArmyGroup aGroup = theGroups[i];

                    // Groups without a role cannot report arrival, so they are left out of the
                    // sum.
                    if (aGroup.Role == null)
                        continue;

                    if (includeEnRoute == false && !aGroup.Role.HasArrived())
                        continue;

                    float theStackPower = aGroup.GetCombatPower();
                    powerSum += theStackPower;
                }
            }
            else
            {
                APlayerAIDataView theDataview = plrAI.GetDataView();
                foreach (ADataViewEntity aThreat in GetThreatDataViewEntities(theDataview))
                {
                    bool isOwn;
                    float theEntityPower = aThreat.GetCombatPower(out isOwn);
                    // Own entities add nothing to this call's total and are removed below.
                    if (!isOwn)
                        powerSum += theEntityPower;

                    if (isOwn)
                        theDataview.RemoveEntity(aThreat.EntityID);          // This is definitely not a threat and doesn't need to be there -- plus, it can cause problems (infinite loops) if the backface scan tries to scan off the end of a landmass.
                }
            }

            return powerSum;
        }


        /// <summary>
        /// Returns the sum of all air power within the threat zone for the passed player.
        /// </summary>
        public float GetEnemyAirPower(APlayerAI plrAI)
        {
            float powerSum = 0;

            APlayerAIDataView theDataview = plrAI.GetDataView();
            foreach (ADataViewEntity aThreat in GetThreatDataViewEntities(theDataview))
            {
                bool isOwn;
                aThreat.GetCombatPower(out isOwn);
                // Own entities add nothing to the enemy's air power.
                if (!isOwn)
                    powerSum += aThreat.GetAirPower();
            }            

            return powerSum;
        }


        public void PostLoad()
        {
            // Reconnect frontregion
            if(FrontRegionCoord.IsValid())
            {
                // A tile that no longer resolves leaves FrontRegion null, and the front then acts
                // as a non-region front.
                AEntityTile theTile = AMapController.Instance.GetTile(FrontRegionCoord);

                if(theTile != null)
                    FrontRegion = theTile.GetComponent<ACity>();
            }

            // Init some things
            ThreatLevels = new Dictionary<int, float>();
            // Non-serialized collections are not restored on load and must be rebuilt here before
            // any threat or target code touches them.
            Threats = new List<ADataViewArmy>();
            AttackTargets = new List<int>();
        }


        public void AddAttackTarget(ATileCoord attackCoord)
        {
            // Targets are stored by coord hash and looked up later through GetMapTile, so the hash
            // must match the one the map controller uses.
            int theHash = attackCoord.GetHashCode();

            if (AttackTargets.Contains(theHash))
                return;

            AttackTargets.Add(theHash);
        }


        /// <summary>
        /// Returns the attack targets of this front that are currently valid targets for attack
        /// </summary>
        public List<int> GetValidatedAttackTargets( APlayer usePlayer, bool requireWar )
        {
            List<int> theTargets = new List<int>();
            foreach (int aTargetHash in AttackTargets)
            {
                if( ValidateAttackTarget(aTargetHash, usePlayer, requireWar) )
                    theTargets.Add(aTargetHash);
            }
            return theTargets;
        }


        public bool ValidateAttackTarget( int checkCoordHash, APlayer usePlayer, bool requireWar = true )
        {
            // A hash that no longer maps to a tile gives null, which the overload below rejects.
            AEntityTile checkTile = AMapController.Instance.GetMapTile(checkCoordHash);
            return ValidateAttackTarget(checkTile, usePlayer, requireWar);
        }


        public bool ValidateAttackTarget( AEntityTile checkTile, APlayer usePlayer, bool requireWar = true )
        {
            if (checkTile == null)
                return false;   // This is possible if the enemy attacked us and entered our territory.

            DiplomaticRelationship theRelationship = usePlayer.GetDiplomaticRelationship(checkTile.PlayerNum);

            // War or anything at or beyond it on the relationship scale passes;
            // UpdateAttackTargets skips this check by passing false.
            if (requireWar && !APlayer.CompareRelationships(theRelationship, DiplomaticRelationship.DR_War, EffectOperator.GTE))
                return false;

            // We're good if the tile itself has a resource that can be stolen
            if (checkTile.HasTag(APlayerAI.cAIAttackTarget, false))
                return true;

            // Or we're good if the tile has an improvement with a stealable resource
            if (checkTile.HasTileImprovementWithTag(APlayerAI.cAIAttackTarget, true))
                return true;

            return false;
        }


        /// <summary>
        /// Call this on a region when we want to find all region tiles that will potentially count to attack the passed civ
        /// </summary>
        public void UpdateAttackTargets(APlayer usePlayer)
        {
            ACity theCity = FrontRegion;
            // Cleared first so targets from an earlier owner or relationship never survive a
            // rebuild.
            AttackTargets.Clear();

            // No attack target if we don't own any tiles
            if (theCity == null)
            {
                // Without a city only the front's own tile is considered as a target.
                int theHash = TileCoord.GetHashCode();

                if (ValidateAttackTarget(theHash, usePlayer, false))
                    AttackTargets.Add(theHash);

                return;
            }


            // Search all tiles in the region
            List<AEntityTile> theTiles = AMapController.Instance.GetAllTilesInRegion(theCity);

            foreach (AEntityTile aTile in theTiles)
            {
                if (ValidateAttackTarget(aTile, usePlayer, false))
                    AttackTargets.Add(aTile.CurrentLoc.TileCoord.GetHashCode());
            }
        }

        /// <summary>
        /// Returns the front's current PlayerNum, or 0 if there isn't one
        /// </summary>
        public int GetFrontPlayer()
        {
            // Zero also results when PostLoad could not reconnect the region.
            ACity frontCity = FrontRegion;

            if (frontCity == null)
                return 0;

            return frontCity.PlayerNum;
        }
    }
}
