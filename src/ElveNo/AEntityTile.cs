using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map tile entity: tile improvements, city centres, towns. A city centre carries an ACity component beside it.
    /// </summary>
    public class AEntityTile : AEntity, IWorldUsable
    {
        public static string cTagTileImprovement = "TileImprovement";
        public static string cSpecialTileEmpty = "SpecialTileEmpty";
        public static string cTagHiddenUntilRevealed = "HiddenUntilRevealed";
        public static string cTagTileOverlay = "TileOverlay";
        public static string cTagHasTileDefenders = "HasTileDefenders";
        public static string cTagAssignNeutralName = "AssignNeutralName";
        public static string cTileData = "TileData";
        public static string cEmptyWorkerCode = "EmptyWorkerCode";
        public static string cAirUnitCapacity = "AirUnitCapacity";

        public AEntityTile CityCenter;
        // Set while the tile's hidden data is kept from view (ApplyRevealHiddenData)
        public bool TileDataHidden;
        // The towns whose influence reaches this tile
        [NonSerialized]
        public List<ATown> TownInfluence = new List<ATown>();
        // The worked-socket visuals standing on this tile
        [NonSerialized]
        public List<AWorkedSocket> WorkedSockets = new List<AWorkedSocket>();
        public List<ATileSlot> TileSlots = new List<ATileSlot>();
        public Sprite TileSprite;
        public Sprite HexIcon;

        public ACity GetCity(bool p0 = false)
        {
            // The region this tile belongs to: the city on its city centre (or on itself)
            AEntityTile center = (CityCenter != null) ? CityCenter : this;
            return center.GetComponent<ACity>();
        }

        public bool IsCity(bool overrideCode = false)
        {
            // A region's own tile; outposts count only when overrideCode asks for every region
            ACity city = GetComponent<ACity>();
            if (city == null || IsRemoved)
            {
                return false;
            }
            return overrideCode || !city.IsOutpost();
        }

        public void UpdateWorkerSlots(bool p0, bool p1)
        {
            // A changed tile changes its region's income (the slots draw themselves)
            if (p0)
            {
                ACity city = GetCity(false);
                if (city != null)
                {
                    city.CheckRefreshEconomy();
                }
            }
        }

        public bool IsSettlement()
        {
            // A region's own tile (outposts too) or a town
            return IsCity(true) || IsTown();
        }

        public AWorkerManager GetWorkerManager()
        {
            // Workers belong to the region: the pool sits on the city centre
            AEntityTile center = (CityCenter != null) ? CityCenter : this;
            return center.GetComponent<AWorkerManager>();
        }

        public bool IsBlocked(bool p0)
        {
            // Hostile living units standing on the tile keep it from being worked
            if (CurrentLoc == null || AGame.Instance.GetPlayer(PlayerNum) == null)
            {
                return false;
            }
            return CurrentLoc.HasAnyUnits(PlayerRelationshipQuery.PRQ_Enemy, PlayerNum, true);
        }

        public bool IsHiddenTo(int playerNum)
        {
            // A tile of a hidden type (HiddenUntilRevealed) stays hidden until its type is revealed to the player
            if (!HasTag(cTagHiddenUntilRevealed, false))
            {
                return false;
            }
            APlayer player = AGame.Instance.GetPlayer(playerNum);
            return player == null || player.IsTileTypeHidden(TypeID);
        }

        public int GetAirUnitCapacity()
        {
            // How many air units the tile can base, from its game data
            AGameData gd = GetComponent<AGameData>();
            return gd != null ? gd.GetFloatValueAsInt(cAirUnitCapacity) : 0;
        }

        public bool IsTown()
        {
            // The town is the building carrying ATown among the entities at the tile's location
            return !IsRemoved && CurrentLoc != null && CurrentLoc.GetEntitiesWithComponent<ATown>().Count > 0;
        }

        public bool IsWorkable()
        {
            // A tile with slots and something a worker makes there
            if (TileSlots == null || TileSlots.Count == 0)
            {
                return false;
            }
            AResourceManifest yield = new AResourceManifest();
            GetWorkableYield(yield);
            return !yield.IsEmpty(false);
        }

        public string GetWorkerCode()
        {
            // Tiles of one type are worked as one group
            return TypeID;
        }

        public float GetTileImprovementSortValue()
        {
            // Tiles with more improvements sort first
            return GetTileImprovements(null, false, false).Count;
        }

        public string GetWorkerSortName()
        {
            return GetWorkerCode();
        }

        public void SetTownInfluence(ATown aTown, bool p1)
        {
            // The towns whose influence reaches this tile
            if (p1)
            {
                if (aTown != null && !TownInfluence.Contains(aTown))
                {
                    TownInfluence.Add(aTown);
                }
            }
            else
            {
                TownInfluence.Remove(aTown);
            }
        }

        public void ApplyRevealHiddenData(bool p0)
        {
            // A hidden tile shows nothing of itself: its renderers are off while hidden
            TileDataHidden = p0;
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                r.enabled = !p0;
            }
        }

        public AEntity GetCityGatherTarget()
        {
            // What the tile gathers for: its region's city centre (itself for a centre)
            return (CityCenter != null) ? CityCenter : this;
        }

        public void UpdateWorkerSim()
        {
            // Workers change what the region makes
            ACity city = GetCity(false);
            if (city != null)
            {
                city.ClearTileYieldCache();
            }
        }

        public List<string> GenerateDataOverlayKeys(bool p0)
        {
            // The tile's workable yields ("WorkableRes-..." / "WorkableGoods-..." data it has)
            List<string> keys = new List<string>();
            AGameData gd = GetComponent<AGameData>();
            if (gd == null)
            {
                return keys;
            }
            foreach (KeyValuePair<string, float> entry in gd.BaseStorage)
            {
                if (entry.Value != 0f && (entry.Key.StartsWith(AWorkerManager.cWorkableRes + "-") || entry.Key.StartsWith(AWorkerManager.cWorkableGoods + "-")))
                {
                    keys.Add(entry.Key);
                }
            }
            return keys;
        }

        public int GetRemainingAirUnitCapacity()
        {
            ALocation loc = GetLocation(true, true);
            int based = loc != null ? loc.GetArmy(AGame.cUnitLayerAir, false).Count : 0;
            return GetAirUnitCapacity() - based;
        }

        public void AddDefenderStatusTooltipText(StringBuilder sb)
        {
            // One line per defender: its name and health
            foreach (AUnitStatus status in GetPossibleDefenders(false))
            {
                sb.AppendLine(string.Format("{0} {1}%", AEntityInfoManager.Instance.GetEntityInfoDisplayName(status.TypeID), Mathf.RoundToInt(status.HealthFrac * 100f)));
            }
        }

        public void GetWorkableYield(AResourceManifest workableMan)
        {
            // What one worker on this tile makes: its "WorkableRes-<resource>" and
            // "WorkableGoods-<good>" values
            AGameData gd = GetComponent<AGameData>();
            if (gd == null)
            {
                return;
            }
            foreach (KeyValuePair<string, float> entry in gd.BaseStorage)
            {
                if (entry.Value == 0f)
                {
                    continue;
                }
                if (entry.Key.StartsWith(AWorkerManager.cWorkableRes + "-"))
                {
                    workableMan.AddEntry(new AResourceEntry(entry.Key.Substring(AWorkerManager.cWorkableRes.Length + 1), entry.Value, ResourceConversionType.RCT_Produced, TypeID));
                }
                else if (entry.Key.StartsWith(AWorkerManager.cWorkableGoods + "-"))
                {
                    workableMan.AddEntry(new AResourceEntry(AGame.cGameDataGoodsPrefix + entry.Key.Substring(AWorkerManager.cWorkableGoods.Length + 1), entry.Value, ResourceConversionType.RCT_Produced, TypeID));
                }
            }
        }

        public AWorkerFrameType GetWorkerFrameType()
        {
            // Goods tiles, resource tiles, and tiles with nothing to work
            AResourceManifest yield = new AResourceManifest();
            GetWorkableYield(yield);
            if (yield.IsEmpty(false))
            {
                return AWorkerFrameType.WFT_None;
            }
            foreach (AResourceEntry entry in yield.Contents)
            {
                if (entry.ID.StartsWith(AGame.cGameDataGoodsPrefix))
                {
                    return AWorkerFrameType.WFT_Goods;
                }
            }
            return AWorkerFrameType.WFT_Other;
        }

        public bool HasTileImprovementWithTag(string tag, bool p1)
        {
            foreach (AEntityBuilding b in GetTileImprovements(null, false, false))
            {
                if (b.HasTag(tag, p1))
                {
                    return true;
                }
            }
            return false;
        }

        public List<string> GetRelevantProductionCodes(List<string> results, bool p1)
        {
            // A tile produces under its worker code (tiles of one type are worked as one group)
            if (results == null)
            {
                results = new List<string>();
            }
            results.Clear();
            if (IsWorkable())
            {
                results.Add(GetWorkerCode());
            }
            return results;
        }

        public void GetOutputFromProductionCode(string pc, AResourceManifest outputMan)
        {
            if (pc == GetWorkerCode())
            {
                GetWorkableYield(outputMan);
            }
        }

        public List<ATown> GetTownInfluence()
        {
            // A copy: callers take influences off while they go through them
            TownInfluence.RemoveAll(t => t == null);
            return new List<ATown>(TownInfluence);
        }

        public List<AUnitStatus> GetPossibleDefenders(bool p0)
        {
            // The living units of the tile's player standing on it
            List<AEntityCharacter> defenders = new List<AEntityCharacter>();
            if (CurrentLoc != null)
            {
                foreach (AEntityCharacter unit in CurrentLoc.GetEntitiesWithComponent<AEntityCharacter>())
                {
                    if (unit != null && !unit.IsRemoved && unit.PlayerNum == PlayerNum && unit.IsAlive(p0))
                    {
                        defenders.Add(unit);
                    }
                }
            }
            return AEntityCharacter.GetUnitStatus(defenders, p0);
        }

        public bool IsSubregion()
        {
            ACity city = GetComponent<ACity>();
            return city != null && city.IsSubregion();
        }

        public bool OnWorldClick(GameObject usedBy, int buttonNum)
        {
            // A city centre's tile selects its city; any other tile leaves the click to its location.
            if (buttonNum != 0 || !IsCity())
            {
                return false;
            }
            AInputHandler.Instance.DoCitySelection(this, ACityPanelTabMode.CPTM_Build);
            return true;
        }

        public void PlaySelectionSound()
        {
            // The terrain selection sound, customised by the tile's type
            ASoundManager.Instance.PlayCustomizedSoundEvent(ALocation.cTerrainSelectedSoundEvent, TypeID, 0f, true);
        }

        public void OnscreenUpdate()
        {
            // The tile shows or hides itself as the visualized player sees it.
            bool hidden = IsHiddenTo(AGame.Instance.GetVisualizedPlayerNum());
            if (hidden != TileDataHidden)
            {
                ApplyRevealHiddenData(hidden);
            }
        }

        public bool IsCampOrNeutralTown()
        {
            // A neutral settlement: a town or a defended camp held by the neutral player
            return !IsRemoved && PlayerNum == 0 && (IsTown() || HasTag(cTagHasTileDefenders));
        }

        public void ClearPredictedYieldCache()
        {
            // Yields are read from the game data each time; nothing is cached here
        }

        public AEntityBuilding GetTileImprovement(string p0)
        {
            // The first improvement of the type on the tile (any type for an empty one)
            foreach (AEntityBuilding b in GetTileImprovements(null, false, false))
            {
                if (string.IsNullOrEmpty(p0) || b.TypeID == p0)
                {
                    return b;
                }
            }
            return null;
        }

        public void AddWorkedSocket(AWorkedSocket workedSocket)
        {
            if (workedSocket != null && !WorkedSockets.Contains(workedSocket))
            {
                WorkedSockets.Add(workedSocket);
            }
        }

        public AEntity CreateImprovement(string p0, bool p1, bool p2)
        {
            // An improvement of type p0 built on this tile's location for the tile's player
            AEntityInfo info = AEntityInfoManager.Instance.Get(p0);
            if (info == null || CurrentLoc == null)
            {
                ALogger.LogWarningFormat("CreateImprovement: no entity type {0} or no location for tile {1}", p0, GetUniqueID());
                return null;
            }
            return AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, GetPlayer(), CurrentLoc), info.ID, CurrentLoc, PlayerNum, false);
        }

        public bool HasTownInfluence(ATown p0)
        {
            return p0 != null && TownInfluence.Contains(p0);
        }

        public bool IsWorked(out int workerCount)
        {
            workerCount = 0;
            if (TileSlots != null)
            {
                foreach (ATileSlot slot in TileSlots)
                {
                    if (slot != null && slot.IsWorked())
                    {
                        workerCount++;
                    }
                }
            }
            return workerCount > 0;
        }

        public int GetTotalWorkerCapacity()
        {
            int capacity = 0;
            if (TileSlots != null)
            {
                foreach (ATileSlot slot in TileSlots)
                {
                    if (slot != null && slot.CanWork())
                    {
                        capacity++;
                    }
                }
            }
            return capacity;
        }

        public List<AEntityBuilding> GetTileImprovements(List<AEntityBuilding> results, bool p1, bool p2)
        {
            // The improvements built on this tile's location
            if (results == null)
            {
                results = new List<AEntityBuilding>();
            }
            results.Clear();
            if (CurrentLoc == null)
            {
                return results;
            }
            foreach (AEntity e in CurrentLoc.Entities)
            {
                AEntityBuilding b = (e != null && !e.IsRemoved) ? e.GetComponent<AEntityBuilding>() : null;
                if (b != null && b.HasTag(cTagTileImprovement))
                {
                    results.Add(b);
                }
            }
            return results;
        }
    }
}
