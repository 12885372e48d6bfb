using System;
using System.Collections.Generic;
using UnityEngine;

using ElveNo;

namespace ElveNo
{
    /// <summary>
    /// Represents the build queue of a city streamlined with the AEntityInfo data.
    /// </summary>
    public class AProductionQueue // this entity info wrapper is important as we have work around info attached to the entityinfo that shouldn't persist
    {
        // entity info corresponding to positions in the queue
        protected List<AEntityInfo> ProductionQueue = new List<AEntityInfo>();

        protected GameObject AttachedToObj;
        protected int SpawnPlayerNum; // player number to spawn new units under, typically the city owner, but when a player owns multiple religions this should be changed
        private YieldPredictDelegate ProdGeneratorFunc;

        public static string cAutoRepeatProductionQueue = "AutoRepeatProductionQueue";

        /// <summary>
        /// We are doing this post Awake as our parent gameobject will not be initialized when we are added 
        /// as a datamember.
        /// </summary>
        /// <param name="attachTo"></param>
        /// <param name="forPlayer"></param>
        public void Init(GameObject attachTo, int forPlayer, YieldPredictDelegate pgd)
        {
            AttachedToObj = attachTo;
            ProdGeneratorFunc = pgd;
            SpawnPlayerNum = forPlayer;
        }

        public List<AEntityInfo> GetProductionQueue()
        {
            return ProductionQueue;
        }

        public void SetSpawnPlayer(int playerNum)
        {
            SpawnPlayerNum = playerNum;
        }

        /// <summary>
        /// This is the amount of production available for the item at the front of
        /// production queue.
        /// </summary>
        /// <returns></returns>
        public float GetOneTimeIncome()
        {
            if (AttachedToObj == null)
            {
                return 0f;
            }
            AGameData gd = AttachedToObj.GetComponent<AGameData>();
            float stored = gd.GetFloatValue(ACity.cOverflowProductionPoints, 0f); // this is the production we carried over from last turn, typically this would be 0 when a queue item completes
            float currIncome = gd.GetFloatValue(ACity.cProductionPoints, 0f);
            return stored + currIncome;
        }

        /// <summary>
        /// Turns are computed as ceil((cost - (progress + one-time income)) / predicted income) and
        /// clamped to at least 1. Example: cost 50, progress 10, one-time 5, income 10 gives
        /// ceil(3.5) = 4. Zero income reports -1 turns, like the overload below.
        /// </summary>
        public void GetProductionProgress(AEntityInfo ei, out float prodPts, out float prodPtsNeeded, out float prodPtsIncomePredicted, out int prodTurns)
        {
            ACity attachedOn = AttachedToObj.GetComponent<ACity>();

            prodPtsNeeded = GetCost(ei, attachedOn);
            prodPts = GetProductionPoints(ei);

            float oneTimeIncome = GetOneTimeIncome();

            float predNetProduction = ProdGeneratorFunc.Invoke();
            prodPtsIncomePredicted = predNetProduction + oneTimeIncome;

            float remCost = prodPtsNeeded - (prodPts + oneTimeIncome);

            // A zero income reports -1 turns instead of dividing by zero.
            if (predNetProduction == 0)
            {
                prodTurns = -1;
                return;
            }
            prodTurns = Mathf.CeilToInt(remCost / (float)(predNetProduction)); // if the income is 0, we return a negative turns left
            
            if (prodTurns < 1)
            {
                prodTurns = 1;
            }
        }

        public void GetProductionProgress(out float prodPts, out float prodPtsNeeded, out float prodPtsIncomePredicted, out int prodTurns)
        {
            prodPts = 0f;
            prodPtsNeeded = 0f;
            prodPtsIncomePredicted = 0f;
            prodTurns = 0;

            if (AttachedToObj == null)
            {
                ALogger.LogWarning("GetProductionProgress called but attached to null object!");
                return;
            }

            if (ProductionQueue == null)
            {
                ALogger.LogWarning("GetProductionProgress " + AttachedToObj.ToString() + " has null ProductionQueue!");
                return;
            }

            AGameData gd = AttachedToObj.GetComponent<AGameData>();

            float predNetProduction = ProdGeneratorFunc.Invoke();

            float oneTimeIncome = GetOneTimeIncome();
            prodPtsIncomePredicted = predNetProduction + oneTimeIncome;

            // An empty queue reports -1 turns while still filling in the predicted income.
            if (ProductionQueue.Count == 0)
            {
                prodPtsNeeded = 0f;
                prodTurns = -1;
                return;
            }

            prodPtsNeeded = GetCostForQueueItem(0);
            prodPts = GetProductionPointsForQueueItem(0);
            
            // Zero income reports -1 turns instead of dividing by zero. Negative income still
            // reaches the division and clamps to 1.
            if (predNetProduction == 0)
            {
                prodTurns = -1;
                return;
            }

            float remCost = prodPtsNeeded - (prodPts + oneTimeIncome);

            prodTurns = Mathf.CeilToInt(remCost / (float)(predNetProduction)); // if the income is 0, we return a negative turns left
            if (prodTurns < 1)
            {
                prodTurns = 1;
            }

        }

        public AEntityInfo GetEntityInfoForQueueItem(int queueIndex)
        {
            // Only the upper bound is checked; a negative index throws.
            if (queueIndex >= ProductionQueue.Count) { return null; }
            return ProductionQueue[queueIndex];
        }

        /// <summary>
        /// Returns progress for the first queued item in the given upgrade line, or 0 when none
        /// match.
        /// </summary>
        public float GetProgressByUpgradeLine(string upgradeLine)
        {
            for (int i = 0; i < ProductionQueue.Count; i++)
            {
                AEntityInfo ei = ProductionQueue[i];
                string currUpgLine;
                int currTier;
                if (ei.IsInUpgradeLine(out currUpgLine, out currTier))
                {
                    if (currUpgLine.CompareTo(upgradeLine) == 0)
                    {
                        return GetProductionPoints(ei);
                    }
                }
            }
            return 0f;
        }

        public bool HasProductionProgress(AEntityInfo ei)
        {
            if (GetProductionPoints(ei) > 0f)
            {
                return true;
            }
            return false;
        }

        public float GetProductionPointsForQueueItem(int queueIndex)
        {
            AEntityInfo ei = ProductionQueue[queueIndex];
            return GetProductionPoints(ei);
        }

        /// <summary>
        /// Progress is stored per entity ID on the city's game data under
        /// "ProductionProgress-&lt;ID&gt;". Two queue entries with the same ID therefore share one
        /// progress value.
        /// </summary>
        public float GetProductionPoints(AEntityInfo targetInfo)
        {
            if (AttachedToObj == null)
            {
                ALogger.LogWarning("Production queue being called on target " + targetInfo.ID + " but attached to null!");
                return 0f;
            }
            AGameData gd = AttachedToObj.GetComponent<AGameData>();
            string key = string.Format("ProductionProgress-{0}", targetInfo.ID);
            return gd.GetFloatValue(key, 0f);
        }

        public void SetProgressForQueueItem(int queueIndex, float newPts, bool forceCompleteTracker)
        {
            AGameData gd = AttachedToObj.GetComponent<AGameData>();
            AEntityInfo targetInfo = ProductionQueue[queueIndex];
            string key = string.Format("ProductionProgress-{0}", targetInfo.ID);
            gd.SetBaseValue(key, newPts);
            // Every progress write is also reported to the spawn player, so progress is tracked
            // under SpawnPlayerNum rather than necessarily the city owner.
            AGame.Instance.GetPlayer(SpawnPlayerNum).TrackBuildingProgress(this, targetInfo, forceCompleteTracker);
        }

        /// <summary>
        /// Writes 0 but does not notify the player tracker, unlike SetProgressForQueueItem.
        /// </summary>
        public void ResetProgress(AEntityInfo targetInfo) // generally this is used when we are entirely abandoning a build in the queue
        {
            AGameData gd = AttachedToObj.GetComponent<AGameData>();
            string key = string.Format("ProductionProgress-{0}", targetInfo.ID);
            gd.SetBaseValue(key, 0f);
        }

        public bool Validate(ACity forCity)
		{
            if (AttachedToObj == null)
            {
                if (forCity == null)
                {
                    ALogger.LogWarning("Production queue on city NULL is not attached to any object!");
                }
                else
                {
                    AEntityTile parentTile = forCity.GetTile();
                    int playerNum = -999;
                    APlayer p = forCity.GetPlayer();
                    if (p != null)
                    {
                        playerNum = p.PlayerNum;
                    }
                    if (parentTile == null)
                    {
                        ALogger.LogWarning(string.Format("Production queue on city {0}, player {1} with NULL tile is not attached to any object!",
                            forCity, playerNum));
                    }
                    else
                    {
                        ALogger.LogWarning(string.Format("Production queue on city {0}, player {1}, at {2} is not attached to any object!",
                            forCity.GetDisplayName(), playerNum, parentTile.CurrentLoc.TileCoord.ToString()));
                    }
                }
                return false;
            }
            return true;
        }

        public float GetProgress(AEntityInfo targetInfo)
		{
            if (AttachedToObj == null)
            {
                ALogger.LogWarning("Production queue is not attached to any object!");
                return 0f;
            }
            ACity attachedCity = AttachedToObj.GetComponent<ACity>();
            float cost = GetCost(targetInfo, attachedCity);
            float yield = GetProductionPoints(targetInfo);
            // A zero cost counts as fully complete and avoids dividing by zero.
            if (cost == 0) { return 1f; }            
            return yield / cost;
		}
        
        /// <summary>
        /// Lists every stored progress key with the prefix stripped, including entries already
        /// reset to 0.
        /// </summary>
        public Dictionary<string, float> GetUnfinished()
		{
            Dictionary<string, float> returnVal = new Dictionary<string, float>();
            AGameData gd = AttachedToObj.GetComponent<AGameData>();
            string prefix = "ProductionProgress-";
            foreach (AGameDataEntry ent in gd.FindAllWithPrefix(prefix))
			{
                string key = ent.Key;
                key = key.Remove(0, prefix.Length);
                returnVal.Add(key, ent.Value);
			}

            return returnVal;
		}
        
        public float GetCostForQueueItem(int queueIndex)
        {
            if (queueIndex >= ProductionQueue.Count)
            {
                ALogger.LogWarningFormat("GetCostForQueueItem, invalid queueIndex {0}", queueIndex);
                return 0f;
            }
            ACity attachedCity = AttachedToObj.GetComponent<ACity>();
            AEntityInfo targetInfo = ProductionQueue[queueIndex];
            return GetCost(targetInfo, attachedCity);
        }

        /// <summary>
        /// Cost depends on the spawn player, so changing SetSpawnPlayer changes costs for the whole
        /// queue.
        /// </summary>
        public float GetCost(AEntityInfo targetInfo, ACity forCity)
        {
            // this is using the spawning player number as the owner of the code with the game data costs
            APlayer spawnOwnerPlayer = AGame.Instance.GetPlayer(SpawnPlayerNum);
            return targetInfo.GetConstructionCost(spawnOwnerPlayer, ACity.cProductionPoints, forCity);
        }

        public int GetTurnsToBuild(AEntityInfo targetInfo)
        {
            int noTurnsVal = 9999;
            if (targetInfo == null)
            {
                ALogger.LogWarning("GetTurnsToBuild called with null target info!");
                return noTurnsVal;
            }
            if (AttachedToObj == null)
            {
                ALogger.LogWarning("Production queue with target " + targetInfo.ID + " has null AttachedToObj!");
                return noTurnsVal;
            }
            ACity attachedCity = AttachedToObj.GetComponent<ACity>();
            float yield = GetProductionPoints(targetInfo);
            float remaining = GetCost(targetInfo, attachedCity) - yield;
            float predYield = ProdGeneratorFunc.Invoke();
            if (predYield == 0) { return noTurnsVal; }
            // A negative remainder, from progress past cost, can yield 0 or negative turns here
            // because there is no clamp.
            return Mathf.CeilToInt(remaining / predYield); // if the income is 0, we return a negative turns left
        }

        //Acts as a generic build item clearing function of the queue, should always be called by the player class, not from other parts of the city
        public void ClearProductionQueue()
        {
            ProductionQueue.Clear();
        }

        public void RemoveFromProductionQueue(string entID)
        {
            AEntityInfo toRemove = AEntityInfoManager.Instance.Get(entID);
            // Removes only the first entry whose info equals the one looked up by ID.
            ProductionQueue.Remove(toRemove);
        }

        public void RemoveAt(int useIndex)
        {
            if (ProductionQueue.Count <= useIndex)
            {
                ALogger.LogWarning(string.Format("Cannot remove index {0} from production queue of length {1}!", 
                    useIndex, ProductionQueue.Count));
                return;
            }
            ProductionQueue.RemoveAt(useIndex);
        }

        public int GetCount()
        {
            return ProductionQueue.Count;
        }

		public AEntityInfo GetQueuedItem(int useIndex)
        {
			if (useIndex < 0) { return null; }
			if (useIndex >= ProductionQueue.Count) { return null; }
			return ProductionQueue[useIndex];
		}

        // number of duplicates permitted depends on the unit type, in this case units can have 
        // duplicates in the production queue
        protected bool CheckAllowedDuplicate(string entID, AEntityInfo existingItem)
        {
            // Only an exact ID match is a duplicate. Units may repeat; anything else may appear
            // only once.
            if(entID.CompareTo(existingItem.ID) != 0) { return true; } // not a duplicate
            if (existingItem.HasTag(AEntityCharacter.cTagUnit)) { return true;  }
            return false;
        }
        
        //Function used to insert additional entities into the build queue, queue item X will be pushed to X + 1. everything will be cleared down the line that does not fit into the sockets
        public void AddToProductionQueue(string entID, int socketIndex)
        {
            if (socketIndex < 0 || socketIndex > 1)
            {
                ALogger.LogWarning(string.Format("Invalid production queue index {0}!", socketIndex));
                return;
            }
            
            AEntityInfo midItemInfo = AEntityInfoManager.Instance.Get(entID);
            if (midItemInfo == null)
            {
                ALogger.LogWarningFormat("AddToProductionQueue - invalid entity ID {0}", entID);
                return;
            }
            AEntityInfo old0Info = GetQueuedItem(0);
            AEntityInfo old1Info = GetQueuedItem(1);
            // The old items are captured before clearing, because the queue is rebuilt from them.
            ClearProductionQueue();

            if (socketIndex == 0)
            {
                // Inserting at 0 keeps the old second item and drops the old first one, unless it
                // is a disallowed duplicate.
                ProductionQueue.Add(midItemInfo);
                if (old1Info != null && CheckAllowedDuplicate(entID, old1Info))
                {
                    ProductionQueue.Add(old1Info);
                }
            }
            else if (socketIndex == 1)
            {
                // Inserting at 1 keeps the old first item, unless it is a disallowed duplicate,
                // and drops the old second one.
                if (old0Info != null && CheckAllowedDuplicate(entID, old0Info))
                {
                    ProductionQueue.Add(old0Info);
                }
                ProductionQueue.Add(midItemInfo);
            }

            AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshAll);
        }
        
        //Called in the OnPlayerStart of the city, this function will attempt to complete the item at the top of the queue. Only called if the queue is non-empty.
        public float UseProductionPoints(float prodPts, AGameData trackCompletedData, out float consumedPts)
        {
            consumedPts = 0f;
            //Adding the points to the item construction queue first
            if (ProductionQueue.Count == 0) { return prodPts; }
            float cost = 0f;
            float productionPointsSpent = GetProductionPointsForQueueItem(0);
            float newPoints = productionPointsSpent + prodPts;
            AEntityInfo firstInQueue = ProductionQueue[0];
            if (firstInQueue.HasTag(AMapController.cNoFixedConstructionCost))
            {
                // A no-fixed-cost item costs exactly this turn's points, so it completes every
                // turn and consumes all of them.
                cost = prodPts;
            }
            else
            {
                cost = GetCostForQueueItem(0);
            }

            //After pts have been added, need to check if the item's entity info cost has been reached/overbuilt and spawn as many instances as possible
            if (newPoints >= cost)
            {
                AEntityInfo useEntityInfo = ProductionQueue[0];
                if (trackCompletedData != null)
                {
                    trackCompletedData.SetBaseValue(ACity.cJustCompletedInfo, useEntityInfo.ID);
                }
                // Progress is zeroed before the build is spawned, with the tracker forced to
                // completion, so the item cannot be resumed elsewhere.
                SetProgressForQueueItem(0, 0, true); // since we are going to complete this now, we don't want any jittering over to another player to restart this                
                // this is separated so the building function can spawn more than one item out of a production point queue as a cost (projects with 0 prod just go through every turn)
                BuildQueueCompleted(useEntityInfo, newPoints, out bool provideRefund);
                if (provideRefund)
				{
                    // On a refund, progress is restored to one point short of cost, so it
                    // completes again next turn. The item stays at the front and no points are
                    // returned.
                    float grantReturn = cost - 1f;
                    SetProgressForQueueItem(0, grantReturn, false);
                    return 0f;
                }

                // remove the first item
                if (!firstInQueue.HasTag(cAutoRepeatProductionQueue))
                {
                    ProductionQueue.RemoveAt(0);
                }
                // Example: cost 40, spent 30, adding 25 uses 10 points and returns 15 as overflow.
                consumedPts = cost - productionPointsSpent;
                return prodPts - consumedPts;
            }
            SetProgressForQueueItem(0, newPoints, false);
            consumedPts = prodPts;
            return 0f;
        }

        /// <summary>
        /// Projects convert the points spent into resources. Anything else spawns an entity at the
        /// city's spawn location.
        /// </summary>
        public void BuildQueueCompleted(AEntityInfo entInfo, float productionPointsSpent, out bool provideRefund)
        {
            provideRefund = false;
            ACity attachedCity = AttachedToObj.GetComponent<ACity>();
            AEntityTile parentTile = attachedCity.GetTile();
            APlayer p = parentTile.GetPlayer();
            parentTile.ClearPredictedYieldCache();
            ATileCoord useTileCoord = attachedCity.GetSpawnLocation(entInfo);
            if (entInfo.HasTag(ACity.cTagCityProject))
			{
                // This check comes after parentTile has already been dereferenced above, so a null
                // tile throws before reaching it.
                if (parentTile == null || parentTile.IsCity(false) == false)
                {
                    ALogger.LogWarningFormat("Build queue completed project {0} but at invalid coord {1}", entInfo.ID, useTileCoord.ToString());
                    return;
                }
                
                // we didn't completely complete building that item but we built our limit so we will proc the project item completed event though. we didn't pay enough for it to add all of it's returns though

                List<AResourceEntry> completedProjs = ACity.GetCityProjectOutput(entInfo, p);
                foreach (AResourceEntry projRes in completedProjs)
                {
                    // Output scales with spent points. Example: Count 10 with 25 points spent
                    // gives 2.5 times ConvertToAmount.
                    float convAmt = productionPointsSpent / projRes.Count;
                    float toAdd = projRes.ConvertToAmount * convAmt;
                    string useBaseVal = projRes.ConvertToID;
                    // The city prefix is tested first, so a key matching both prefixes goes to the
                    // city data, not the player.
                    if (useBaseVal.StartsWith(AGame.cGameDataResourceCityPrefix))
					{                        
                        AttachedToObj.GetComponent<AGameData>().AdjustBaseValue(useBaseVal, toAdd);
                    }
                    else if (useBaseVal.StartsWith(AGame.cGameDataResourcePrefix))
					{
                        parentTile.GetPlayer().GetComponent<AGameData>().AdjustBaseValue(useBaseVal, toAdd);
                    }
					else
                    {
                        ALogger.LogWarningFormat("Unknown project generation for {0} in {1}", entInfo.ID, parentTile.GetEntityName());
                    }

                }

                return;
            }
            
            APlayer spawnPlayer = AGame.Instance.GetPlayer(SpawnPlayerNum);
            ALocation useLocation = AMapController.Instance.GetLocation(useTileCoord);            
            var prefabName = AEntity.GetPrefabNameForEntityType(entInfo, spawnPlayer, useLocation);           

            if(entInfo.HasTag(ACity.cTagTrainableUnit))
            {
                //Search for an available spot to train the unit within 5 tiles
                useTileCoord = AMapController.Instance.FindNearestLocationWithCapacity(useTileCoord, SpawnPlayerNum, 1, 
                    entInfo.GetMovementType(), entInfo.UnitLayer, 5);
                //If we could not find a location within 5 tiles, exit and refund the production
                if(!useTileCoord.IsValid())
                {
                    provideRefund = true;
                    return;
                }
                useLocation = AMapController.Instance.GetLocation(useTileCoord);
            }

            int popCost = entInfo.GetStartingDataValueAsInt(ACity.cPopulationCost, null);
            if (popCost > 0)
			{
                // The population cost is paid only after a spawn location is confirmed.
                parentTile.GetComponent<ACity>().KillPopulation(popCost, false);
            }

            // at will we need to define the owner of the entity, for now it is the same as whomever is making it
            AEntity newEnt = AEntity.CreateEntity(prefabName, entInfo.ID, useLocation, SpawnPlayerNum, false);
            AEntityCharacter aec = newEnt.GetComponent<AEntityCharacter>();
            if (aec != null)
            {
                // Ownership is reapplied after creation so the spawned character reflects
                // SpawnPlayerNum.
                aec.SetPlayer(SpawnPlayerNum, false); // this is going to force the model to update to the right color and so on
            }

            if (parentTile == null)
            {
                ALogger.LogWarningFormat("production build {0} at {1} but did not have city tile!", newEnt.GetUniqueID(), useTileCoord.ToString());
            }
			else
            {
			    parentTile.GetComponent<ACity>().OnBuildQueueCompleted(newEnt);
            }
            if (aec != null)
            {
                aec.OnUnitSpawned(false);
            }

            // The stack is re-laid out after the new entity joins the location.
            useLocation.UpdateUnitPositions(false, true, false); // recenter all as there's a new unit in a stack, but we are doing it relative to facing the camera

            // Telemetry is sent only when the city tile's owner is human, not based on the spawn
            // player.
            if (p.PlayerType == APlayerType.PT_Human)
            {
                ATelemetryManager.Instance.OnProductionComplete(entInfo, productionPointsSpent);
            }
        }

        //Checks whether an item with the given ID is already in the queue.
        public bool ContainsEntity(string entityID)
		{
			foreach (AEntityInfo currEnt in ProductionQueue)
			{
				if (currEnt.ID.CompareTo(entityID) == 0) { return true; }
			}

			return false;
		}

		public bool IsEmpty()
		{
			if (ProductionQueue.Count == 0)
			{
				return true;
			}
			return false;
		}

        public void CaptureState(out List<string> queueState)
        {
            queueState = new List<string>();
            for (int i = 0; i < ProductionQueue.Count; i++)
			{
                AEntityInfo ei = ProductionQueue[i];
                queueState.Add(ei.ID);
            }
        }

        /// <summary>
        /// Unknown IDs become null entries in the queue, which later queue calls will dereference.
        /// </summary>
        public void ApplyState(List<string> queueState)
        {
            ProductionQueue.Clear();
            for (int i = 0; i < queueState.Count; i++)
            {
                string eiID = queueState[i];
                AEntityInfo ei = AEntityInfoManager.Instance.Get(eiID);
                ProductionQueue.Add(ei);
            }
        }
    }
}
