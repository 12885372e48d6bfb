using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A region (city, outpost or vassal): sits beside the AEntityTile of its city centre and holds the
	/// controlled tiles, linked towns, trade entries, needs and the production queue. Saved as ACityState.
	/// </summary>
	public class ACity : MonoBehaviour
	{
		// Resources and game data keys
		public static string cResCityFaith = "ResCityFaith";
		public static string cResCityFood = "ResCityFood";
		public static string cProductionPoints = "ProductionPoints";
		public static string cOverflowProductionPoints = "OverflowProductionPoints";
		public static string cExpansionPoints = "ExpansionPoints";
		public static string cPopulation = "Population";
		public static string cPopulationCost = "PopulationCost";
		public static string cJustCompletedInfo = "JustCompletedInfo";
		public static string cStatVassalIntegration = "StatVassalIntegration";
		public static string cStatVassalProsperity = "StatVassalProsperity";
		public static string cDeployedGoodsRoot = "DeployedGoods";
		public static string cSpawnAtTypeRoot = "SpawnAtType";
		public static string cNeedAdjust = "NeedAdjust";

		// Religion
		public static string cReligionNone = "ReligionNone";
		public static string cReligionSecular = "ReligionSecular";
		public static string cReligionAny = "ReligionAny";
		public static string cReligionPoints = "ReligionPoints";
		public static string cReligionPlayerSuffix = "-Player";

		// Tags
		public static string cTagBuilding = "Building";
		public static string cTagCityBuilding = "CityBuilding";
		public static string cTagCityProject = "CityProject";
		public static string cTagTrainableUnit = "TrainableUnit";
		public static string cTagHideInBuildingMenu = "HideInBuildingMenu";
		public static string cTagOutpost = "Outpost";
		public static string cTagOutpostTile = "OutpostTile";

		// Cards
		public static string cCityAttackCardName = "CityAttack";

		// Game values
		public static string cGameValueMaxNeedSatisfaction = "MaxNeedSatisfaction";
		public static string cGameValueCityBonusWorkerPopulationInterval = "CityBonusWorkerPopulationInterval";
		public static string cGameValueReligionSecularism = "ReligionSecularism";
		public static string cGameValueReligionFalloffByDistance = "ReligionFalloffByDistance";
		public static string cGameValueReligionFalloffDistanceExponent = "ReligionFalloffDistanceExponent";
		public static string cGameValueReligionSpreadDistance = "ReligionSpreadDistance";
		public static string cGameValueVassalProsperityMax = "VassalProsperityMax";
		public static string cGameValueVassalIntegrationCostNext = "VassalIntegrationCostNext";

		// Unrest delta at or above which the city frame shows the high-unrest warning
		public static float cUnrestDeltaThresholdHigh = 1.0f;

		public int PlayerNum = -1;
		public bool IsBeingDestroyed = false;

		public AProductionQueue PrimaryProductionQueue = new AProductionQueue();

		protected List<ATileCoord> ControlledLocations = new List<ATileCoord>();
		protected List<ATown> LinkedTowns = new List<ATown>();
		protected List<ATradeEntry> TradeEntries = new List<ATradeEntry>();
		protected List<string> ActiveNeeds = new List<string>();

		// Town coordinates read from a save, linked again in PostLoad
		protected List<ATileCoord> PendingLinkedTownLocations = new List<ATileCoord>();

		public static bool IsReligionReal(string religionID)
		{
			return !string.IsNullOrEmpty(religionID) &&
				religionID != cReligionNone &&
				religionID != cReligionSecular &&
				religionID != cReligionAny;
		}

		public static string GetSiegeDebuffID()
		{
			throw new NotImplementedException("unwritten: ACity.GetSiegeDebuffID");
		}

		public static List<AResourceEntry> GetCityProjectOutput(AEntityInfo entityInfo, APlayer player)
		{
			throw new NotImplementedException("unwritten: ACity.GetCityProjectOutput");
		}

		public static string GetExpansionProgressKey(ATileCoord coord)
		{
			throw new NotImplementedException("unwritten: ACity.GetExpansionProgressKey");
		}

		#region Accessors

		public AEntityTile GetTile()
		{
			return GetComponent<AEntityTile>();
		}

		public APlayer GetPlayer()
		{
			return AGame.Instance.GetPlayer(PlayerNum);
		}

		public ALocation GetLocation()
		{
			AEntityTile tile = GetTile();
			return tile != null ? tile.CurrentLoc : null;
		}

		public ATileCoord GetTileCoord()
		{
			return GetLocation().TileCoord;
		}

		public List<ATileCoord> GetControlledLocations()
		{
			return ControlledLocations;
		}

		/// <summary>
		/// Refills tileHashes with the hashes of the controlled tile coords.
		/// </summary>
		public void GetControlledLocations(List<int> tileHashes)
		{
			tileHashes.Clear();
			foreach (ATileCoord coord in ControlledLocations)
			{
				tileHashes.Add(coord.GetHashCode());
			}
		}

		public List<ATown> GetTowns()
		{
			return LinkedTowns;
		}

		public float GetTownCount()
		{
			return LinkedTowns.Count;
		}

		public void AddLinkedTown(ATown town)
		{
			if (!LinkedTowns.Contains(town))
			{
				LinkedTowns.Add(town);
			}
		}

		public void RemoveLinkedTown(ATown town)
		{
			LinkedTowns.Remove(town);
		}

		public ATradeEntry GetTradeEntry(int index)
		{
			if (index < 0 || index >= TradeEntries.Count)
			{
				return null;
			}
			return TradeEntries[index];
		}

		#endregion

		#region Status

		public string GetDisplayName()
		{
			throw new NotImplementedException("unwritten: ACity.GetDisplayName");
		}

		public bool IsVassal()
		{
			throw new NotImplementedException("unwritten: ACity.IsVassal");
		}

		public bool IsOutpost()
		{
			throw new NotImplementedException("unwritten: ACity.IsOutpost");
		}

		public bool IsSubregion()
		{
			throw new NotImplementedException("unwritten: ACity.IsSubregion");
		}

		public int GetPopulation(bool includePending = true)
		{
			throw new NotImplementedException("unwritten: ACity.GetPopulation");
		}

		public int GetRegionLevel()
		{
			throw new NotImplementedException("unwritten: ACity.GetRegionLevel");
		}

		public int GetMaximumPopulation()
		{
			throw new NotImplementedException("unwritten: ACity.GetMaximumPopulation");
		}

		public string GetPopulationTooltipText(bool showDetails)
		{
			throw new NotImplementedException("unwritten: ACity.GetPopulationTooltipText");
		}

		public void KillPopulation(int count, bool notify)
		{
			throw new NotImplementedException("unwritten: ACity.KillPopulation");
		}

		public void SetSelected(bool selected)
		{
			throw new NotImplementedException("unwritten: ACity.SetSelected");
		}

		public void UpdateFrame()
		{
			throw new NotImplementedException("unwritten: ACity.UpdateFrame");
		}

		public void SetCityFrameVisibility(bool visible)
		{
			throw new NotImplementedException("unwritten: ACity.SetCityFrameVisibility");
		}

		public ACityFrame GetCityFrame()
		{
			throw new NotImplementedException("unwritten: ACity.GetCityFrame");
		}

		public bool HasCityAttackAvailable(bool checkActionPoints = false)
		{
			throw new NotImplementedException("unwritten: ACity.HasCityAttackAvailable");
		}

		public void ResetVisibilityFromCityAttack()
		{
			throw new NotImplementedException("unwritten: ACity.ResetVisibilityFromCityAttack");
		}

		public bool HasBuildingAction(string actionCardName)
		{
			throw new NotImplementedException("unwritten: ACity.HasBuildingAction");
		}

		public bool HasSiegeDebuff()
		{
			throw new NotImplementedException("unwritten: ACity.HasSiegeDebuff");
		}

		public bool HasInjuredDefenders()
		{
			throw new NotImplementedException("unwritten: ACity.HasInjuredDefenders");
		}

		#endregion

		#region Tiles and buildings

		public List<AEntityTile> GetControlledTiles(string filterTag = "")
		{
			throw new NotImplementedException("unwritten: ACity.GetControlledTiles");
		}

		public List<AEntityTile> GetAllTiles()
		{
			throw new NotImplementedException("unwritten: ACity.GetAllTiles");
		}

		public IEnumerable<ALocation> GetAllBorderLocations()
		{
			throw new NotImplementedException("unwritten: ACity.GetAllBorderLocations");
		}

		public void RemoveControlledLocation(ATileCoord coord, bool updateBorders)
		{
			throw new NotImplementedException("unwritten: ACity.RemoveControlledLocation");
		}

		public List<AEntityBuilding> GetTileImprovements(string withTag, bool includeRazed, bool includeQueued)
		{
			throw new NotImplementedException("unwritten: ACity.GetTileImprovements");
		}

		public List<AEntity> GetBuildings(bool includeQueued = false)
		{
			throw new NotImplementedException("unwritten: ACity.GetBuildings");
		}

		public int GetBuildingCount(string typeID)
		{
			throw new NotImplementedException("unwritten: ACity.GetBuildingCount");
		}

		public bool HasBuilding(string typeID)
		{
			throw new NotImplementedException("unwritten: ACity.HasBuilding");
		}

		public int GetTileImprovementCount(string typeID)
		{
			throw new NotImplementedException("unwritten: ACity.GetTileImprovementCount");
		}

		public AEntityTile FindClosestSettlement(ATileCoord coord)
		{
			throw new NotImplementedException("unwritten: ACity.FindClosestSettlement");
		}

		public ATileCoord GetSpawnLocation(AEntityInfo entityInfo)
		{
			throw new NotImplementedException("unwritten: ACity.GetSpawnLocation");
		}

		public int GetTurnsToBuild(AEntityInfo entityInfo)
		{
			throw new NotImplementedException("unwritten: ACity.GetTurnsToBuild");
		}

		public void OnBuildQueueCompleted(AEntity builtEntity)
		{
			throw new NotImplementedException("unwritten: ACity.OnBuildQueueCompleted");
		}

		#endregion

		#region Expansion

		public bool GetIsExpansionAllowed()
		{
			throw new NotImplementedException("unwritten: ACity.GetIsExpansionAllowed");
		}

		public float ComputeExpansionCost(ALocation location, int forPlayer)
		{
			throw new NotImplementedException("unwritten: ACity.ComputeExpansionCost");
		}

		public float GetExpansionProgress(ATileCoord coord)
		{
			throw new NotImplementedException("unwritten: ACity.GetExpansionProgress");
		}

		public float GetExpansionPointsPerTile()
		{
			throw new NotImplementedException("unwritten: ACity.GetExpansionPointsPerTile");
		}

		#endregion

		#region Unrest and outbreaks

		public int GetUnrestLevel()
		{
			throw new NotImplementedException("unwritten: ACity.GetUnrestLevel");
		}

		public float GetUnrestDelta()
		{
			throw new NotImplementedException("unwritten: ACity.GetUnrestDelta");
		}

		public string GetUnrestDeltaTooltip()
		{
			throw new NotImplementedException("unwritten: ACity.GetUnrestDeltaTooltip");
		}

		public Sprite GetUnrestIcon(int unrestLevel)
		{
			throw new NotImplementedException("unwritten: ACity.GetUnrestIcon");
		}

		public void ComputeUnrest(bool notify)
		{
			throw new NotImplementedException("unwritten: ACity.ComputeUnrest");
		}

		public Sprite GetOutbreakSprite(out int outbreakScale)
		{
			throw new NotImplementedException("unwritten: ACity.GetOutbreakSprite");
		}

		public string GetOutbreakChanceText()
		{
			throw new NotImplementedException("unwritten: ACity.GetOutbreakChanceText");
		}

		#endregion

		#region Religion

		public Dictionary<string, float> GetReligions(bool includeSecular, bool includeNone = false, bool usePrevious = false)
		{
			throw new NotImplementedException("unwritten: ACity.GetReligions");
		}

		public bool HasAnyReligion()
		{
			throw new NotImplementedException("unwritten: ACity.HasAnyReligion");
		}

		public void AdjustReligionPoints(string religionID, float delta, bool notify, ATileCoord fromCoord)
		{
			throw new NotImplementedException("unwritten: ACity.AdjustReligionPoints");
		}

		public Dictionary<string, int> GetReligiousPopulation()
		{
			throw new NotImplementedException("unwritten: ACity.GetReligiousPopulation");
		}

		public float GetFaithFromPopulation(string religionID, int population)
		{
			throw new NotImplementedException("unwritten: ACity.GetFaithFromPopulation");
		}

		public Sprite GetDominantReligionSprite()
		{
			throw new NotImplementedException("unwritten: ACity.GetDominantReligionSprite");
		}

		public string GetReligionPresenceTooltipText()
		{
			throw new NotImplementedException("unwritten: ACity.GetReligionPresenceTooltipText");
		}

		public List<AReligionSource> GetPrevReligiousSourcesVisData()
		{
			throw new NotImplementedException("unwritten: ACity.GetPrevReligiousSourcesVisData");
		}

		#endregion

		#region Vassals and links

		public void GetIntegrationProgress(out float curProgress, out float totalProgress, out float progressPerTurn)
		{
			throw new NotImplementedException("unwritten: ACity.GetIntegrationProgress");
		}

		public float GetVassalProsperity()
		{
			throw new NotImplementedException("unwritten: ACity.GetVassalProsperity");
		}

		public AResourceEntry GetDestroyVassalPenalty(out float nextCost)
		{
			throw new NotImplementedException("unwritten: ACity.GetDestroyVassalPenalty");
		}

		public bool CheckCanDestroyVassal(out string failureText)
		{
			throw new NotImplementedException("unwritten: ACity.CheckCanDestroyVassal");
		}

		public void GetPossibleLinkedCities(List<ACity> cities)
		{
			throw new NotImplementedException("unwritten: ACity.GetPossibleLinkedCities");
		}

		public void MergeSubregion(ACity subregion, bool notify)
		{
			throw new NotImplementedException("unwritten: ACity.MergeSubregion");
		}

		public ACity GetLinkedCity()
		{
			throw new NotImplementedException("unwritten: ACity.GetLinkedCity");
		}

		#endregion

		#region Economy and workers

		public void GetTradeSlots(out int imports, out int exports)
		{
			throw new NotImplementedException("unwritten: ACity.GetTradeSlots");
		}

		public IEnumerable<string> GetProvidedImportGoods()
		{
			throw new NotImplementedException("unwritten: ACity.GetProvidedImportGoods");
		}

		public AResourceManifest GetIncomingGoods(bool incomeOutput, bool useIngressEgress)
		{
			throw new NotImplementedException("unwritten: ACity.GetIncomingGoods");
		}

		public void FullRefreshEconomy(bool notify)
		{
			throw new NotImplementedException("unwritten: ACity.FullRefreshEconomy");
		}

		public void CheckRefreshEconomy()
		{
			throw new NotImplementedException("unwritten: ACity.CheckRefreshEconomy");
		}

		public void UpdateGoodsEconomy()
		{
			throw new NotImplementedException("unwritten: ACity.UpdateGoodsEconomy");
		}

		public void ClearTileYieldCache()
		{
			throw new NotImplementedException("unwritten: ACity.ClearTileYieldCache");
		}

		public void HasAnyFreeWorkers(out int numFreeWorkers)
		{
			throw new NotImplementedException("unwritten: ACity.HasAnyFreeWorkers");
		}

		public void DetermineBonusWorkers()
		{
			throw new NotImplementedException("unwritten: ACity.DetermineBonusWorkers");
		}

		public bool GetWorkerCodeLockStatus(string workerCode)
		{
			throw new NotImplementedException("unwritten: ACity.GetWorkerCodeLockStatus");
		}

		public void SetWorkerCodeLockStatus(string workerCode, bool locked)
		{
			throw new NotImplementedException("unwritten: ACity.SetWorkerCodeLockStatus");
		}

		public string GetTitleTextFromWorkerCode(string workerCode)
		{
			throw new NotImplementedException("unwritten: ACity.GetTitleTextFromWorkerCode");
		}

		#endregion

		#region Save

		public void Capture(ACityState state)
		{
			state.EntityID = GetTile().GetUniqueID();
			state.PlayerNum = PlayerNum;
			state.ControlledLocations = new List<ATileCoord>(ControlledLocations);
			state.LinkedTownLocations = new List<ATileCoord>();
			foreach (ATown town in LinkedTowns)
			{
				state.LinkedTownLocations.Add(town.GetTile().CurrentLoc.TileCoord);
			}
			state.TradeEntries = new List<ATradeEntry>(TradeEntries);
			state.ActiveNeeds = new List<string>(ActiveNeeds);
			List<string> queueState;
			PrimaryProductionQueue.CaptureState(out queueState);
			state.ProductionQueue = queueState;
		}

		public void Apply(ACityState state)
		{
			PlayerNum = state.PlayerNum;
			ControlledLocations = new List<ATileCoord>(state.ControlledLocations);
			PendingLinkedTownLocations = new List<ATileCoord>(state.LinkedTownLocations);
			TradeEntries = new List<ATradeEntry>(state.TradeEntries);
			ActiveNeeds = new List<string>(state.ActiveNeeds);
			PrimaryProductionQueue.ApplyState(state.ProductionQueue);
		}

		public void PostLoad()
		{
			throw new NotImplementedException("unwritten: ACity.PostLoad");
		}

		#endregion
	}
}
