using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace ElveNo
{
    #region WorkerInfo
    // work-around for the fact that Unity won't let you serialize a Dictionary.
    // (could do the key-values version, but then you couldnt give a 10: a in inspector, if you ever wanted to.
    /// <summary>
    /// struct for holding a worker type + extra data combo (the data is currently for AUnitActions, like balloon, mining camp, etc)
    /// </summary>
    [System.Serializable]
    public struct WorkerInfo
    {
        public WorkerType WorkerType;
        public string WorkerData;

        public WorkerInfo(WorkerType wt, string wd)
        {
            WorkerType = wt;
            WorkerData = wd;
        }

        /// <summary>
        /// Data is compared with string ==, so a null and an empty WorkerData are different keys in
        /// the pool.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            WorkerInfo other = (WorkerInfo)obj;
            if (other.WorkerType == WorkerType && other.WorkerData == WorkerData)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Entries with null data all hash to 0 regardless of type; that stays consistent with
        /// Equals, since equal values always produce the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (WorkerData == null)
            {
                return 0;
            }
            return WorkerData.GetHashCode() + 17 * (int)WorkerType;
        }

        public static bool operator ==(WorkerInfo c1, WorkerInfo c2)
        {
            return c1.Equals(c2);
        }

        public static bool operator !=(WorkerInfo c1, WorkerInfo c2)
        {
            return !c1.Equals(c2);
        }
    }
    #endregion

    /// <summary>
    /// Holds a region's idle workers as counts per WorkerInfo, and moves workers between that pool
    /// and the tile slots of the region.
    /// </summary>
    public class AWorkerManager : MonoBehaviour, IPhaseUpdater
    {
        protected Dictionary<WorkerInfo, int> WorkerPool = new Dictionary<WorkerInfo, int>();
        protected WorkerInfo SelectedWorkerInfo = new WorkerInfo(WorkerType.WT_Generic, "");
        [HideInInspector]
        public ATileSlot ActiveWorkerSlot = null;

        static public string cWorkPriority = "WorkPriority";


        public void Awake()
        {
        }
        public void Start()
        {
            AGame.Instance.AddPhaseUpdater(this);
        }

        /// <summary>
        /// Existing workers are taken off this tile's slots and the pool is emptied, then newPop
        /// generic workers are added, so the pool holds newPop workers.
        /// </summary>
        public void ResetPopulation(int newPop)
        {
            AEntityTile tileEnt = GetComponent<AEntityTile>();

            RemoveAllWorkers(tileEnt);
            WorkerPool.Clear();

            // add new workers
            int count = newPop;
            for (int ii = 0; ii < count; ++ii)
            {
                AddWorkerToPool(WorkerType.WT_Generic, "");
            }

            // The population value is written before the player check, so it is set even when the
            // warning below returns early.
            GetComponent<AGameData>().SetBaseValue(ACity.cPopulation, newPop, true);

            if (tileEnt.GetPlayer() == null)
            {
                ALogger.LogWarning("entity tile " + tileEnt.GetUniqueID() + " at " + tileEnt.CurrentLoc.TileCoord.ToString() + ", could not get player " + tileEnt.PlayerNum + "!");
                return;
            }

            tileEnt.GetPlayer().ComputeTotalPopulation(true);
        }

        public void AddWorkers(int addCount)
        {
            for (int ii = 0; ii < addCount; ++ii)
            {
                AddWorkerToPool(WorkerType.WT_Generic, "");
            }
        }

        #region Worker Pool Manipulation/Querying
        public void AddWorkerToPool(WorkerType wt, string wd)
        {
            // this is just for the refreshpanel all, not needed if you're calling AddWorkerToPool(WorkerInfo a) directly.
            WorkerInfo wi = new WorkerInfo();
            wi.WorkerType = wt;
            wi.WorkerData = wd;

            AddWorkerToPool(wi);
            ValidateSelectedWorkerInfo();
        }
        /// <summary>
        /// Missing keys start at 0, so the first add for a new WorkerInfo leaves a count of 1.
        /// Entries are never removed, only decremented, so keys with a count of 0 can remain.
        /// </summary>
        public void AddWorkerToPool(WorkerInfo wi)
        {
            if (!WorkerPool.ContainsKey(wi))
            {
                WorkerPool.Add(wi, 0);
            }

            int pc = WorkerPool[wi];
            WorkerPool[wi] = pc + 1;

            AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshAll);
            return;
        }
        /// <summary>
        /// Empty slots are skipped. The slot itself is not cleared here, so the caller must empty
        /// it or the worker is counted twice.
        /// </summary>
        public void MoveSlotToPool(ATileSlot tsl)
        {
            if (tsl.GetWorkerType() == WorkerType.WT_Empty)
            {
                return;
            }

            AddWorkerToPool(tsl.GetWorkerType(), tsl.GetWorkerData());
        }

        public int GetWorkerPoolCount(WorkerType wt, string wd)
        {
            WorkerInfo wi = new WorkerInfo(wt, wd);
            return GetWorkerPoolCount(wi);
        }
        public int GetWorkerPoolCount(WorkerInfo wi)
        {
            if (WorkerPool.ContainsKey(wi))
            {
                return WorkerPool[wi];
            }
            return 0;
        }
        /// <summary>
        /// Sums every entry of the type whatever its WorkerData, for example ("", 2) plus
        /// ("balloon", 1) gives 3.
        /// </summary>
        public int GetWorkerPoolCountAnyData(WorkerType wt)
        {
            int sum = 0;
            foreach (WorkerInfo wi in WorkerPool.Keys)
            {
                if (wi.WorkerType == wt)
                {
                    sum += WorkerPool[wi];
                }
            }
            return sum;
        }
        public List<WorkerInfo> GetWorkerPoolInfo()
        {
            List<WorkerInfo> wiL = new List<WorkerInfo>();
            foreach (WorkerInfo wi in WorkerPool.Keys)
            {
                wiL.Add(wi);
            }

            return wiL;
        }

        public WorkerInfo GetSelectedWorkerInfo()
        {
            return SelectedWorkerInfo;
        }

        public void SetSelectedWorkerInfo(WorkerInfo wi)
        {
            SelectedWorkerInfo = wi;
        }
        /// <summary>
        /// Keeps the selection if it still has workers; otherwise picks the last nonzero entry
        /// seen, or a generic "" entry when every count is 0.
        /// </summary>
        public void ValidateSelectedWorkerInfo()
        {
            bool foundIt = false;

            WorkerInfo firstWorkerInfo = new WorkerInfo(WorkerType.WT_Generic, "");
            // first pass, find an entry with >0 to start as selected if we don't currently have one
            foreach (WorkerInfo wi in WorkerPool.Keys)
            {
                if (WorkerPool[wi] == 0)
                {
                    continue;
                }

                firstWorkerInfo = wi;
                // Only entries with count above 0 reach this test, so a selection whose count fell
                // to 0 is replaced.
                if (wi == GetSelectedWorkerInfo())
                {
                    foundIt = true;
                    break;
                }
            }

            if (!foundIt)
            {
                SetSelectedWorkerInfo(firstWorkerInfo);
            }

            return;
        }

        // the entry in the pool gets decremented in exchange for you being responsible for deploying another worker
        public bool DeployWorker(WorkerInfo wi)
        {
            if (!WorkerPool.ContainsKey(wi))
            {
                return false;
            }
            int pc = WorkerPool[wi];
            if (pc == 0)
            {
                return false;
            }

            WorkerPool[wi] = pc - 1;

            ValidateSelectedWorkerInfo();
            AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshAll);

            return true;
        }
        #endregion
        #region Worker Tooltips
        public string GetSlotModifierTooltip(TileSlotModifier tsm)
        {
            StringBuilder ttsb = new StringBuilder();

            string tipBase = "Game-SlotModifier-" + tsm.ToString();
            ttsb.AppendLine(AStringTable.Instance.GetString(tipBase));
            // extraYield is always 0 here, so the detail line is formatted with 0.
            float extraYield = 0f;

            ttsb.AppendFormat(AStringTable.Instance.GetString(tipBase + "-Detail"), extraYield);
            ttsb.AppendLine();

            return ttsb.ToString();
        }
        #endregion

        #region Worker Slots Querying/Manipulating

        public int GetWorkerSlotsCount(WorkerType wt, ACity excludeLockedCity)
        {
            return GetWorkerSlots(wt, "", excludeLockedCity).Count;
        }

        /// <summary>
        /// Walks every tile in this city's region. An empty excludeWorkerCode disables that filter,
        /// and a null excludeLockedCity disables the lock filter.
        /// </summary>
        public List<ATileSlot> GetWorkerSlots(WorkerType wt, string excludeWorkerCode, ACity excludeLockedCity)
        {
            List<ATileSlot> tileSlots = new List<ATileSlot>();

            foreach (AEntityTile aet in AMapController.Instance.GetAllTilesInRegion(GetComponent<ACity>()))
            {
                string workCode = aet.GetWorkerCode();
                if (!string.IsNullOrEmpty(excludeWorkerCode) && (workCode == excludeWorkerCode))
                {
                    continue;
                }

                if (excludeLockedCity != null && excludeLockedCity.GetWorkerCodeLockStatus(workCode))
                {
                    continue;
                }

                foreach (ATileSlot aSlot in aet.TileSlots)
                {
                    if (aSlot.GetWorkerType() != wt)
                    {
                        continue;
                    }
                    tileSlots.Add(aSlot);
                }
            }

            return tileSlots;
        }

        public List<ATileSlot> GetWorkerSlotsByPriority(WorkerType wt, int matchPri, bool canWork, string excludeWorkerCode, ACity forCity)
        {
            List<ATileSlot> filtSlots = new List<ATileSlot>();

            foreach (ATileSlot aSlot in GetWorkerSlots(wt, excludeWorkerCode, forCity))
            {
                // Only exact priority matches are kept; the priority float is compared after
                // conversion to int.
                if (aSlot.GetTile().GetComponent<AGameData>().GetFloatValueAsInt(cWorkPriority) != matchPri)
                {
                    continue;
                }

                if (canWork && !aSlot.CanWork())
                {
                    continue;
                }
                filtSlots.Add(aSlot);
            }
            return filtSlots;
        }

        /// <summary>
        /// Each tile is added once per matching slot, so tiles with more such slots are
        /// proportionally more likely to be picked.
        /// </summary>
        public bool RemoveRandomDeployedWorker(WorkerType wt, TileSlotModifier tsm)
        {
            // builds all possible choices and then makes a random pick
            // this is probably not ideal algorithm complexity-wise and could be improved

            List<AEntityTile> potentialRemovers = new List<AEntityTile>();
            // go trough all placed tiles to build the list.
            foreach (AEntityTile aet in AMapController.Instance.GetAllTilesInRegion(GetComponent<ACity>()))
            {
                // go through our subslots on this tile
                foreach (ATileSlot aSlot in aet.TileSlots)
                {
                    if (aSlot.GetWorkerType() != wt)
                    {
                        continue;
                    }

                    if (aSlot.GetTileSlotModifier() == tsm)
                    {
                        // we found a worker on a subslot with the worker type we're looking for
                        potentialRemovers.Add(aet);
                    }
                }
            }

            if (potentialRemovers.Count == 0)
            {
                return false;
            }

            // The upper bound is the list count, which assumes an exclusive maximum so every index
            // is reachable.
            int randomPick = AMath.GetRandomRangeInt(AGame.Instance.GameRand, 0, potentialRemovers.Count);
            AEntityTile tileWithWorker = potentialRemovers[randomPick];
            // The removal loop only matches the worker type, not the modifier, so it takes the
            // first slot of that type on the chosen tile.
            foreach (ATileSlot aSlot in tileWithWorker.TileSlots)
            {
                if (aSlot.GetWorkerType() != wt)
                {
                    continue;
                }
                aSlot.RemoveWorker();

                ACity ownCity = tileWithWorker.GetCity(false);

                // we may or may not have a city or the removed worker may not have changed the economy
                if (ownCity != null)
                {
                    ownCity.CheckRefreshEconomy();
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// finds the first pool entry with specified worker type in
        /// WorkerPool and decrements it if possible
        /// </summary>
        /// <param name="wt"></param>
        /// <returns></returns>
        public bool ReduceWorkerPool(WorkerType wt)
        {
            foreach (WorkerInfo wi in WorkerPool.Keys)
            {
                if (wi.WorkerType == wt)
                {
                    int currVal = WorkerPool[wi];
                    if (currVal > 0)
                    {
                        WorkerPool[wi] = currVal - 1;
                        return true;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Removes up to amount workers and returns how many were actually removed, which can be
        /// fewer when both pool and slots run out.
        /// </summary>
        public int KillWorkers(int amount)
        {
            bool loopCond = true;

            // start attempting to drain the main worker pool
            List<WorkerType> wts = new List<WorkerType>{ WorkerType.WT_Generic };

            int removeCount = 0;

            int failSafe = 0;
            const int failSafeMax = 10000;

            while (loopCond)
            {
                loopCond = false;
                foreach (WorkerType wt in wts)
                {
                    // search through pool to check. Any pool entry, not matching just the worker type
                    // because some pool entries, like balloons have workerdata, others military lack it, and it gets messy to match on that too.
                    if (GetWorkerPoolCountAnyData(wt) == 0)
                    {
                        // no pool entries left, so try to remove on workers from slots (ie placed workers), but only if any exist.
                        if (GetWorkerSlotsCount(wt, null) > 0)
                        {
                            RemoveRandomDeployedWorker(wt, TileSlotModifier.TSM_Normal);
                        }

                    }

                    if (ReduceWorkerPool(wt))
                    {
                        // we've removed a pool entry or a worker from a slot.
                        removeCount++;
                        break; // restart foreach WorkerType loop
                    }

                    // start working on the next WorkerType loop,
                }

                // end foreach (workertype), if we've removed enough, we're done, otherwise start back at the first type
                if (removeCount < amount)
                {
                    // When nothing is left to remove the loop keeps spinning until failSafe
                    // reaches 10000, then logs and returns the partial count.
                    if (failSafe < failSafeMax)
                    {
                        loopCond = true;
                    }
                    else
                    {
                        ALogger.LogWarningFormat("KillWorkers {0} killed {1} and then hit failsafe attempts {2}", amount, removeCount, failSafeMax);
                        break;
                    }
                }

                failSafe++; // so even if we break out because no more wts match we count it, if it repeats a lot we know something is wrong.

            }
            return removeCount;
        }

        /// <summary>
        /// Returns null with a warning when no empty slot exists, so callers must handle null.
        /// </summary>
        public ATileSlot FindEmptyHomeSlot()
        {
            List<ATileSlot> wkrSlots = GetWorkerSlots(WorkerType.WT_Empty, "", null);
            if (wkrSlots.Count == 0)
            {
                ALogger.LogWarning("FindEmptyHomeSlot could not find one!");
                return null;
            }

            // previously it used a random pick, but that defeats the priority system.
            wkrSlots.Sort(delegate (ATileSlot a, ATileSlot b)
            {
                int apri = a.GetTile().GetComponent<AGameData>().GetFloatValueAsInt(cWorkPriority);
                int bpri = b.GetTile().GetComponent<AGameData>().GetFloatValueAsInt(cWorkPriority);

                if (apri < bpri) { return -1; }
                if (apri > bpri) { return 1; }
                return 0;
            });

            return wkrSlots[0];
        }
        /// <summary>
        /// A slot already on a HOME priority tile is returned as is. Otherwise the worker is
        /// swapped into an empty slot, or stays when there is none.
        /// </summary>
        public ATileSlot ReturnHome(ATileSlot fromSlot)
        {
            if (fromSlot.GetTile().GetComponent<AGameData>().GetFloatValueAsInt(cWorkPriority) == (int)TilePriority.HOME)
            {
                // already a guy at home
                return fromSlot;
            }

            ATileSlot toSlot = FindEmptyHomeSlot();
            // With no empty slot the worker stays where it is.
            if (toSlot == null)
            {
                return fromSlot;
            }
            SwapSlotWorkers(fromSlot, toSlot);

            return toSlot;
        }
        public void SwapSlotWorkers(ATileSlot a, ATileSlot b)
        {
            // All six values are read before either SetWorker call; setting a first would
            // overwrite what b needs.
            WorkerType aworkerType = a.GetWorkerType();
            WorkerType bworkerType = b.GetWorkerType();
            TileSlotModifier aworkermod = a.GetTileSlotModifier();
            TileSlotModifier bworkermod = b.GetTileSlotModifier();
            string aworkerdata = a.GetWorkerData();
            string bworkerdata = b.GetWorkerData();

            a.SetWorker(bworkerType, bworkerdata, bworkermod);
            b.SetWorker(aworkerType, aworkerdata, aworkermod);

            // we dont have to worry about city econ updates since you are moving workers from one location to another, so the city should evaluate to the same.
            a.GetTile().UpdateWorkerSlots(true, false);
            b.GetTile().UpdateWorkerSlots(true, false);
        }

        /// <summary>
        /// Each occupied slot goes back to the pool and is reset to empty, normal modifier. Each
        /// distinct city is refreshed once at the end.
        /// </summary>
        public void RemoveAllWorkers(AEntityTile fromTile)
        {
            // This list is a shared field, so a reentrant call during the loop would clear it
            // mid-use.
            TempCityUpdateList.Clear();

            foreach (ATileSlot aSlot in fromTile.TileSlots)
            {
                if (aSlot.GetWorkerType() == WorkerType.WT_Empty)
                {
                    continue;
                }
                AddWorkerToPool(aSlot.GetWorkerType(), aSlot.GetWorkerData());

                aSlot.SetWorker(WorkerType.WT_Empty, "", TileSlotModifier.TSM_Normal);

                // GetCity(false) may return null; null is added to the list like any other city
                // and reaches UpdateGoodsEconomy.
                ACity tilesCity = aSlot.GetTile().GetCity(false);
                if (!TempCityUpdateList.Contains(tilesCity))
                    TempCityUpdateList.Add(tilesCity);
            }

            // get all tiles / economy components this tile is connected to and update them
            foreach (ACity toRefresh in TempCityUpdateList)
            {
                toRefresh.UpdateGoodsEconomy();
            }
        }


        #endregion

        public void OnPlayerPhaseEnded()
        {
        }

        /// <summary>
        /// Appends to the given lists without clearing them. Keys and counts stay index-aligned for
        /// ApplyState.
        /// </summary>
        public void CaptureState(List<WorkerInfo> stateInfo, List<int> stateData)
        {
            foreach (KeyValuePair<WorkerInfo, int> kvp in WorkerPool)
            {
                stateInfo.Add(kvp.Key);
                stateData.Add(kvp.Value);
            }
        }

        /// <summary>
        /// stateData must be at least as long as stateInfo, and keys must be unique, or Add throws.
        /// </summary>
        public void ApplyState(List<WorkerInfo> stateInfo, List<int> stateData)
        {
            WorkerPool.Clear();
            int index = 0;
            foreach (WorkerInfo wi in stateInfo)
            {
                WorkerPool.Add(wi, stateData[index]);
                index++;
            }
        }

        public void UpdatePhase(int turnCount, GamePhase currPhase)
        {
        }

        /// <summary>
        /// Returns the drain clamped to the summed available amount of tiles carrying the key, and
        /// sets adjustAmount to its negative. For example, amount 5 with available 2 and 1 returns
        /// 3 and sets adjustAmount to -3. Non-resource keys and tiles without the key pass amount
        /// through unchanged, with adjustAmount 0.
        /// </summary>
        public static float CapToAvailableResources(List<GameObject> drainTiles, string checkKey, float amount, out float adjustAmount)
        {
            // only resources have a special this limiting thing.
            if (!checkKey.StartsWith(AGame.cGameDataResourcePrefix))
            {
                adjustAmount = 0;
                return amount;
            }

            string avkey = AGame.cGameDataAvailablePrefix + checkKey;

            float maxPossible = 0;
            bool found = false;
            foreach (GameObject tileDrain in drainTiles)
            {
                AGameData data = tileDrain.GetComponent<AGameData>();
                if (data == null)
                {
                    continue;
                }

                if (data.HasKey(avkey))
                {
                    found = true;

                    float available = data.GetFloatValue(avkey);
                    maxPossible += available;
                }
            }
            if (!found)
            {
                // this (resource) tile datacomp type does not support a worker limit
                adjustAmount = 0;
                return amount;
            }

            float drainAmount = amount;
            if (drainAmount > maxPossible)
            {
                drainAmount = maxPossible;
            }

            adjustAmount = -1f * drainAmount;
            return drainAmount;
        }

        public static void ApplyAvailableResourceDrain(List<GameObject> drainTiles, string checkKey, float totalDrain)
        {
            string avkey = AGame.cGameDataAvailablePrefix + checkKey;

            // need another pass if we want to spread it across ALL tiles, otherwise we can really only remove it from whatever tile we happen to hit first.
            List<GameObject> tilesWithKey = new List<GameObject>();
            foreach (GameObject tileDrain in drainTiles)
            {
                AGameData data = tileDrain.GetComponent<AGameData>();
                if (data == null)
                {
                    continue;
                }
                if (data.HasKey(avkey))
                {
                    tilesWithKey.Add(tileDrain);
                }
            }

            // even though we are doing a float value, since we are using a limited count here to begin with, 
            // using whole ints for calculations to be safe is a priority.
            float perTile = Mathf.CeilToInt(totalDrain / tilesWithKey.Count);

            // now we know the tiles, so we can evenly split the drain
            foreach (GameObject tileDrain in tilesWithKey)
            {
                // perTile is passed as is, so the sign of totalDrain decides whether availability
                // goes down; callers pass the negative adjustAmount.
                tileDrain.GetComponent<AGameData>().AdjustBaseValue(avkey, perTile, false);
            }
        }

        #region AWorkerManager Card Helpers

        private List<ACity> TempCityUpdateList = new List<ACity>();
        #endregion



        // Card and or Effect Keywords
        #region Worker Manager keywords



        // change location or state of existing workers
        static public string cWorkableRes = "WorkableRes";
        static public string cWorkableGoods = "WorkableGoods";
        static public string cWorkableConvertGoods = "WorkableConvertGoods";
        static public string cWorkableGoodsSpecial = "WorkableGoodsSpecial";
        static public string cWorkableGoodsSpecialRoot = "WorkableGoodsSpecial-";
        static public string cGoodsSpecial = "GoodsSpecial";
        static public string cWorkable = "Workable";
        static public string cIsWorkable = "IsWorkable";
        static public string cExtraWorkerSlots = "ExtraWorkerSlots";
        #endregion

    }
}
