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
            throw new NotImplementedException("unwritten: AEntityTile.GetCity");
        }

        public bool IsCity(bool overrideCode = false)
        {
            throw new NotImplementedException("unwritten: AEntityTile.IsCity");
        }

        public void UpdateWorkerSlots(bool p0, bool p1)
        {
            throw new NotImplementedException("unwritten: AEntityTile.UpdateWorkerSlots");
        }

        public bool IsSettlement()
        {
            throw new NotImplementedException("unwritten: AEntityTile.IsSettlement");
        }

        public AWorkerManager GetWorkerManager()
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetWorkerManager");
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
            throw new NotImplementedException("unwritten: AEntityTile.IsWorkable");
        }

        public string GetWorkerCode()
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetWorkerCode");
        }

        public float GetTileImprovementSortValue()
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetTileImprovementSortValue");
        }

        public string GetWorkerSortName()
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetWorkerSortName");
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
            throw new NotImplementedException("unwritten: AEntityTile.UpdateWorkerSim");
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
            throw new NotImplementedException("unwritten: AEntityTile.GetWorkableYield");
        }

        public AWorkerFrameType GetWorkerFrameType()
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetWorkerFrameType");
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
            throw new NotImplementedException("unwritten: AEntityTile.IsSubregion");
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
            throw new NotImplementedException("unwritten: AEntityTile.ClearPredictedYieldCache");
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
            throw new NotImplementedException("unwritten: AEntityTile.IsWorked");
        }

        public int GetTotalWorkerCapacity()
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetTotalWorkerCapacity");
        }

        public List<AEntityBuilding> GetTileImprovements(List<AEntityBuilding> results, bool p1, bool p2)
        {
            throw new NotImplementedException("unwritten: AEntityTile.GetTileImprovements");
        }
    }
}
