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

        public AEntityTile CityCenter;
        public List<ATileSlot> TileSlots;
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
            throw new NotImplementedException("unwritten: AEntityTile.IsSettlement");
        }

        public AWorkerManager GetWorkerManager()
        {
            // Workers belong to the region: the pool sits on the city centre
            AEntityTile center = (CityCenter != null) ? CityCenter : this;
            return center.GetComponent<AWorkerManager>();
        }

        public bool IsBlocked(bool p0)
        {
            throw new NotImplementedException("unwritten: AEntityTile.IsBlocked");
        }

        public bool IsHiddenTo(int playerNum)
        {
            throw new NotImplementedException("unwritten: AEntityTile.IsHiddenTo");
        }

        public int GetAirUnitCapacity()
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetAirUnitCapacity");
        }

        public bool IsTown()
        {
            throw new NotImplementedException("unwritten: AEntityTile.IsTown");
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
            throw new NotImplementedException("unwritten: AEntityTile.GetTileImprovementSortValue");
        }

        public string GetWorkerSortName()
        {
            return GetWorkerCode();
        }

        public void SetTownInfluence(ATown aTown, bool p1)
        {
            throw new NotImplementedException("unwritten: AEntityTile.SetTownInfluence");
        }

        public void ApplyRevealHiddenData(bool p0)
        {
            throw new NotImplementedException("unwritten: AEntityTile.ApplyRevealHiddenData");
        }

        public AEntity GetCityGatherTarget()
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetCityGatherTarget");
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
            throw new NotImplementedException("unwritten: AEntityTile.GenerateDataOverlayKeys");
        }

        public int GetRemainingAirUnitCapacity()
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetRemainingAirUnitCapacity");
        }

        public void AddDefenderStatusTooltipText(StringBuilder sb)
        {
            throw new NotImplementedException("unwritten: AEntityTile.AddDefenderStatusTooltipText");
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
            throw new NotImplementedException("unwritten: AEntityTile.HasTileImprovementWithTag");
        }

        public List<string> GetRelevantProductionCodes(List<string> results, bool p1)
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetRelevantProductionCodes");
        }

        public void GetOutputFromProductionCode(string pc, AResourceManifest outputMan)
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetOutputFromProductionCode");
        }

        public List<ATown> GetTownInfluence()
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetTownInfluence");
        }

        public List<AUnitStatus> GetPossibleDefenders(bool p0)
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetPossibleDefenders");
        }

        public bool IsSubregion()
        {
            ACity city = GetComponent<ACity>();
            return city != null && city.IsSubregion();
        }

        public bool OnWorldClick(GameObject usedBy, int buttonNum)
        {
            throw new NotImplementedException("unwritten: AEntityTile.OnWorldClick");
        }

        public void PlaySelectionSound()
        {
            throw new NotImplementedException("unwritten: AEntityTile.PlaySelectionSound");
        }

        public void OnscreenUpdate()
        {
            throw new NotImplementedException("unwritten: AEntityTile.OnscreenUpdate");
        }

        public bool IsCampOrNeutralTown()
        {
            throw new NotImplementedException("unwritten: AEntityTile.IsCampOrNeutralTown");
        }

        public void ClearPredictedYieldCache()
        {
            // Yields are read from the game data each time; nothing is cached here
        }

        public AEntityBuilding GetTileImprovement(string p0)
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetTileImprovement");
        }

        public void AddWorkedSocket(AWorkedSocket workedSocket)
        {
            throw new NotImplementedException("unwritten: AEntityTile.AddWorkedSocket");
        }

        public AEntity CreateImprovement(string p0, bool p1, bool p2)
        {
            throw new NotImplementedException("unwritten: AEntityTile.CreateImprovement");
        }

        public bool HasTownInfluence(ATown p0)
        {
            throw new NotImplementedException("unwritten: AEntityTile.HasTownInfluence");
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
            throw new NotImplementedException("unwritten: AEntityTile.GetTileImprovements");
        }
    }
}
