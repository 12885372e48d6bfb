/*
 * Runs one region's economy and turn as a Unity component that sits beside its city-centre tile.
 * DoTurnMechanics is the per-turn entry point. It refreshes income through FullRefreshEconomy
 * (tile yield caches, ComputeIncome, ComputeNeeds, ApplyIncomeProjections), then grows population
 * from stored food, feeds production into PrimaryProductionQueue, expands into a border tile,
 * hands player resources and import payments to the owner, spreads religion and finally updates
 * unrest. Persistent numbers live in the sibling AGameData under the string keys declared below,
 * while CityIncome, NeedSatisfaction and the religion snapshots are rebuilt at runtime and are not
 * part of Capture. PostLoad must run after Apply and after every town entity exists, because towns
 * are saved only as coordinates.
 */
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
		/// <summary>
		/// Production left over from a turn whose queue used less than it had; AddDataIncome skips
		/// this key, so it is carried over but never counted as income.
		/// </summary>
		public static string cOverflowProductionPoints = "OverflowProductionPoints";
		/// <summary>
		/// Used both as the income key and, followed by "-" and a coord, as the root of per-tile
		/// expansion progress (see GetExpansionProgressKey).
		/// </summary>
		public static string cExpansionPoints = "ExpansionPoints";
		public static string cPopulation = "Population";
		/// <summary>
		/// Starting data of a queued entity; GetPopulation(false) subtracts it for every queued
		/// item.
		/// </summary>
		public static string cPopulationCost = "PopulationCost";
		public static string cJustCompletedInfo = "JustCompletedInfo";
		public static string cStatVassalIntegration = "StatVassalIntegration";
		public static string cStatVassalProsperity = "StatVassalProsperity";
		public static string cDeployedGoodsRoot = "DeployedGoods";
		public static string cSpawnAtTypeRoot = "SpawnAtType";
		/// <summary>
		/// Game data named "NeedAdjust-&lt;need key&gt;" adds straight to that need's supply in
		/// ComputeNeeds.
		/// </summary>
		public static string cNeedAdjust = "NeedAdjust";

		// Religion
		public static string cReligionNone = "ReligionNone";
		/// <summary>
		/// None, Secular and Any are pseudo-religions: IsReligionReal rejects them, so they never
		/// get points, faith or sources.
		/// </summary>
		public static string cReligionSecular = "ReligionSecular";
		public static string cReligionAny = "ReligionAny";
		/// <summary>
		/// Root of the per-religion keys "ReligionPoints-&lt;religion&gt;", read by
		/// GetReligionPoints and written by AdjustReligionPoints.
		/// </summary>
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

		/// <summary>
		/// Owner's player number; it stays -1 until Start copies it from the tile or Apply restores
		/// it from a save.
		/// </summary>
		public int PlayerNum = -1;
		/// <summary>
		/// When set, DoTurnMechanics returns at once and GetIsExpansionAllowed refuses.
		/// </summary>
		public bool IsBeingDestroyed = false;

		/// <summary>
		/// Hooked to this object only by InitProductionQueue, which both Start and DoTurnMechanics
		/// call before using it.
		/// </summary>
		public AProductionQueue PrimaryProductionQueue = new AProductionQueue();

		/// <summary>
		/// Coordinates of the region's tiles, the city's own tile included (Start adds it first);
		/// GetControlledTiles walks them in insertion order.
		/// </summary>
		protected List<ATileCoord> ControlledLocations = new List<ATileCoord>();
		/// <summary>
		/// Town components; AddLinkedTown keeps this free of duplicates, and it is saved as
		/// coordinates and rebuilt in PostLoad.
		/// </summary>
		protected List<ATown> LinkedTowns = new List<ATown>();
		/// <summary>
		/// Indexed by trade slot, imports first and then exports (see SetTradeEntry); it can be
		/// shorter than the slot count, since it only grows when a slot is first set.
		/// </summary>
		protected List<ATradeEntry> TradeEntries = new List<ATradeEntry>();
		/// <summary>
		/// IDs of needs met below 1, refilled by ComputeNeeds and listed in the population tooltip.
		/// </summary>
		protected List<string> ActiveNeeds = new List<string>();

		// Town coordinates read from a save, linked again in PostLoad
		protected List<ATileCoord> PendingLinkedTownLocations = new List<ATileCoord>();

		// City game data keys
		public static string cSiegeDebuffID = "SiegeDebuff";
		public static string cTagProjectOutput = "ProjectOutput:";
		public static string cIsVassal = "IsVassal";
		public static string cIsSubregion = "IsSubregion";
		public static string cRegionLevel = "RegionLevel";
		public static string cPopulationLimitBonus = "PopulationLimitBonus";
		public static string cFoodStored = "FoodStored";
		public static string cUnrest = "Unrest";
		public static string cStatUnrestSuppression = "StatUnrestSuppression";
		public static string cStatHealth = "StatHealth";
		public static string cStatHealthMax = "StatHealthMax";
		public static string cExpansionCostKey = "ExpansionCost";
		public static string cExpansionPointsPerTile = "ExpansionPointsPerTile";
		public static string cLinkedCity = "LinkedCity";
		public static string cTradeSlotsImport = "TradeSlotsImport";
		public static string cTradeSlotsExport = "TradeSlotsExport";
		public static string cBonusWorkers = "BonusWorkers";
		public static string cWorkerCodeLockedRoot = "WorkerCodeLocked-";
		public static string cTradeSource = "Trade";
		public static string cUnrestIconRoot = "Unrest-";
		public static string cCityIncomeBuffRoot = "CityIncome";

		// Game values of growth
		public static string cGameValueGrowthFoodBase = "#CITY_GROWTH_FOOD_BASE";
		public static string cGameValueGrowthFoodPerPop = "#CITY_GROWTH_FOOD_PER_POP";

		// Unrest points per unrest level, and the highest level (an outbreak)
		public static float cUnrestPerLevel = 2.0f;
		public static int cMaxUnrestLevel = 3;
		// People a region feeds, houses and keeps content without any supply
		public static int cNeedFreePopulation = 2;
		// Religion points one person holds
		public static float cReligionPointsPerPop = 10.0f;
		// Culture paid per person of a vassal broken up
		public static float cDestroyVassalCulturePerPop = 5.0f;

		// Runtime state (rebuilt from the game data and the map after a load)
		protected AResourceManifest CityIncome = new AResourceManifest();
		/// <summary>
		/// Need ID to satisfaction, capped by the MaxNeedSatisfaction game value; every value below
		/// 1 adds its shortfall to the unrest delta.
		/// </summary>
		protected Dictionary<string, float> NeedSatisfaction = new Dictionary<string, float>();
		/// <summary>
		/// Copy of the religion points taken at the start of the turn, read by GetReligions when
		/// usePrevious is set.
		/// </summary>
		protected Dictionary<string, float> PrevReligionPoints = new Dictionary<string, float>();
		/// <summary>
		/// Pressure received this turn from other coordinates through AdjustReligionPoints; at turn
		/// start it moves to PrevReligiousSourcesVisData and is cleared.
		/// </summary>
		protected List<AReligionSource> ReligiousSourcesVisData = new List<AReligionSource>();
		protected List<AReligionSource> PrevReligiousSourcesVisData = new List<AReligionSource>();
		/// <summary>
		/// Everything the queue completed in this session; GetBuildings keeps only those not
		/// removed and tagged Building, and Capture does not store it.
		/// </summary>
		protected List<AEntity> BuiltEntities = new List<AEntity>();
		/// <summary>
		/// Filled on first use by GetCityFrame.
		/// </summary>
		protected ACityFrame CityFrame;
		/// <summary>
		/// Set by SetCityAttackUsed and cleared at turn start, so the attack is available once per
		/// turn.
		/// </summary>
		protected bool HasCityAttackBeenUsed = false;
		/// <summary>
		/// Guards PrimaryProductionQueue.Init so that it runs only once per object.
		/// </summary>
		protected bool ProductionQueueReady = false;

		/// <summary>
		/// True only for a non-empty ID that is none of the three pseudo-religions; every religion
		/// path uses it to keep those IDs out of the point keys.
		/// </summary>
		public static bool IsReligionReal(string religionID)
		{
			return !string.IsNullOrEmpty(religionID) &&
				religionID != cReligionNone &&
				religionID != cReligionSecular &&
				religionID != cReligionAny;
		}

		public static string GetSiegeDebuffID()
		{
			return cSiegeDebuffID;
		}

		/// <summary>
		/// Builds one production-to-resource conversion per output tag of a city project; each
		/// entry turns so many production points into units of the named resource.
		/// </summary>
		public static List<AResourceEntry> GetCityProjectOutput(AEntityInfo entityInfo, APlayer player)
		{
			List<AResourceEntry> outputs = new List<AResourceEntry>();
			// A project converts production into what its "ProjectOutput:<resource>,<points per unit>,<amount>" tags name
			foreach (string tag in entityInfo.GetTagsFromRoot(cTagProjectOutput))
			{
				// The parts are resource ID, points per unit and an optional amount per unit: a
				// remainder of "X,20,2" gives 2 of X for every 20 production points.
				List<string> parts = AGame.Split(tag, ',');
				float pointsPerUnit;
				float amount = 1f;
				// A tag with no points-per-unit, or with a non-positive value, is logged and
				// skipped while the other tags still count.
				if (parts.Count < 2 || !float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out pointsPerUnit) || pointsPerUnit <= 0f)
				{
					ALogger.LogWarningFormat("City project {0} has malformed output {1}", entityInfo.ID, tag);
					continue;
				}
				if (parts.Count > 2)
				{
					// A failed parse here leaves amount at 0, because float.TryParse sets its out
					// value to zero on failure.
					float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out amount);
				}
				if (player != null)
				{
					// The owner's project output factor scales the amount: with a factor of 0.5,
					// an amount of 2 becomes 3.
					amount *= 1f + player.GetComponent<AGameData>().GetFloatValue(APlayer.cProjectOutputFactor);
				}
				outputs.Add(new AResourceEntry(cProductionPoints, pointsPerUnit, parts[0], amount, ResourceConversionType.RCT_Produced));
			}
			return outputs;
		}

		/// <summary>
		/// Progress toward each tile is stored under its own key, so several tiles can be partly
		/// paid at once without mixing.
		/// </summary>
		public static string GetExpansionProgressKey(ATileCoord coord)
		{
			return cExpansionPoints + "-" + coord.ToString();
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
			// Null when no tile component is present or the tile stands on no location.
			return tile != null ? tile.CurrentLoc : null;
		}

		public ATileCoord GetTileCoord()
		{
			// Reads through GetLocation, so it needs the city tile to stand on a location.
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
			// Cleared first so the caller's list can be reused without leftovers.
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
			// Adding a town twice is ignored.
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
			// Because TradeEntries grows only as slots are set, an index inside the slot count can
			// still be past its end and return null.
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
			AEntityTile tile = GetTile();
			string name = GetComponent<AGameData>().GetStringValue(AEntity.cEntityName);
			// A name set in game data wins; otherwise the tile's display name is used, and with no
			// tile the GameObject's name.
			if (!string.IsNullOrEmpty(name))
			{
				return name;
			}
			return tile != null ? tile.GetDisplayName() : gameObject.name;
		}

		public bool IsVassal()
		{
			return GetComponent<AGameData>().GetFloatValueAsBool(cIsVassal);
		}

		public bool IsOutpost()
		{
			AEntityTile tile = GetTile();
			return tile != null && tile.HasTag(cTagOutpost);
		}

		public bool IsSubregion()
		{
			return GetComponent<AGameData>().GetFloatValueAsBool(cIsSubregion);
		}

		public int GetPopulation(bool includePending = true)
		{
			int pop = GetComponent<AGameData>().GetFloatValueAsInt(cPopulation);
			if (!includePending)
			{
				// People promised to the units in the queue are not counted
				for (int i = 0; i < PrimaryProductionQueue.GetCount(); i++)
				{
					AEntityInfo queued = PrimaryProductionQueue.GetQueuedItem(i);
					if (queued != null)
					{
						// Example: population 5 with one queued unit costing 2 gives 3; the result
						// is clamped at 0.
						pop -= queued.GetStartingDataValueAsInt(cPopulationCost, GetPlayer());
					}
				}
			}
			return Mathf.Max(0, pop);
		}

		public int GetRegionLevel()
		{
			// Defaults to 1 when unset and never goes below 1, since the population limit and the
			// trade slots multiply by it.
			return Mathf.Max(1, GetComponent<AGameData>().GetFloatValueAsInt(cRegionLevel, 1));
		}

		public int GetMaximumPopulation()
		{
			APlayer plr = GetPlayer();
			float perLevel = (plr != null) ? plr.GetGameValue(APlayer.cGameValuePopulationLimitPerRegionLevel, false, false, 5f) : 5f;
			// Example: 5 per level at level 2 with a bonus of 1 gives 11; without a player the
			// per-level value falls back to 5.
			return Mathf.RoundToInt(perLevel * GetRegionLevel()) + GetComponent<AGameData>().GetFloatValueAsInt(cPopulationLimitBonus);
		}

		public string GetPopulationTooltipText(bool showDetails)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-City-PopulationFormat"), GetPopulation(), GetMaximumPopulation()));
			if (showDetails)
			{
				// The growth line shows food stored, the cost of the next person and this turn's
				// food income from the last refresh.
				sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-City-GrowthFormat"), GetFoodStored(), GetGrowthCost(), GetProjectedIncome(cResCityFood)));
				foreach (string need in ActiveNeeds)
				{
					sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-City-UnmetNeedFormat"), need));
				}
			}
			return AGame.TrimTrailingWhitespace(sb.ToString(), false);
		}

		public void KillPopulation(int count, bool notify)
		{
			// A zero or negative count changes nothing.
			if (count <= 0)
			{
				return;
			}
			AWorkerManager wm = GetComponent<AWorkerManager>();
			// Only the workers the worker manager reports as killed leave the population; with no
			// worker manager the whole count goes.
			int killed = (wm != null) ? wm.KillWorkers(count) : count;
			AGameData gd = GetComponent<AGameData>();
			int newPop = Mathf.Max(0, GetPopulation() - killed);
			gd.SetBaseValue(cPopulation, newPop);
			APlayer plr = GetPlayer();
			if (plr != null)
			{
				// The owner's totals are recomputed before this region's economy, which then reads
				// the lowered population.
				plr.ComputeTotalPopulation(notify);
			}
			FullRefreshEconomy(notify);
		}

		public void SetSelected(bool selected)
		{
			// The frame is refreshed whether the city was selected or deselected.
			ACityFrame frame = GetCityFrame();
			if (frame != null)
			{
				frame.Refresh();
			}
			// Deselected, the city view closes and the main UI comes back
			if (!selected && AUIManager.Instance != null)
			{
				AUIManager.Instance.OnCitySelected(null);
			}
		}

		public void UpdateFrame()
		{
			// The frame shows the city once the city's start has bound it (SetCity)
			ACityFrame frame = GetCityFrame();
			if (frame != null && frame.City == this)
			{
				frame.Refresh();
			}
		}

		public void SetCityFrameVisibility(bool visible)
		{
			ACityFrame frame = GetCityFrame();
			if (frame != null)
			{
				frame.gameObject.SetActive(visible);
			}
		}

		public ACityFrame GetCityFrame()
		{
			if (CityFrame == null)
			{
				// Searches inactive children too, so a hidden frame is still found; the result is
				// kept for later calls.
				CityFrame = GetComponentInChildren<ACityFrame>(true);
			}
			return CityFrame;
		}

		public bool HasCityAttackAvailable(bool checkActionPoints = false)
		{
			// Checks go from cheapest to dearest: outpost or used attack first, then the card and
			// its targets, then the card's own play rules.
			if (IsOutpost() || HasCityAttackBeenUsed)
			{
				return false;
			}
			AEntityTile tile = GetTile();
			if (tile == null || !tile.HasActionCard(cCityAttackCardName) || GetCityAttackTargets().Count == 0)
			{
				return false;
			}
			// Its card's requirements (the tech it needs) are met
			if (tile.GetActionCard(cCityAttackCardName).CanPlay(tile, false, null, false, GetPlayer(), false, true) != CanPlayResult.CPR_CanPlay)
			{
				return false;
			}
			if (checkActionPoints)
			{
				// The attack card's action point is the city centre's
				return tile.GetComponent<AGameData>().GetFloatValue(ACard.cActionPoints) > 0f;
			}
			return true;
		}

		/// <summary>
		/// The units of players hostile to the city's owner standing beside the city: what its
		/// attack may strike.
		/// </summary>
		public List<AEntityCharacter> GetCityAttackTargets()
		{
			List<AEntityCharacter> targets = new List<AEntityCharacter>();
			APlayer plr = GetPlayer();
			ALocation loc = GetLocation();
			if (plr == null || loc == null)
			{
				return targets;
			}
			foreach (ALocation adjacent in loc.GetAdjacentLocations())
			{
				foreach (AEntityCharacter unit in adjacent.GetEntitiesWithComponent<AEntityCharacter>())
				{
					// Only the locations next to the city are searched, not the city's own;
					// removed units and units of non-hostile players are skipped.
					if (!unit.IsRemoved && plr.IsHostileTo(unit.PlayerNum, true))
					{
						targets.Add(unit);
					}
				}
			}
			return targets;
		}

		public void SetCityAttackUsed()
		{
			HasCityAttackBeenUsed = true;
			UpdateFrame();
		}

		public void ResetVisibilityFromCityAttack()
		{
			HasCityAttackBeenUsed = false;
			UpdateFrame();
		}

		public bool HasBuildingAction(string actionCardName)
		{
			// The city centre is one of the city's buildings
			if (GetTile() != null && GetTile().HasActionCard(actionCardName))
			{
				return true;
			}
			foreach (AEntity building in GetBuildings())
			{
				if (building != null && building.HasActionCard(actionCardName))
				{
					return true;
				}
			}
			return false;
		}

		public bool HasSiegeDebuff()
		{
			AGameData gd = GetComponent<AGameData>();
			// Any buff with the siege ID counts, whatever its strength.
			return gd.FindExistingBuff(cSiegeDebuffID) != null;
		}

		public bool HasInjuredDefenders()
		{
			ALocation loc = GetLocation();
			if (loc == null)
			{
				return false;
			}
			// Only the owner's entities at the city's own location count as defenders.
			foreach (AEntity ent in loc.GetEntities(PlayerNum))
			{
				AEntityCharacter unit = (ent != null) ? ent.GetComponent<AEntityCharacter>() : null;
				if (unit == null)
				{
					continue;
				}
				AGameData ugd = unit.GetComponent<AGameData>();
				// A unit counts as injured whenever its health is below its max.
				if (ugd.GetFloatValue(cStatHealth) < ugd.GetFloatValue(cStatHealthMax))
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Tiles and buildings

		public List<AEntityTile> GetControlledTiles(string filterTag = "")
		{
			List<AEntityTile> tiles = new List<AEntityTile>();
			// Coords with no tile on the map are skipped, and an empty filterTag keeps every tile.
			foreach (ATileCoord coord in ControlledLocations)
			{
				AEntityTile tile = AMapController.Instance.GetTile(coord);
				if (tile == null)
				{
					continue;
				}
				if (!string.IsNullOrEmpty(filterTag) && !tile.HasTag(filterTag))
				{
					continue;
				}
				tiles.Add(tile);
			}
			return tiles;
		}

		public List<AEntityTile> GetAllTiles()
		{
			List<AEntityTile> tiles = GetControlledTiles();
			AEntityTile own = GetTile();
			// The city tile is put first when it is missing; Start already adds its coord, so it
			// is normally in the list already.
			if (own != null && !tiles.Contains(own))
			{
				tiles.Insert(0, own);
			}
			return tiles;
		}

		public IEnumerable<ALocation> GetAllBorderLocations()
		{
			List<ALocation> border = new List<ALocation>();
			foreach (ATileCoord coord in ControlledLocations)
			{
				// A neighbour counts as border only if the region does not hold it, and each
				// location is added once even when several region tiles touch it; its owner is not
				// checked here, since Expand filters owned ones.
				foreach (ATileCoord adj in AMapController.GetAdjacentCoords(coord))
				{
					if (ControlledLocations.Contains(adj))
					{
						continue;
					}
					ALocation loc = AMapController.Instance.GetLocation(adj);
					if (loc != null && !border.Contains(loc))
					{
						border.Add(loc);
					}
				}
			}
			return border;
		}

		public void RemoveControlledLocation(ATileCoord coord, bool updateBorders)
		{
			// A coord the region does not hold changes nothing.
			if (!ControlledLocations.Remove(coord))
			{
				return;
			}
			AEntityTile tile = AMapController.Instance.GetTile(coord);
			// The tile is released only if it still points at this city, so a tile already taken
			// by another city keeps its centre and workers.
			if (tile != null && tile.CityCenter == GetTile())
			{
				AWorkerManager wm = GetComponent<AWorkerManager>();
				if (wm != null)
				{
					wm.RemoveAllWorkers(tile);
				}
				tile.CityCenter = null;
			}
			// Yields cached on the remaining tiles may depend on the region's shape, so they are
			// dropped.
			ClearTileYieldCache();
			if (updateBorders)
			{
				// Without updateBorders the income stays as it was until the next refresh.
				FullRefreshEconomy(false);
			}
		}

		public List<AEntityBuilding> GetTileImprovements(string withTag, bool includeRazed, bool includeQueued)
		{
			List<AEntityBuilding> found = new List<AEntityBuilding>();
			// GetAllTiles includes the city tile, so improvements on it count too.
			foreach (AEntityTile tile in GetAllTiles())
			{
				if (tile.CurrentLoc == null)
				{
					continue;
				}
				foreach (AEntity ent in tile.CurrentLoc.GetEntitiesWithTag(AEntityTile.cTagTileImprovement, includeRazed))
				{
					AEntityBuilding building = ent.GetComponent<AEntityBuilding>();
					if (building == null)
					{
						continue;
					}
					if (!string.IsNullOrEmpty(withTag) && !building.HasTag(withTag))
					{
						continue;
					}
					found.Add(building);
				}
			}
			return found;
		}

		public List<AEntity> GetBuildings(bool includeQueued = false)
		{
			List<AEntity> buildings = new List<AEntity>();
			ALocation loc = GetLocation();
			if (loc != null)
			{
				// The city's own entity also carries the Building tag, so its GameObject is left
				// out.
				foreach (AEntity ent in loc.GetEntitiesWithTag(cTagBuilding))
				{
					if (ent != null && ent.gameObject != gameObject && !buildings.Contains(ent))
					{
						buildings.Add(ent);
					}
				}
			}
			// Completed entities add whatever was not found at the location, skipping removed ones
			// and anything not tagged Building, such as trained units.
			foreach (AEntity built in BuiltEntities)
			{
				if (built != null && !built.IsRemoved && !buildings.Contains(built) && built.HasTag(cTagBuilding))
				{
					buildings.Add(built);
				}
			}
			if (includeQueued)
			{
				// Queued items have no entity yet: they are counted by the callers through the queue
			}
			return buildings;
		}

		public int GetBuildingCount(string typeID)
		{
			int count = 0;
			foreach (AEntity building in GetBuildings())
			{
				if (building.TypeID == typeID)
				{
					count++;
				}
			}
			return count;
		}

		public bool HasBuilding(string typeID)
		{
			return GetBuildingCount(typeID) > 0;
		}

		public int GetTileImprovementCount(string typeID)
		{
			int count = 0;
			foreach (AEntityBuilding imp in GetTileImprovements("", false, false))
			{
				if (imp.TypeID == typeID)
				{
					count++;
				}
			}
			return count;
		}

		public AEntityTile FindClosestSettlement(ATileCoord coord)
		{
			AEntityTile best = GetTile();
			// The city starts as the best; with no location its distance is int.MaxValue, so any
			// town beats it.
			int bestDist = (best != null && best.CurrentLoc != null) ? best.CurrentLoc.TileCoord.TileDistance(coord) : int.MaxValue;
			foreach (ATown town in LinkedTowns)
			{
				if (town == null)
				{
					continue;
				}
				int dist = town.GetTileCoord().TileDistance(coord);
				// Only a strictly closer town replaces the best, so a tie keeps the city or the
				// earlier town.
				if (dist < bestDist)
				{
					bestDist = dist;
					best = town.GetTile();
				}
			}
			return best;
		}

		public ATileCoord GetSpawnLocation(AEntityInfo entityInfo)
		{
			// A unit may be set to come out at a chosen tile type ("SpawnAtType-<entity>")
			string spawnAt = GetComponent<AGameData>().GetStringValue(cSpawnAtTypeRoot + "-" + entityInfo.ID);
			if (!string.IsNullOrEmpty(spawnAt))
			{
				foreach (AEntityTile tile in GetControlledTiles())
				{
					// The first controlled tile of that type, in region order, is used; with none,
					// units appear at the city tile.
					if (tile.TypeID == spawnAt)
					{
						return tile.CurrentLoc.TileCoord;
					}
				}
			}
			return GetTileCoord();
		}

		public int GetTurnsToBuild(AEntityInfo entityInfo)
		{
			return PrimaryProductionQueue.GetTurnsToBuild(entityInfo);
		}

		public void OnBuildQueueCompleted(AEntity builtEntity)
		{
			if (builtEntity == null)
			{
				return;
			}
			BuiltEntities.Add(builtEntity);
			APlayer plr = GetPlayer();
			// A human owner whose queue has just run dry gets an alert pointing at the city.
			if (PrimaryProductionQueue.IsEmpty() && plr != null && plr.PlayerType == APlayerType.PT_Human)
			{
				AGameAlert alert = AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_CityQueueEmpty, PlayerNum);
				alert.TargetCoord = GetTileCoord();
			}
			// Refreshed because the new entity may add income or change needs.
			FullRefreshEconomy(true);
		}

		#endregion

		#region Expansion

		public bool GetIsExpansionAllowed()
		{
			// Outposts, vassals and regions being destroyed never grow.
			return !IsOutpost() && !IsVassal() && !IsBeingDestroyed;
		}

		public float ComputeExpansionCost(ALocation location, int forPlayer)
		{
			if (location == null)
			{
				return 0f;
			}
			APlayer plr = AGame.Instance.GetPlayer(forPlayer);
			// The terrain's own cost, grown with each tile the region already holds
			float terrainCost = 1f;
			AEntityTile tile = location.GetTile();
			if (tile != null)
			{
				terrainCost = Mathf.Max(1f, tile.GetComponent<AGameData>().GetFloatValue(cExpansionCostKey, 1f));
			}
			// Example: 10 points per tile, terrain cost 2 and 4 tiles held give 10 × 2 × (1 + 0.25
			// × 4) = 40; each tile held adds a quarter of the base cost.
			float cost = GetExpansionPointsPerTile() * terrainCost * (1f + 0.25f * ControlledLocations.Count);
			if (plr != null && plr.GetSocialFabricActive())
			{
				// With the social fabric active, the government value times the reduction lowers
				// the cost; the result is never below 1.
				cost *= 1f - plr.GetGameValue(APlayer.cGameValueSocialFabricExpansionCostReduction, false, false, 0f) * plr.GetSocialFabricValue(ADomainManager.cDomainGovernment);
			}
			return Mathf.Max(1f, cost);
		}

		public float GetExpansionProgress(ATileCoord coord)
		{
			return GetComponent<AGameData>().GetFloatValue(GetExpansionProgressKey(coord));
		}

		public float GetExpansionPointsPerTile()
		{
			// Defaults to 10 when unset and is never below 1.
			return Mathf.Max(1f, GetComponent<AGameData>().GetFloatValue(cExpansionPointsPerTile, 10f));
		}

		#endregion

		#region Unrest and outbreaks

		public int GetUnrestLevel()
		{
			float unrest = GetComponent<AGameData>().GetFloatValue(cUnrest);
			// Example: unrest 5 at 2 points per level gives level 2; 6 or more gives the top level
			// 3.
			return Mathf.Clamp(Mathf.FloorToInt(unrest / cUnrestPerLevel), 0, cMaxUnrestLevel);
		}

		public float GetUnrestDelta()
		{
			float delta = 0f;
			foreach (KeyValuePair<string, float> need in NeedSatisfaction)
			{
				// Each need short of 1 adds its shortfall: needs at 0.5 and 0.8 add 0.7.
				if (need.Value < 1f)
				{
					delta += 1f - need.Value;
				}
			}
			APlayer plr = GetPlayer();
			if (plr != null)
			{
				// The owner's war unrest adds to every region.
				delta += plr.GetTotalWarUnrest();
				if (plr.GetSocialFabricActive())
				{
					delta -= plr.GetGameValue(APlayer.cGameValueSocialFabricUnrestReduction, false, false, 0f) * plr.GetSocialFabricValue(ADomainManager.cDomainArts);
				}
			}
			// Suppression from buildings or units subtracts directly and can push the delta below
			// zero.
			delta -= GetComponent<AGameData>().GetFloatValue(cStatUnrestSuppression);
			// Met needs calm the region down by one a turn
			if (delta <= 0f && GetComponent<AGameData>().GetFloatValue(cUnrest) > 0f)
			{
				// Since delta - 1 is at most -1 here, a calm region with unrest always drops by
				// exactly 1 a turn; with no unrest the negative delta is returned unchanged.
				return Mathf.Max(-1f, delta - 1f);
			}
			return delta;
		}

		public string GetUnrestDeltaTooltip()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-City-UnrestDeltaFormat"), GetUnrestDelta()));
			foreach (KeyValuePair<string, float> need in NeedSatisfaction)
			{
				if (need.Value < 1f)
				{
					sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-City-UnmetNeedFormat"), need.Key));
				}
			}
			return AGame.TrimTrailingWhitespace(sb.ToString(), false);
		}

		public Sprite GetUnrestIcon(int unrestLevel)
		{
			// The icon name is the root followed by the level, so level 2 loads "Unrest-2".
			return AGame.LoadIcon(cUnrestIconRoot + unrestLevel);
		}

		public void ComputeUnrest(bool notify)
		{
			// Income first, then needs from it, so the delta below reads the current satisfaction.
			ComputeIncome();
			ComputeNeeds();
			AGameData gd = GetComponent<AGameData>();
			// Stored unrest never goes below 0 and has no ceiling; only GetUnrestLevel caps it
			// when read.
			float unrest = Mathf.Max(0f, gd.GetFloatValue(cUnrest) + GetUnrestDelta());
			gd.SetBaseValue(cUnrest, unrest);
			if (notify)
			{
				UpdateFrame();
			}
		}

		public Sprite GetOutbreakSprite(out int outbreakScale)
		{
			int level = GetUnrestLevel();
			// The scale is the level even below the top, but a sprite is returned only at the top
			// level.
			outbreakScale = level;
			return (level >= cMaxUnrestLevel) ? GetUnrestIcon(level) : null;
		}

		public string GetOutbreakChanceText()
		{
			int level = GetUnrestLevel();
			// Below the top the chance grows by a third per level: level 1 shows 33, level 2 shows
			// 67, level 3 shows 100.
			float chance = (level >= cMaxUnrestLevel) ? 1f : level / (float)cMaxUnrestLevel;
			return string.Format(AStringTable.Instance.GetString("UI-City-OutbreakChanceFormat"), Mathf.RoundToInt(chance * 100f));
		}

		#endregion

		#region Religion

		public Dictionary<string, float> GetReligions(bool includeSecular, bool includeNone = false, bool usePrevious = false)
		{
			Dictionary<string, float> result = new Dictionary<string, float>();
			// usePrevious reads the copy taken at turn start instead of the live points.
			Dictionary<string, float> points = usePrevious ? PrevReligionPoints : GetReligionPoints();
			float capacity = Mathf.Max(1f, GetPopulation() * cReligionPointsPerPop);
			float total = 0f;
			foreach (float val in points.Values)
			{
				total += val;
			}
			// The divisor is the larger of capacity and total, so shares never add up past 1.
			// Example: 3 people give a capacity of 30, and points of 12 and 6 give shares of 0.4
			// and 0.2, leaving 0.4.
			float denom = Mathf.Max(capacity, total);
			float religious = 0f;
			foreach (KeyValuePair<string, float> entry in points)
			{
				if (entry.Value <= 0f)
				{
					continue;
				}
				float frac = entry.Value / denom;
				result[entry.Key] = frac;
				religious += frac;
			}
			// The rest goes to Secular when the owner has secularism and includeSecular is set,
			// else to None when includeNone is set, else it is left out.
			float rest = Mathf.Max(0f, 1f - religious);
			APlayer plr = GetPlayer();
			bool secular = plr != null && plr.GetGameValue(cGameValueReligionSecularism, false, false, 0f) > 0f;
			if (secular && includeSecular)
			{
				result[cReligionSecular] = rest;
			}
			else if (includeNone)
			{
				result[cReligionNone] = rest;
			}
			return result;
		}

		public bool HasAnyReligion()
		{
			foreach (float val in GetReligionPoints().Values)
			{
				if (val > 0f)
				{
					return true;
				}
			}
			return false;
		}

		public void AdjustReligionPoints(string religionID, float delta, bool notify, ATileCoord fromCoord)
		{
			// Pseudo-religions and outposts take no points.
			if (!IsReligionReal(religionID) || IsOutpost())
			{
				return;
			}
			AGameData gd = GetComponent<AGameData>();
			string key = cReligionPoints + "-" + religionID;
			float capacity = Mathf.Max(1f, GetPopulation() * cReligionPointsPerPop);
			// The new value is held within 0 and the capacity, which is 10 points per person and
			// at least 1.
			float newVal = Mathf.Clamp(gd.GetFloatValue(key) + delta, 0f, capacity);
			// Pressure from one religion pushes the others back by as much as the region cannot hold
			float total = newVal;
			foreach (KeyValuePair<string, float> entry in GetReligionPoints())
			{
				if (entry.Key != religionID)
				{
					total += entry.Value;
				}
			}
			// Example: 2 people give a capacity of 20; with A at 8 and B at 10, adding 6 to A
			// gives 14 and a total of 24, so the overflow is 4.
			float overflow = total - capacity;
			if (overflow > 0f)
			{
				// The overflow is taken from the other religions in dictionary order until it is
				// gone; in the example above B drops from 10 to 6.
				foreach (KeyValuePair<string, float> entry in GetReligionPoints())
				{
					if (entry.Key == religionID || overflow <= 0f)
					{
						continue;
					}
					float take = Mathf.Min(entry.Value, overflow);
					gd.SetBaseValue(cReligionPoints + "-" + entry.Key, entry.Value - take);
					overflow -= take;
				}
			}
			gd.SetBaseValue(key, newVal);
			// Only pressure from a valid coordinate is recorded for display; SpreadReligion passes
			// Invalid for a region's own faith.
			if (fromCoord.IsValid())
			{
				AReligionSource visSource = new AReligionSource();
				visSource.FromCoord = fromCoord;
				visSource.ReligionID = religionID;
				visSource.Value = delta;
				ReligiousSourcesVisData.Add(visSource);
			}
			if (notify)
			{
				UpdateFrame();
			}
		}

		public Dictionary<string, int> GetReligiousPopulation()
		{
			Dictionary<string, int> pops = new Dictionary<string, int>();
			int population = GetPopulation();
			int assigned = 0;
			foreach (KeyValuePair<string, float> entry in GetReligions(true, true, false))
			{
				// Followers are rounded down per religion, so the counts can add up to less than
				// the population.
				int followers = Mathf.FloorToInt(entry.Value * population);
				pops[entry.Key] = followers;
				assigned += followers;
			}
			// What the rounding leaves goes to the non-believers
			string restKey = pops.ContainsKey(cReligionSecular) ? cReligionSecular : cReligionNone;
			int prev;
			pops.TryGetValue(restKey, out prev);
			// Example: 3 people with shares 0.4, 0.2 and 0.4 (None) floor to 1, 0 and 1; the one
			// left over goes to None, giving 2.
			pops[restKey] = prev + (population - assigned);
			return pops;
		}

		public float GetFaithFromPopulation(string religionID, int population)
		{
			if (!IsReligionReal(religionID))
			{
				return 0f;
			}
			APlayer plr = GetPlayer();
			// Without a player each believer makes 1 faith.
			float perPop = (plr != null) ? plr.GetGameValue(APlayer.cGameValueReligionFaithGeneratedPerReligiousPopulation, false, false, 1f) : 1f;
			return population * perPop;
		}

		public Sprite GetDominantReligionSprite()
		{
			string dominant = GetDominantReligion();
			if (!IsReligionReal(dominant))
			{
				return null;
			}
			AReligionInfo info;
			return AGame.Instance.GetReligionInfo(dominant, out info) ? info.LoadSprite() : null;
		}

		public string GetReligionPresenceTooltipText()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (KeyValuePair<string, int> entry in GetReligiousPopulation())
			{
				// Real religions use their display name as the visualized player sees it; Secular
				// and None come from the string table.
				string name = IsReligionReal(entry.Key) ? AGame.Instance.GetReligionDisplayName(entry.Key, AGame.Instance.GetVisualizedPlayer()) : AStringTable.Instance.GetString("UI-Religion-" + entry.Key);
				sb.AppendLine(string.Format("{0}: {1}", name, entry.Value));
			}
			return AGame.TrimTrailingWhitespace(sb.ToString(), false);
		}

		public List<AReligionSource> GetPrevReligiousSourcesVisData()
		{
			return PrevReligiousSourcesVisData;
		}

		#endregion

		#region Vassals and links

		public void GetIntegrationProgress(out float curProgress, out float totalProgress, out float progressPerTurn)
		{
			AGameData gd = GetComponent<AGameData>();
			curProgress = gd.GetFloatValue(cStatVassalIntegration);
			APlayer plr = GetPlayer();
			totalProgress = (plr != null) ? plr.GetGameValue(cGameValueVassalIntegrationCostNext, false, false, 100f) : 100f;
			// This is the same amount DoTurnMechanics adds from population: 4 people at prosperity
			// 1.5 give 6 a turn, before any deployed unit's bonus.
			progressPerTurn = GetPopulation() * GetVassalProsperity();
		}

		public float GetVassalProsperity()
		{
			float prosperity = GetComponent<AGameData>().GetFloatValue(cStatVassalProsperity);
			APlayer plr = GetPlayer();
			float max = (plr != null) ? plr.GetGameValue(cGameValueVassalProsperityMax, false, false, 1f) : 1f;
			// Held between 0 and the owner's maximum, which defaults to 1.
			return Mathf.Clamp(prosperity, 0f, max);
		}

		public AResourceEntry GetDestroyVassalPenalty(out float nextCost)
		{
			// Breaking a vassal costs culture by its population; the next one costs the same again
			float cost = Mathf.Ceil(GetPopulation() * cDestroyVassalCulturePerPop * (1f + GetComponent<AGameData>().GetFloatValue(cStatVassalIntegration) / 100f));
			// Example: 3 people with integration 10 give 3 × 5 × 1.1 = 16.5, rounded up to 17
			// culture.
			nextCost = cost;
			return new AResourceEntry(APlayer.cResCulture, cost);
		}

		public bool CheckCanDestroyVassal(out string failureText)
		{
			failureText = "";
			if (!IsVassal())
			{
				// The failure texts here are string-table keys, not looked-up text as in
				// SetTradeEntry.
				failureText = "UI-Vassal-NotAVassal";
				return false;
			}
			float nextCost;
			AResourceEntry penalty = GetDestroyVassalPenalty(out nextCost);
			APlayer plr = GetPlayer();
			// A missing owner also refuses; otherwise the owner's current culture must cover the
			// whole penalty.
			if (plr == null || plr.GetComponent<AGameData>().GetFloatValue(penalty.ID) < penalty.Count)
			{
				failureText = "UI-Vassal-CannotAffordDestroy";
				return false;
			}
			return true;
		}

		public void GetPossibleLinkedCities(List<ACity> cities)
		{
			cities.Clear();
			APlayer plr = GetPlayer();
			if (plr == null)
			{
				return;
			}
			foreach (ACity other in plr.GetAllCities())
			{
				// Only the owner's full cities qualify: not this one, and no outposts, subregions
				// or vassals.
				if (other == this || other.IsOutpost() || other.IsSubregion() || other.IsVassal())
				{
					continue;
				}
				cities.Add(other);
			}
		}

		public void MergeSubregion(ACity subregion, bool notify)
		{
			if (subregion == null || subregion == this)
			{
				return;
			}
			// Every tile of the subregion is added once and pointed at this city's tile as its
			// centre.
			foreach (ATileCoord coord in new List<ATileCoord>(subregion.GetControlledLocations()))
			{
				if (!ControlledLocations.Contains(coord))
				{
					ControlledLocations.Add(coord);
				}
				AEntityTile tile = AMapController.Instance.GetTile(coord);
				if (tile != null)
				{
					tile.CityCenter = GetTile();
				}
			}
			foreach (ATown town in new List<ATown>(subregion.GetTowns()))
			{
				AddLinkedTown(town);
			}
			AGameData gd = GetComponent<AGameData>();
			// The subregion's population and the same number of workers move here; the subregion's
			// population is then zeroed and its subregion flag cleared before this region
			// refreshes.
			gd.AdjustBaseValue(cPopulation, subregion.GetPopulation(), true);
			AWorkerManager wm = GetComponent<AWorkerManager>();
			if (wm != null)
			{
				wm.AddWorkers(subregion.GetPopulation());
			}
			subregion.GetComponent<AGameData>().SetBaseValue(cPopulation, 0);
			subregion.GetComponent<AGameData>().SetBaseValueAsBool(cIsSubregion, false);
			FullRefreshEconomy(notify);
		}

		public ACity GetLinkedCity()
		{
			string linkID = GetComponent<AGameData>().GetStringValue(cLinkedCity);
			if (string.IsNullOrEmpty(linkID))
			{
				return null;
			}
			APlayer plr = GetPlayer();
			if (plr == null)
			{
				return null;
			}
			foreach (ACity other in plr.GetAllCities())
			{
				AEntityTile tile = other.GetTile();
				// The link is stored as the linked city tile's unique ID and looked up among the
				// owner's cities.
				if (tile != null && tile.GetUniqueID() == linkID)
				{
					return other;
				}
			}
			return null;
		}

		#endregion

		#region Economy and workers

		public void GetTradeSlots(out int imports, out int exports)
		{
			AGameData gd = GetComponent<AGameData>();
			// One import and one export per region level, plus what buildings add
			imports = GetRegionLevel() + gd.GetFloatValueAsInt(cTradeSlotsImport);
			// Example: level 2 with an import bonus of 1 gives 3 imports and 2 exports, so slots 0
			// to 2 import and 3 and 4 export in SetTradeEntry.
			exports = GetRegionLevel() + gd.GetFloatValueAsInt(cTradeSlotsExport);
		}

		/// <summary>
		/// Goods this region offers on the world market: those it exports.
		/// </summary>
		public IEnumerable<string> GetProvidedImportGoods()
		{
			List<string> goods = new List<string>();
			foreach (ATradeEntry trade in TradeEntries)
			{
				// Only active exports count, each good once however many slots export it.
				if (trade != null && trade.Active && !trade.Import && !string.IsNullOrEmpty(trade.GoodsType) && !goods.Contains(trade.GoodsType))
				{
					goods.Add(trade.GoodsType);
				}
			}
			return goods;
		}

		public AResourceManifest GetIncomingGoods(bool incomeOutput, bool useIngressEgress)
		{
			AResourceManifest incoming = new AResourceManifest();
			foreach (AResourceEntry entry in CityIncome.Contents)
			{
				// Only goods entries of the current income are copied, keeping their sources.
				if (entry.ID.StartsWith(AGame.cGameDataGoodsPrefix))
				{
					incoming.AddEntry(new AResourceEntry(entry.ID, entry.Count, ResourceConversionType.RCT_Produced, entry.Source));
				}
			}
			if (useIngressEgress)
			{
				foreach (ATradeEntry trade in TradeEntries)
				{
					if (trade == null || !trade.Active || string.IsNullOrEmpty(trade.GoodsType))
					{
						continue;
					}
					string key = AGame.cGameDataGoodsPrefix + trade.GoodsType;
					// Each active trade entry counts as one unit: +1 for an import, -1 for an
					// export.
					float amount = trade.Import ? 1f : -1f;
					incoming.AddEntry(new AResourceEntry(key, amount, trade.Import ? ResourceConversionType.RCT_Produced : ResourceConversionType.RCT_Consumed, cTradeSource));
				}
			}
			if (incomeOutput)
			{
				// With incomeOutput the produced entries are merged across their sources.
				incoming.CollapseSources(ResourceConversionType.RCT_Produced);
			}
			return incoming;
		}

		public void FullRefreshEconomy(bool notify)
		{
			// Order matters: stale tile yields would feed ComputeIncome, the needs are read from
			// the income, and the projections show the income just built.
			ClearTileYieldCache();
			ComputeIncome();
			ComputeNeeds();
			ApplyIncomeProjections();
			if (notify)
			{
				UpdateFrame();
			}
		}

		public void CheckRefreshEconomy()
		{
			FullRefreshEconomy(false);
		}

		public void UpdateGoodsEconomy()
		{
			FullRefreshEconomy(false);
		}

		public void ClearTileYieldCache()
		{
			foreach (AEntityTile tile in GetControlledTiles())
			{
				// The city tile is skipped; only worked tiles' predicted yields are cleared.
				if (tile != GetTile())
				{
					tile.ClearPredictedYieldCache();
				}
			}
		}

		public void HasAnyFreeWorkers(out int numFreeWorkers)
		{
			AWorkerManager wm = GetComponent<AWorkerManager>();
			// Only generic workers in the pool count as free.
			numFreeWorkers = (wm != null) ? wm.GetWorkerPoolCountAnyData(WorkerType.WT_Generic) : 0;
		}

		public void DetermineBonusWorkers()
		{
			// Every so many people the region gets one more worker beside its population
			APlayer plr = GetPlayer();
			float interval = (plr != null) ? plr.GetGameValue(cGameValueCityBonusWorkerPopulationInterval, false, false, 0f) : 0f;
			AGameData gd = GetComponent<AGameData>();
			// Example: an interval of 4 with 9 people wants 2 bonus workers; with 1 already
			// granted, 1 more is added. Nothing is taken back when population falls.
			int wanted = (interval > 0f) ? Mathf.FloorToInt(GetPopulation() / interval) : 0;
			int have = gd.GetFloatValueAsInt(cBonusWorkers);
			if (wanted > have)
			{
				AWorkerManager wm = GetComponent<AWorkerManager>();
				if (wm != null)
				{
					wm.AddWorkers(wanted - have);
				}
				gd.SetBaseValue(cBonusWorkers, wanted);
			}
		}

		public bool GetWorkerCodeLockStatus(string workerCode)
		{
			return GetComponent<AGameData>().GetFloatValueAsBool(cWorkerCodeLockedRoot + workerCode);
		}

		public void SetWorkerCodeLockStatus(string workerCode, bool locked)
		{
			// Kept in the region's game data, so it is saved with it
			GetComponent<AGameData>().SetBaseValueAsBool(cWorkerCodeLockedRoot + workerCode, locked);
		}


		public string GetTitleTextFromWorkerCode(string workerCode)
		{
			return AStringTable.Instance.GetString("Game-WorkerCode-" + workerCode);
		}

		#endregion

		#region Turn

		public void Start()
		{
			// A city new on the map (one restored from a save has its region already): its tile's
			// owner's, its own location its region and owned by it, a name from its owner's city
			// names, its population its workers, its income shown from the start
			AEntityTile tile = GetTile();
			// An empty region list marks a city new on the map, since a loaded one gets its list
			// from Apply before Start runs.
			if (ControlledLocations.Count == 0 && tile != null && tile.CurrentLoc != null)
			{
				PlayerNum = tile.PlayerNum;
				ControlledLocations.Add(tile.CurrentLoc.TileCoord);
				GetComponent<AGameData>().SetBaseValue(AEntity.cEntityName, AGame.Instance.GetRandomName(GetPlayer().GetCityNameCollection()));
				// A new city gets one worker per person it starts with.
				GetComponent<AWorkerManager>().AddWorkers(GetPopulation());
				GetPlayer().ResetCityCache(true);
				tile.CurrentLoc.SetPlayer(PlayerNum);
				FullRefreshEconomy(false);
			}
			// Runs for new and loaded cities alike.
			InitProductionQueue();
			// The city's frame on the map shows this city
			ACityFrame frame = GetCityFrame();
			if (frame != null)
			{
				frame.SetCity(this);
			}
		}

		/// <summary>
		/// Hooks the production queue to this city (its game data holds the progress) once the
		/// object exists; the predicted production is this turn's income.
		/// </summary>
		public void InitProductionQueue()
		{
			if (ProductionQueueReady)
			{
				// Later calls only update the player that spawned units belong to.
				PrimaryProductionQueue.SetSpawnPlayer(PlayerNum);
				return;
			}
			// The lambda is read whenever the queue asks, so it always returns production from the
			// latest refresh.
			PrimaryProductionQueue.Init(gameObject, PlayerNum, () => GetProjectedIncome(cProductionPoints));
			ProductionQueueReady = true;
		}

		/// <summary>
		/// The owner's turn start: income is worked out, food grows the population, production
		/// goes into the queue, the player's resources and the religion pressure are handed on,
		/// and the needs decide the unrest.
		/// </summary>
		public void DoTurnMechanics()
		{
			if (IsBeingDestroyed)
			{
				return;
			}
			InitProductionQueue();
			PrimaryProductionQueue.SetSpawnPlayer(PlayerNum);
			// Taken before anything changes this turn, for the previous-turn views of religion.
			PrevReligionPoints = GetReligionPoints();
			PrevReligiousSourcesVisData = new List<AReligionSource>(ReligiousSourcesVisData);
			ReligiousSourcesVisData.Clear();
			// The city attack becomes available again each turn.
			HasCityAttackBeenUsed = false;

			// Income is refreshed first, so growth, production and expansion all read this turn's
			// values.
			FullRefreshEconomy(false);
			AGameData gd = GetComponent<AGameData>();
			APlayer plr = GetPlayer();

			// Growth
			float food = GetFoodStored() + GetProjectedIncome(cResCityFood);
			int pop = GetPopulation();
			// Example: 20 stored plus 8 income against a cost of 25 at 3 people grows to 4 and
			// keeps 3. At the population limit no one is added and the food keeps piling up.
			if (food >= GetGrowthCost() && pop < GetMaximumPopulation())
			{
				food -= GetGrowthCost();
				gd.SetBaseValue(cPopulation, pop + 1);
				AWorkerManager wm = GetComponent<AWorkerManager>();
				if (wm != null)
				{
					wm.AddWorkers(1);
				}
				if (plr != null)
				{
					plr.ComputeTotalPopulation(true);
				}
			}
			// Stored food is never negative.
			gd.SetBaseValue(cFoodStored, Mathf.Max(0f, food));

			// Production
			float production = GetProjectedIncome(cProductionPoints) + gd.GetFloatValue(cOverflowProductionPoints);
			if (!PrimaryProductionQueue.IsEmpty() && production > 0f)
			{
				float consumed;
				// Whatever the queue cannot use is carried to the next turn; with an empty queue
				// or no production the old overflow stays as it is.
				float leftover = PrimaryProductionQueue.UseProductionPoints(production, gd, out consumed);
				gd.SetBaseValue(cOverflowProductionPoints, leftover);
			}

			Expand(plr);

			// The player's share of the income (coin, knowledge, culture...)
			if (plr != null)
			{
				// CityIncome here is still the one from the refresh at turn start, so a new person
				// or tile adds nothing until next turn; only player resources go to the owner,
				// while city-only resources and zero entries stay out.
				AGameData pgd = plr.GetComponent<AGameData>();
				foreach (AResourceEntry entry in CityIncome.Contents)
				{
					if (entry.ID.StartsWith(AGame.cGameDataResourcePrefix) && !entry.ID.StartsWith(AGame.cGameDataResourceCityPrefix) && entry.Count != 0f)
					{
						pgd.AdjustBaseValue(entry.ID, entry.Count, true);
					}
				}
			}

			// Trade: imports are paid to the exporting player from the coin held, this turn's income in
			PayForImports(plr);

			// Faith spreads the region's religion: at home, and to the regions around
			SpreadReligion(plr);

			// Vassals grow toward integration; the owner's units deployed in them add their
			// prosperity and integration
			if (IsVassal())
			{
				foreach (AEntityCharacter unit in GetTile().CurrentLoc.GetDeployedUnits(PlayerNum))
				{
					AGameData unitData = unit.GetComponent<AGameData>();
					gd.AdjustBaseValue(cStatVassalProsperity, unitData.GetFloatValue(APlayer.cDeployedProsperityGenerator), true);
					gd.AdjustBaseValue(cStatVassalIntegration, unitData.GetFloatValue(AEntityCharacter.cStatDeployedVassalIntegration), true);
				}
				// After the units' bonuses, integration grows by population times the clamped
				// prosperity.
				gd.AdjustBaseValue(cStatVassalIntegration, GetPopulation() * GetVassalProsperity(), true);
			}

			// Workers are topped up for the new population before the last refresh, and unrest is
			// computed last from the needs of the final state.
			DetermineBonusWorkers();
			FullRefreshEconomy(false);
			ComputeUnrest(true);
		}

		/// <summary>
		/// The expansion points go toward the unowned border location furthest along (the first one
		/// when none is begun); when they reach its cost, it joins the region with an empty settled
		/// tile (SetPlayer drops every city's progress toward it).
		/// </summary>
		protected void Expand(APlayer plr)
		{
			float points = GetProjectedIncome(cExpansionPoints);
			ALocation target = null;
			foreach (ALocation loc in GetAllBorderLocations())
			{
				// Only unowned locations qualify; among them the one with the most progress wins,
				// and a tie keeps the earlier one.
				if (loc.PlayerNum <= 0 && (target == null || GetExpansionProgress(loc.TileCoord) > GetExpansionProgress(target.TileCoord)))
				{
					target = loc;
				}
			}
			// The target is picked before these checks; with no owner, no points, no candidate or
			// expansion barred, nothing is paid.
			if (plr == null || points <= 0f || target == null || !GetIsExpansionAllowed())
			{
				return;
			}
			string key = GetExpansionProgressKey(target.TileCoord);
			// Points go to that tile's own key, and the value after adding is compared with the
			// cost, which itself grows with every tile held.
			if (GetComponent<AGameData>().AdjustBaseValue(key, points, true) >= ComputeExpansionCost(target, PlayerNum))
			{
				ControlledLocations.Add(target.TileCoord);
				target.SetPlayer(PlayerNum);
				target.GetTile().CityCenter = GetTile();
			}
			// The overlay is refreshed whenever points were paid, whether or not a tile was won.
			plr.UpdateRegionOverlay();
		}

		public float GetFoodStored()
		{
			return GetComponent<AGameData>().GetFloatValue(cFoodStored);
		}

		/// <summary>
		/// Food needed for the next person: base plus so much per person already there.
		/// </summary>
		public float GetGrowthCost()
		{
			APlayer plr = GetPlayer();
			float baseCost = (plr != null) ? plr.GetGameValue(cGameValueGrowthFoodBase, false, false, 10f) : 10f;
			float perPop = (plr != null) ? plr.GetGameValue(cGameValueGrowthFoodPerPop, false, false, 5f) : 5f;
			// Example: with the defaults 10 and 5, a region of 3 needs 25 food.
			return baseCost + perPop * GetPopulation();
		}

		/// <summary>
		/// This turn's income of a key (resource, production, goods) from the last refresh.
		/// </summary>
		public float GetProjectedIncome(string key)
		{
			float total = 0f;
			foreach (AResourceEntry entry in CityIncome.Contents)
			{
				// Entries with the same key from several sources (city, buildings, tiles, trade)
				// are summed.
				if (entry.ID == key)
				{
					total += entry.Count;
				}
			}
			return total;
		}

		public AResourceManifest GetCityIncome()
		{
			return CityIncome;
		}

		/// <summary>
		/// Income of the region: the city's own yields, its buildings', the worked tiles', and the
		/// goods that trade brings in or takes out.
		/// </summary>
		protected void ComputeIncome()
		{
			CityIncome.Clear();
			// The city's own game data counts under the source "City", each building's under its
			// type ID.
			AddDataIncome(GetComponent<AGameData>(), "City");
			foreach (AEntity building in GetBuildings())
			{
				AGameData bgd = building.GetComponent<AGameData>();
				if (bgd != null)
				{
					AddDataIncome(bgd, building.TypeID);
				}
			}
			AEntityTile own = GetTile();
			foreach (AEntityTile tile in GetControlledTiles())
			{
				// The city tile and tiles without slots yield nothing here.
				if (tile == own || tile.TileSlots == null)
				{
					continue;
				}
				// Each worker on the tile makes the tile's yield once
				int worked = 0;
				foreach (ATileSlot slot in tile.TileSlots)
				{
					if (slot != null && slot.IsWorked())
					{
						worked++;
					}
				}
				if (worked > 0)
				{
					AResourceManifest tileYield = new AResourceManifest();
					tile.GetWorkableYield(tileYield);
					foreach (AResourceEntry entry in tileYield.Contents)
					{
						// Example: a tile yielding 2 food with 3 worked slots adds 6 food,
						// recorded under the tile's type.
						CityIncome.AddEntry(new AResourceEntry(entry.ID, entry.Count * worked, ResourceConversionType.RCT_Produced, tile.TypeID));
					}
				}
			}
			// Imports add one unit; an export takes one away only if the region already counts at
			// least one of that good, including earlier trade entries in this same loop.
			foreach (ATradeEntry trade in TradeEntries)
			{
				if (trade == null || !trade.Active || string.IsNullOrEmpty(trade.GoodsType))
				{
					continue;
				}
				string key = AGame.cGameDataGoodsPrefix + trade.GoodsType;
				if (trade.Import)
				{
					CityIncome.AddEntry(new AResourceEntry(key, 1f, ResourceConversionType.RCT_Produced, cTradeSource));
				}
				else if (GetProjectedIncome(key) >= 1f)
				{
					CityIncome.AddEntry(new AResourceEntry(key, -1f, ResourceConversionType.RCT_Consumed, cTradeSource));
				}
			}
		}

		protected void AddDataIncome(AGameData data, string source)
		{
			foreach (KeyValuePair<string, float> entry in data.BaseStorage)
			{
				string key = entry.Key;
				// Zero values and the production overflow are never income.
				if (entry.Value == 0f || key == cOverflowProductionPoints)
				{
					continue;
				}
				// Counted as income: production, expansion, goods, need adjustments, and resource
				// keys with no dash; resource-prefixed keys that contain a dash are left out.
				bool isIncome = key == cProductionPoints || key == cExpansionPoints ||
					key.StartsWith(AGame.cGameDataGoodsPrefix) ||
					key.StartsWith(cNeedAdjust) ||
					(key.StartsWith(AGame.cGameDataResourcePrefix) && key.IndexOf('-') < 0);
				if (isIncome)
				{
					CityIncome.AddEntry(new AResourceEntry(key, entry.Value, ResourceConversionType.RCT_Produced, source));
				}
			}
		}

		/// <summary>
		/// Each need (food, housing, happiness) is met by the goods the region has and by its
		/// buildings' "NeedAdjust-&lt;need&gt;"; the first people need nothing. A need met below 1 is
		/// active and raises unrest.
		/// </summary>
		protected void ComputeNeeds()
		{
			NeedSatisfaction.Clear();
			ActiveNeeds.Clear();
			if (APopulationManager.Instance == null)
			{
				return;
			}
			APlayer plr = GetPlayer();
			Dictionary<string, float> supply = new Dictionary<string, float>();
			foreach (AResourceEntry entry in CityIncome.Contents)
			{
				if (entry.ID.StartsWith(cNeedAdjust + "-"))
				{
					// "NeedAdjust-<key>" adds to the supply under the key after the dash.
					AddTo(supply, entry.ID.Substring(cNeedAdjust.Length + 1), entry.Count);
				}
				else if (entry.ID.StartsWith(AGame.cGameDataGoodsPrefix) && AGoodsManager.Instance != null)
				{
					AGoodsInfo gi = AGoodsManager.Instance.GetInfo(entry.ID);
					if (gi == null)
					{
						continue;
					}
					foreach (KeyValuePair<string, int> consume in gi.ConsumeVal)
					{
						// A good feeds every need its ConsumeVal lists, scaled by how many units
						// the region counts.
						AddTo(supply, consume.Key, consume.Value * entry.Count);
					}
				}
			}
			float maxSat = (plr != null) ? plr.GetGameValue(cGameValueMaxNeedSatisfaction, false, false, 1f) : 1f;
			// Example: 6 people make a demand of 4.
			int demand = GetPopulation() - cNeedFreePopulation;
			foreach (ANeedInfo need in APopulationManager.Instance.NeedInfoDict.Values)
			{
				float have;
				supply.TryGetValue(need.GameDataKey, out have);
				// Example: a supply of 2 against a demand of 4 gives 0.5, so the need is active;
				// with no demand it sits at the maximum. Supply is looked up by the need's
				// game-data key but stored under its ID.
				float sat = (demand <= 0) ? maxSat : Mathf.Min(maxSat, have / demand);
				NeedSatisfaction[need.ID] = sat;
				if (sat < 1f)
				{
					ActiveNeeds.Add(need.ID);
				}
			}
		}

		protected static void AddTo(Dictionary<string, float> dict, string key, float amount)
		{
			float prev;
			dict.TryGetValue(key, out prev);
			// A missing key starts from 0, because TryGetValue leaves prev at 0.
			dict[key] = prev + amount;
		}

		/// <summary>
		/// The income shows on the city's (and, for player resources, the owner's) projected
		/// resources as buffs named after this city.
		/// </summary>
		protected void ApplyIncomeProjections()
		{
			AEntityTile tile = GetTile();
			// Buff names carry the city tile's unique ID, or the GameObject name without a tile,
			// so regions do not overwrite each other's buffs.
			string cityID = (tile != null) ? tile.GetUniqueID() : gameObject.name;
			string buffRoot = AGame.cProjectedResourceBuff + ":" + cCityIncomeBuffRoot + cityID;
			AResourceManifest collapsed = new AResourceManifest();
			foreach (AResourceEntry entry in CityIncome.Contents)
			{
				bool merged = false;
				foreach (AResourceEntry have in collapsed.Contents)
				{
					if (have.ID == entry.ID)
					{
						have.Count += entry.Count;
						merged = true;
						break;
					}
				}
				if (!merged)
				{
					collapsed.Contents.Add(new AResourceEntry(entry.ID, entry.Count));
				}
			}
			AGameData gd = GetComponent<AGameData>();
			// This city's old buffs are removed first, so each refresh replaces them rather than
			// adding to them.
			gd.RemoveBuffs(buffRoot);
			gd.CreateBuffsFromManifest(collapsed, "Region", cCityIncomeBuffRoot + cityID, true);
			APlayer plr = GetPlayer();
			if (plr != null)
			{
				AResourceManifest playerShare = new AResourceManifest();
				foreach (AResourceEntry entry in collapsed.Contents)
				{
					// The owner sees only player resources, not city-only ones.
					if (entry.ID.StartsWith(AGame.cGameDataResourcePrefix) && !entry.ID.StartsWith(AGame.cGameDataResourceCityPrefix))
					{
						playerShare.Contents.Add(entry);
					}
				}
				// The imports are paid from the owner's coin
				foreach (ATradeEntry trade in TradeEntries)
				{
					if (trade != null && trade.Active && trade.Import && !string.IsNullOrEmpty(trade.GoodsType))
					{
						// Each active import shows as a coin cost on the owner's projection.
						playerShare.AddEntry(new AResourceEntry(APlayer.cResCoin, -GetImportCost(plr, trade.GoodsType)));
					}
				}
				AGameData pgd = plr.GetComponent<AGameData>();
				pgd.RemoveBuffs(buffRoot);
				pgd.CreateBuffsFromManifest(playerShare, "Region", cCityIncomeBuffRoot + cityID, true);
			}
		}

		/// <summary>
		/// Each active import costs the good's trade value (with the import markup), paid to the
		/// player whose region exports it.
		/// </summary>
		protected void PayForImports(APlayer plr)
		{
			if (plr == null)
			{
				return;
			}
			Dictionary<string, ATradeSource> sources = plr.GetTradeImportSources();
			foreach (ATradeEntry trade in TradeEntries)
			{
				if (trade == null || !trade.Active || !trade.Import || string.IsNullOrEmpty(trade.GoodsType))
				{
					continue;
				}
				ATradeSource source;
				// The cost is worked out again each turn, so a changed markup or value applies at
				// once.
				float cost = GetImportCost(plr, trade.GoodsType);
				// Paid whole from the coin held, never in part; one the treasury can't pay stops
				if (!plr.CanPay(new AResourceEntry(APlayer.cResCoin, cost), true))
				{
					// A trade the owner cannot pay is cleared, which resets every player's trade
					// caches and refreshes this economy; only the entry's fields change, not the
					// list, so the loop goes on.
					ClearTradeEntry(TradeEntries.IndexOf(trade));
					continue;
				}
				// The seller is paid only when the source belongs to another player; importing
				// from oneself pays no one.
				if (sources.TryGetValue(trade.GoodsType, out source) && source.SourcePlayer != plr.PlayerNum)
				{
					APlayer seller = AGame.Instance.GetPlayer(source.SourcePlayer);
					if (seller != null)
					{
						seller.GetComponent<AGameData>().AdjustBaseValue(APlayer.cResCoin, cost, true);
					}
				}
			}
		}

		public static float GetImportCost(APlayer plr, string goodsType)
		{
			AGoodsInfo gi = AGoodsManager.Instance.GetInfo(goodsType);
			float value = (gi != null) ? gi.GetTradeValue() : 0f;
			float markup = (plr != null) ? plr.GetGameValue(APlayer.cGameValueImportMarkup, false, false, 0f) : 0f;
			// Example: a trade value of 8 with a markup of 0.25 costs 10; a good with no info
			// costs 0.
			return value * (1f + markup);
		}

		/// <summary>
		/// Sets the good of a trade slot (imports first, then exports). Refused with the reason:
		/// a slot that does not exist, a good that cannot be traded, an import nobody offers (or
		/// whose offers are all taken), an export of a good the region does not have.
		/// </summary>
		public bool SetTradeEntry(int tradeEntryIndex, string goodsType, out string failureText)
		{
			failureText = "";
			int imports, exports;
			GetTradeSlots(out imports, out exports);
			if (tradeEntryIndex < 0 || tradeEntryIndex >= imports + exports)
			{
				failureText = AStringTable.Instance.GetString("UI-Trade-NoSuchSlot");
				return false;
			}
			// Slot index decides the direction: indices below the import count import.
			bool forImport = tradeEntryIndex < imports;
			if (string.IsNullOrEmpty(goodsType) || !AGoodsManager.Instance.IsGoodsValidForTrade(goodsType))
			{
				failureText = AStringTable.Instance.GetString("UI-Trade-CannotTrade");
				return false;
			}
			APlayer plr = GetPlayer();
			if (forImport)
			{
				if (plr == null || !plr.HasTradeImportAccess(goodsType))
				{
					failureText = AStringTable.Instance.GetString("UI-Trade-NoImportAccess");
					return false;
				}
				ATradeSource source;
				// Refused when the good has a known source and its active imports across all
				// regions already match the active exports by other players; without a source
				// entry this limit is not checked.
				if (plr.GetTradeImportSources().TryGetValue(goodsType, out source) &&
					CountActiveImports(goodsType) >= CountActiveExports(goodsType, plr.PlayerNum))
				{
					failureText = AStringTable.Instance.GetString("UI-Trade-ImportLimit");
					return false;
				}
			}
			else
			{
				// Refreshed first, so the export check reads current income.
				FullRefreshEconomy(false);
				if (GetProjectedIncome(AGame.cGameDataGoodsPrefix + goodsType) < 1f)
				{
					failureText = AStringTable.Instance.GetString("UI-Trade-NothingToExport");
					return false;
				}
			}
			// The list is filled with blank entries up to the slot, so every slot index below it
			// exists afterward.
			while (TradeEntries.Count <= tradeEntryIndex)
			{
				TradeEntries.Add(new ATradeEntry());
			}
			ATradeEntry entry = TradeEntries[tradeEntryIndex];
			entry.Active = true;
			entry.Import = forImport;
			entry.GoodsType = goodsType;
			// Every player's trade and market caches are reset, since the set of traded goods has
			// changed for all of them.
			ResetTradeCaches();
			FullRefreshEconomy(true);
			return true;
		}

		public void ClearTradeEntry(int tradeEntryIndex)
		{
			ATradeEntry entry = GetTradeEntry(tradeEntryIndex);
			if (entry == null)
			{
				return;
			}
			entry.Active = false;
			// The entry stays in the list, inactive and empty, so the other slot indices keep
			// their meaning.
			entry.GoodsType = "";
			ResetTradeCaches();
			FullRefreshEconomy(true);
		}

		protected static void ResetTradeCaches()
		{
			foreach (APlayer p in AGame.Instance.Players)
			{
				p.ResetTradeCache();
				p.ResetWorldMarketGoodsCache();
			}
		}

		/// <summary>
		/// Active imports of a good in every region of the game.
		/// </summary>
		public static int CountActiveImports(string goodsType)
		{
			int count = 0;
			foreach (APlayer p in AGame.Instance.Players)
			{
				foreach (ACity c in p.GetAllCities())
				{
					foreach (ATradeEntry t in c.TradeEntries)
					{
						// Every player's imports count, this region's owner included.
						if (t != null && t.Active && t.Import && t.GoodsType == goodsType)
						{
							count++;
						}
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Active exports of a good by the players other than exceptPlayer.
		/// </summary>
		public static int CountActiveExports(string goodsType, int exceptPlayer)
		{
			int count = 0;
			foreach (APlayer p in AGame.Instance.Players)
			{
				if (p.PlayerNum == exceptPlayer)
				{
					continue;
				}
				foreach (ACity c in p.GetAllCities())
				{
					foreach (ATradeEntry t in c.TradeEntries)
					{
						if (t != null && t.Active && !t.Import && t.GoodsType == goodsType)
						{
							count++;
						}
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Religion points of the region per religion ("ReligionPoints-&lt;religion&gt;").
		/// </summary>
		public Dictionary<string, float> GetReligionPoints()
		{
			Dictionary<string, float> points = new Dictionary<string, float>();
			string prefix = cReligionPoints + "-";
			foreach (AGameDataEntry entry in GetComponent<AGameData>().FindAllWithPrefix(prefix))
			{
				// The religion ID is the part of the key after the prefix; pseudo-religion keys
				// are dropped.
				string rel = entry.Key.Substring(prefix.Length);
				if (IsReligionReal(rel))
				{
					points[rel] = entry.Value;
				}
			}
			return points;
		}

		public string GetDominantReligion()
		{
			string best = cReligionNone;
			float bestVal = 0f;
			foreach (KeyValuePair<string, float> entry in GetReligionPoints())
			{
				// Only a strictly greater value wins, so a tie keeps the earlier religion and
				// all-zero points give None.
				if (entry.Value > bestVal)
				{
					bestVal = entry.Value;
					best = entry.Key;
				}
			}
			return best;
		}

		/// <summary>
		/// The region's faith (its own and its believers') strengthens each religion at home and
		/// sends pressure out through the owner's religion sources.
		/// </summary>
		protected void SpreadReligion(APlayer plr)
		{
			if (plr == null || IsOutpost())
			{
				return;
			}
			// The region's own faith goes only to the state religion.
			float ownFaith = GetProjectedIncome(cResCityFaith);
			Dictionary<string, int> believers = GetReligiousPopulation();
			string stateReligion = plr.GetReligion();
			foreach (KeyValuePair<string, int> entry in believers)
			{
				if (!IsReligionReal(entry.Key))
				{
					continue;
				}
				// Believers make faith at the per-person rate; the state religion also gets the
				// region's own faith.
				float faith = GetFaithFromPopulation(entry.Key, entry.Value);
				if (entry.Key == stateReligion)
				{
					faith += ownFaith;
				}
				if (faith <= 0f)
				{
					continue;
				}
				// The faith strengthens the religion here and the same amount is offered to the
				// owner as a source at this city's coord; Invalid keeps it out of the
				// received-pressure list.
				AdjustReligionPoints(entry.Key, faith, false, ATileCoord.Invalid);
				AReligionSource source = new AReligionSource();
				source.FromCoord = GetTileCoord();
				source.ReligionID = entry.Key;
				source.Value = faith;
				plr.AddOrUpdateReligionSource(source);
			}
			// A state religion with no entry here gets the region's faith directly, but no source
			// is registered for it.
			if (IsReligionReal(stateReligion) && !believers.ContainsKey(stateReligion) && ownFaith > 0f)
			{
				AdjustReligionPoints(stateReligion, ownFaith, false, ATileCoord.Invalid);
			}
		}

		/// <summary>
		/// The region's tiles of a worker code (farms, mines...), the city tile left out.
		/// </summary>
		public List<AEntityTile> GetTilesWithWorkerCode(string workerCode)
		{
			List<AEntityTile> tiles = new List<AEntityTile>();
			AEntityTile own = GetTile();
			foreach (AEntityTile tile in GetControlledTiles())
			{
				// The city tile, tiles without slots and tiles of other worker codes are left out.
				if (tile != own && tile.TileSlots != null && tile.GetWorkerCode() == workerCode)
				{
					tiles.Add(tile);
				}
			}
			return tiles;
		}

		/// <summary>
		/// Puts free workers on the empty slots of a worker code's tiles, or takes them off back
		/// into the pool, one by one. Refused (with the reason, nothing moved) when the code is
		/// locked, no worker is free, the slots are full, or no worker is there to take off.
		/// </summary>
		public bool AdjustWorkerCount(string workerCode, int delta, out string failureText)
		{
			failureText = "";
			if (delta == 0)
			{
				return true;
			}
			if (GetWorkerCodeLockStatus(workerCode))
			{
				failureText = AStringTable.Instance.GetString("UI-Workers-Locked");
				return false;
			}
			AWorkerManager wm = GetComponent<AWorkerManager>();
			List<ATileSlot> empty = new List<ATileSlot>();
			List<ATileSlot> worked = new List<ATileSlot>();
			foreach (AEntityTile tile in GetTilesWithWorkerCode(workerCode))
			{
				foreach (ATileSlot slot in tile.TileSlots)
				{
					if (slot == null || !slot.CanWork())
					{
						continue;
					}
					// Only empty slots can take a worker and only plain generic workers can be
					// taken off; other worker types and modified slots are left alone.
					if (slot.GetWorkerType() == WorkerType.WT_Empty)
					{
						empty.Add(slot);
					}
					else if (slot.GetWorkerType() == WorkerType.WT_Generic && slot.GetTileSlotModifier() == TileSlotModifier.TSM_Normal)
					{
						worked.Add(slot);
					}
				}
			}
			if (delta > 0)
			{
				int free;
				HasAnyFreeWorkers(out free);
				// Both checks come before any worker moves, so a refusal leaves everything as it
				// was.
				if (free < delta)
				{
					failureText = AStringTable.Instance.GetString("UI-Workers-NoneFree");
					return false;
				}
				if (empty.Count < delta)
				{
					failureText = AStringTable.Instance.GetString("UI-Workers-SlotsFull");
					return false;
				}
				for (int i = 0; i < delta; i++)
				{
					// If the pool cannot give a worker the loop stops early, but the call still
					// refreshes and returns true.
					if (!wm.ReduceWorkerPool(WorkerType.WT_Generic))
					{
						break;
					}
					empty[i].SetWorker(WorkerType.WT_Generic, "", TileSlotModifier.TSM_Normal);
				}
			}
			else
			{
				if (worked.Count < -delta)
				{
					failureText = AStringTable.Instance.GetString("UI-Workers-NoneToRemove");
					return false;
				}
				for (int i = 0; i < -delta; i++)
				{
					// Workers come off from the end of the list: taking 2 off 3 worked slots
					// empties the third and then the second.
					ATileSlot slot = worked[worked.Count - 1 - i];
					wm.AddWorkerToPool(slot.GetWorkerType(), slot.GetWorkerData());
					slot.SetWorker(WorkerType.WT_Empty, "", TileSlotModifier.TSM_Normal);
				}
			}
			FullRefreshEconomy(true);
			return true;
		}

		/// <summary>
		/// Frees the region under its own banner while it stays bound to its overlord.
		/// </summary>
		public void SetVassal(bool isVassal)
		{
			AGameData gd = GetComponent<AGameData>();
			gd.SetBaseValueAsBool(cIsVassal, isVassal);
			if (isVassal)
			{
				// Becoming a vassal empties the production queue and restarts integration at 0
				// with prosperity 1; leaving vassal status keeps both stats.
				PrimaryProductionQueue.ClearProductionQueue();
				gd.SetBaseValue(cStatVassalIntegration, 0f);
				gd.SetBaseValue(cStatVassalProsperity, 1f);
			}
			FullRefreshEconomy(true);
		}

		#endregion

		#region Save

		public void Capture(ACityState state)
		{
			state.EntityID = GetTile().GetUniqueID();
			state.PlayerNum = PlayerNum;
			// New lists are made, so later changes to the region do not alter the captured state.
			state.ControlledLocations = new List<ATileCoord>(ControlledLocations);
			state.LinkedTownLocations = new List<ATileCoord>();
			foreach (ATown town in LinkedTowns)
			{
				// Towns are stored by their tile coordinate, which PostLoad turns back into
				// components.
				state.LinkedTownLocations.Add(town.GetTile().CurrentLoc.TileCoord);
			}
			// The list is new but holds the same ATradeEntry objects.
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
			// Towns cannot be resolved yet, so their coordinates wait here for PostLoad.
			PendingLinkedTownLocations = new List<ATileCoord>(state.LinkedTownLocations);
			TradeEntries = new List<ATradeEntry>(state.TradeEntries);
			ActiveNeeds = new List<string>(state.ActiveNeeds);
			PrimaryProductionQueue.ApplyState(state.ProductionQueue);
		}

		// Links the towns read from the save again, now that every town entity exists.
		public void PostLoad()
		{
			LinkedTowns.Clear();
			foreach (ATileCoord townCoord in PendingLinkedTownLocations)
			{
				AEntityTile townTile = AMapController.Instance.GetTile(townCoord);
				// The town is the building carrying ATown among the entities at the tile's location
				List<ATown> towns = (townTile != null) ? townTile.CurrentLoc.GetEntitiesWithComponent<ATown>() : new List<ATown>();
				// The first ATown at the location is taken.
				ATown town = (towns.Count > 0) ? towns[0] : null;
				if (town == null)
				{
					// A town missing after load is logged and left unlinked; the other towns still
					// link.
					ALogger.LogWarningFormat("City {0}: no town at {1} after load", name, townCoord.ToString());
					continue;
				}
				AddLinkedTown(town);
			}
			// Cleared so that a second PostLoad links nothing twice.
			PendingLinkedTownLocations.Clear();
			// The income is worked out again from the loaded region (its tiles' workers, its data)
			FullRefreshEconomy(false);
		}

		#endregion
	}
}
