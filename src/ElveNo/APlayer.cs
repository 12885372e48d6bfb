/*
 * Keeps one player's per-game state and the queries other systems ask of it: setup and nation
 * naming, diplomatic action cards, resource payment and projection, owned-entity tracking, city
 * lookups, the human player's region overlay, and XML-defined game values. Most numeric state
 * lives as string-keyed entries in the AGameData component on the same GameObject, and the
 * resource and diplomacy methods read and adjust those entries. AddEntity and RemoveEntity keep
 * the Entities list, the per-type EntityCounts and the tag-count cache in step;
 * FindPlayerEntitiesSlow rebuilds all three from a world scan. GetAllCities fills CityCache lazily
 * from Entities, and ResetCityCache discards it. Awake registers the player as a phase updater,
 * and DoSetup must copy the setup state in before the name and overlay methods can return anything
 * meaningful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

namespace ElveNo
{
	// For modifying game-specific player accounting interface.
	public partial class APlayer : MonoBehaviour, IPhaseUpdater
	{
		// state set by level setup, some configured by PlayerSetupPanel
		public int PlayerNum;
		public string PlayerName;
		public string PlatformID;
		public bool IsEliminated;
		public List<ACard> ActionCards;
		public ACard PendingAction;
		public APlayerType PlayerType;
		public APlayerSetupState SetupState;
		public bool AutoEndTurn;
		public AutoTurnCompleteDelegate OnAutoTurnCompleteDelegate;
		public bool ReadyForCommands;
		public string PublicSaveURL;
		public string PublicSaveInfoURL;
		public bool CanWriteToTurnDebug;
		/// <summary>
		/// Nesting counter for suspending turn-debug output. PauseLastTurnDebug raises it and
		/// UnpauseLastTurnDebug lowers it, and LastTurnDebug returns null while it is above zero.
		/// For example, two pauses followed by one unpause still leave output suspended.
		/// </summary>
		protected int mLastTurnDebugPauseCount;
		public string LastNationToOccupyCity;

		private int NextFreeTransportRegionID;
		private DateTime DebugInterturnTime;
		private TimeSpan DebugTurnAccumulatedTime;
		protected List<ACity> CityCache;
		protected ACard CurrentTech;
		protected float NextBackgroundTerrainConfigureTime;
		protected string SelectedCulturePowerID;
		protected Dictionary<string, ATradeSource> CachedImportSources;
		protected ATileCoord CenterCheckCoord;
		protected float CenterCheckReferenceTime;



		private List<int> TempModifiedChunks;

		public GameObject RegionOverlayPrefab;
		protected ARegionOverlay RegionOverlay;
		protected Sprite FlagSpriteCache;

		//recycled working sets
		private HashSet<string> RawWorldMarketGoodsProvidedCache;

		/// <summary>
		/// Marked NonSerialized so it is left out when this component is serialized.
		/// </summary>
		[NonSerialized]
		public List<AGameSnapshot_Event> Turn_SnapshotEvents;

		// for UI/turn flow control
		[NonSerialized]
		public bool ShowDebugTurnStartStackPos;

		/// <summary>
		/// Every call must be matched by an UnpauseLastTurnDebug call, or LastTurnDebug keeps
		/// returning null.
		/// </summary>
		public void PauseLastTurnDebug()
		{
			mLastTurnDebugPauseCount++;
		}

		public void UnpauseLastTurnDebug()
		{
			// Clamped at zero so an unmatched unpause cannot push the counter negative. A negative
			// count would let the next pause fail to suspend output.
			mLastTurnDebugPauseCount = Mathf.Max(mLastTurnDebugPauseCount - 1, 0);
		}

		//this handles precedence with PreviousTurnDebugs, to ensure that the proper one is returned
		//(it has to sometimes return null if turn debug writing is disabled or paused)
		public AHierarchicalDebugCollection LastTurnDebug {
			get {
				// Disabled writing takes precedence over the contents of PreviousTurnDebugs, so
				// callers get null even when collections exist.
				if (CanWriteToTurnDebug == false || mLastTurnDebugPauseCount > 0) {
					return null;
				}

				AHierarchicalDebugCollection lastone = PreviousTurnDebugs.LastOrDefault();
				// If the node stack has been popped empty, the root is pushed back so the returned
				// collection has a current node again. A collection whose Root is null is returned
				// unchanged.
				if (lastone != null && lastone.Root != null && lastone.NodeStack.Count == 0) {
					lastone.NodeStack.Push(lastone.Root);
				}
				return lastone;
			}
		}

		// Use this for initialization
		void Awake()
		{
			// Needs AGame.Instance to exist before this component wakes. It also needs
			// ACulturePowerManager and ALeaderManager on the same GameObject; if either is
			// missing, GetComponent returns null and the call on it throws.
			AGame.Instance.AddPhaseUpdater(this);
			gameObject.GetComponent<ACulturePowerManager>().SetupEffectFuncs();
			gameObject.GetComponent<ALeaderManager>().LoadXML();
		}

		void OnDestroy()
		{
			// Only players that received an overlay in DoSetup or SetRegionOverlayIsActive have a
			// buffer to release.
			if (RegionOverlay != null) {
				RegionOverlay.DestroyBuffer();
			}
		}

		public void DoSetup(APlayerSetupState st)
		{
			// Copies the identity fields from the setup state and resets PlatformID to empty. The
			// setup state is also kept, because the name and nation queries below read it later.
			SetupState = st;
			PlayerName = st.PlayerName;
			PlayerType = st.PlayerType;
			PlatformID = "";

			// The flag chosen at setup is stored as an AGameData base value under cPlayerFlag
			// rather than in a field.
			gameObject.GetComponent<AGameData>().SetBaseValue(cPlayerFlag, st.Flag);

			// Only human players get a region overlay here. SetRegionOverlayIsActive can still
			// create one later if it is missing or was never created.
			if (PlayerType == APlayerType.PT_Human) {
				RegionOverlay = new ARegionOverlay(RegionOverlayPrefab, this);
			}
		}

		public void DoFirstTimeSetup()
		{
			// Loads culture power definitions and records the current turn as the last turn at
			// peace. This is separate from DoSetup, which only copies the setup state.
			gameObject.GetComponent<ACulturePowerManager>().LoadXMLs();

			SetLastTurnAtPeace();
		}

		//property access
		public string GetCityNameCollection()
		{
			// Returns an empty string until DoSetup has supplied a setup state; the town variant
			// below does the same.
			if (SetupState != null) {
				return SetupState.CityNameCollection;
			}

			return "";
		}

		public string GetTownNameCollection()
		{
			if (SetupState != null) {
				return SetupState.TownNameCollection;
			}

			return "";
		}

		public int GetNeutralSubtype(ALocation contextLoc)
		{
			// Returns 0 when there is no location, when no army stands on it, or when this player
			// is not neutral; the last case also logs a warning. Only a neutral player with an
			// army present reads the subtype from that army's character component.
			if (contextLoc == null) {
				return 0;
			}

			AEntity entRep = contextLoc.GetArmyRep(AGame.cUnitLayerAll, false, false);
			if (entRep == null) {
				return 0;
			}

			if (PlayerType != APlayerType.PT_Neutral) {
				ALogger.LogWarning(
					string.Format("GetNeutralSubtype called at {0} on player {1} of type {2} which is not neutral!",
					              contextLoc.TileCoord, PlayerNum, PlayerType));
				return 0;
			}

			return entRep.GetComponent<AEntityCharacter>().GetNeutralSubtype();
		}

		public bool GetNationNameWithSubtype(ALocation contextLoc, out string nationName, out int subType)
		{
			// Non-neutral players return false, with subtype 0 and the ordinary nation name.
			// Neutral players return true with a name chosen per location: the tile's own display
			// name if the tile has the assign-neutral-name tag, otherwise the display name of the
			// army's subtype.
			subType = 0;
			nationName = GetNationName();

			if (PlayerType == APlayerType.PT_Neutral) {
				subType = GetNeutralSubtype(contextLoc);

				AEntityTile tileEnt = null;
				if (contextLoc != null) {
					tileEnt = contextLoc.GetTile();
				}
				if (tileEnt != null && tileEnt.HasTag(AEntityTile.cTagAssignNeutralName) == true) {
					nationName = tileEnt.GetDisplayName();
				}
				else {
					nationName = AGame.Instance.GetNeutralSubtypeDisplayName(subType);
				}
				return true;
			}

			return false;
		}

		public string GetNationName(bool localized = true)
		{
			if (PlayerType == APlayerType.PT_Neutral) {
				// Neutral players always get the fixed barbarian name. When localized is true,
				// that name is looked up in the string table instead.
				string neutralRetval = "Game-Misc_Barbarians";
				if (localized == true) {
					neutralRetval = AStringTable.Instance.GetString("Game-Misc-Barbarians");
				}
				return neutralRetval;
			}

			string retval = "";
			// A non-neutral player with no setup state yields an empty name. With localized true,
			// the config manager's localized name replaces the raw NationName.
			if (SetupState != null) {
				retval = SetupState.NationName;
				if (localized == true) {
					retval = APlayerConfigManager.GetLocalizedNationName(SetupState);
				}
			}

			return retval;
		}

		public string GetNationID()
		{
			if (SetupState != null) {
				// Every splinter nation reports the same ID, whatever its ConfigID.
				if (SetupState.IsSplinterNation == true) {
					return "splinter";
				}
				return SetupState.ConfigID;
			}

			return "";
		}

		public void RefreshDisplay()
		{
			AUIManager.Instance.SetMainUIVisibility(true);
		}

		//-----------------------------Begin card management-------------------------------
		public void AddActionCard(string cardName)
		{
			// Wraps the definition card found in the PLAYERACTIONS deck in a new ACard and appends
			// it. There is no duplicate check, so adding the same name twice gives two entries.
			ACard retval = new ACard(ADeckManager.Instance.FindCardFromDeck("PLAYERACTIONS", cardName, DeckZone.DZ_Definition));
			ActionCards.Add(retval);
		}

		public
		List<ACard> GetPossibleDiplomaticActions(int forPlayer, string requiredCardTag)
		{
			// Returns null rather than an empty list when the target is this player, when either
			// side's diplomacy is locked, or when the target is eliminated. An empty list means
			// diplomacy is open but no actions are enabled.
			if (forPlayer == PlayerNum) {
				return null;
			}

			if (IsDiplomacyLocked() == true) {
				return null;
			}

			APlayer targetPlayer = AGame.Instance.GetPlayer(forPlayer);
			if (targetPlayer.GetIsEliminated() == true || targetPlayer.IsDiplomacyLocked() == true) {
				return null;
			}

			List<ACard> retval = new List<ACard>();
			// Enabled diplomatic actions are AGameData entries whose keys start with
			// cDiplomaticAction. A value of exactly 0 marks an action as disabled, and it is
			// skipped.
			List<AGameDataEntry> allDiplomaticActions = gameObject.GetComponent<AGameData>().FindAllWithPrefix(cDiplomaticAction, false);
			foreach (AGameDataEntry ent in allDiplomaticActions) {
				if (ent.Value == 0f) {
					continue;
				}

				// The card name is whatever follows the prefix plus one separator character. For
				// example, with a key made of the prefix, a dash and "Truce", the offset is the
				// prefix length plus 1 and the substring is "Truce".
				int indexOffset = cDiplomaticAction.Length + 1;
				string cardName = ent.Key.Substring(indexOffset, ent.Key.Length - indexOffset);
				SafeAddCard(retval, cardName, requiredCardTag);
			}

			return retval;
		}

		private void SafeAddCard(List<ACard> playerActions, string cardName, string requiredCardTag)
		{
			// Searches the definition zone of any deck by name. A missing card is logged and
			// skipped, so one bad key does not abort the whole list.
			ACard diploCard = ADeckManager.Instance.FindCardAuto(cardName, DeckZone.DZ_Definition);
			if (diploCard == null) {
				APlayer player = gameObject.GetComponent<APlayer>();
				ALogger.LogWarning(string.Format("Could not find diplomatic action card for {0}, player {1}", cardName, player.PlayerNum));
				return;
			}

			// The tag filter applies only when a tag is given. A null or empty tag accepts every
			// card found.
			if (string.IsNullOrEmpty(requiredCardTag) == false) {
				if (diploCard.CardTags.HasTag(requiredCardTag) == false) {
					return;
				}

			}

			// Adds the found definition card itself, unlike AddActionCard, which wraps the card in
			// a new ACard.
			playerActions.Add(diploCard);
		}

		//END card management-----------------------------------------

		//-------------------Begin resource creation/consumption helpers------------------

		protected void GeneratePerTurnResources(string resKey, int offsetVal)
		{
			AGameData gameData = gameObject.GetComponent<AGameData>();
			string perTurnEntryName = string.Format("{0}{1}", resKey, AGame.cPerTurnSuffix);
			// The per-turn amount is read from the resource key plus AGame.cPerTurnSuffix and
			// shifted by offsetVal. For example, a per-turn value of 5 with an offset of -2 adds 3
			// to the resource.
			float resCount = gameData.GetFloatValue(perTurnEntryName, 0f) + offsetVal;

			//update the cumulative total as needed
			ACardOperatorInfo topOp = new ACardOperatorInfo();
			topOp.Op = EffectOperator.ADD;
			topOp.Val = resCount;
			topOp.Data = resKey;
			// Goes through the same ADD effect path that card effects use, rather than writing the
			// value directly.
			ACardEffects.ExecuteEffectAdjustGameData(gameData, topOp, null, null, false);
		}

		public float EstimateFutureResourceAmount(
			string resKey, int turnsInFuture,
			out float currentRes, out float resPerTurn
		)
		{
			AGameData gameData = gameObject.GetComponent<AGameData>();
			// The out values come back raw; only the return value is capped. For example, 40
			// current plus 15 per turn over 3 turns gives 85, which CalcCappedValue may then clamp
			// for this resource key.
			currentRes = gameData.GetFloatValue(resKey, 0f);
			// The per-turn income is the projected resource (with its buffs: cities, upkeep, interest...)
			string incomeResKey = string.Format("{0}-{1}", AGame.cProjectedResource, resKey);
			resPerTurn = gameData.GetFloatValue(incomeResKey, 0f);
			return gameData.CalcCappedValue(currentRes + resPerTurn * turnsInFuture, resKey);
		}

		//END resource create/consume helpers----------------------------------

		public bool CanPay(AResourceManifest resourceCostManifest)
		{
			// Checks each entry without paying, so nothing is deducted even when all entries pass.
			// An empty manifest is always affordable.
			foreach (var resCost in resourceCostManifest.Contents) {
				if (CanPay(resCost, false) == false) {
					return false;
				}
			}
			return true;
		}

		public bool CanPay(AResourceEntry resourceCost, bool applyCost = false)
		{
			// A null cost counts as payable. Otherwise the cost is deducted only when the current
			// amount covers it, so checking and paying a single entry happen together. For
			// example, holding 10 against a cost of 10 returns true and, with applyCost, leaves 0.
			if (resourceCost == null) {
				return true;
			}

			AGameData gameData = gameObject.GetComponent<AGameData>();
			float currentRes = gameData.GetFloatValue(resourceCost.ID, 0f);
			if (currentRes >= resourceCost.Count) {
				if (applyCost == true) {
					ACardOperatorInfo subInfo = new ACardOperatorInfo();
					subInfo.Op = EffectOperator.SUB;
					subInfo.Val = resourceCost.Count;
					subInfo.Data = resourceCost.ID;
					ACardEffects.ExecuteEffectAdjustGameData(gameData, subInfo, null, null, false);
				}
				return true;
			}

			return false;
		}

		public CanPlayResult CheckAction(AEntity usingEnt, GameObject actionTarget)
		{
			// Without a pending action there is nothing to test, so this logs a warning and
			// reports CPR_NoValidChoices.
			if (PendingAction == null) {
				ALogger.LogWarning("CheckAction called while pending action was null!");
				return CanPlayResult.CPR_NoValidChoices;
			}

			CanPlayResult retval = PendingAction.CanPlay(usingEnt, false, actionTarget, true, this);
			return retval;
		}

		public void ClearPendingAction()
		{
			// ResetCityAttackRanges reads PendingAction, so it has to run before the field is
			// cleared below. Only cards tagged to show valid attack targets drew the overlay that
			// is cleared here.
			if (PendingAction != null) {
				if (PendingAction.HasTag(ACard.cCardTagShowValidAttackTargets) == true) {
					AMapController.Instance.ClearMoveRangeOverlay();
					ResetCityAttackRanges();
				}
				PendingAction = null;
			}
		}

		private void ResetCityAttackRanges()
		{
			if (PendingAction == null) {
				return;
			}

			// Only the city attack card changed city visibility, so any other card returns here
			// without touching cities.
			if (PendingAction.ID != ACity.cCityAttackCardName) {
				return;
			}

			List<ACity> allCities = GetAllCities();
			foreach (ACity cityEnt in allCities) {
				cityEnt.ResetVisibilityFromCityAttack();
			}
		}

		//EntityCache helpers---------------------------------------
		public void FindPlayerEntitiesSlow()
		{
			// Rebuilds Entities from a scan of the whole world. The type counts are cleared first
			// and recounted, so earlier totals are not added twice.
			Entities.Clear();
			List<AEntity> allEnts = AGame.Instance.FindEntitiesByPlayerSlow(PlayerNum);
			Entities.AddRange(allEnts);

			//tabulate the entity types
			EntityCounts.Clear();
			foreach (AEntity ent in allEnts) {
				AdjustEntityCountTracking(ent, +1);
			}
		}

		protected void AdjustEntityCountTracking(AEntity e, int delta)
		{
			// A type seen for the first time starts at 0 before delta is applied. Any change
			// clears the tag-count cache, because those counts are derived from Entities.
			if (!EntityCounts.ContainsKey(e.TypeID)) {
				EntityCounts.Add(e.TypeID, 0);
			}

			int entityCount = EntityCounts[e.TypeID];
			EntityCounts[e.TypeID] = entityCount + delta;
			EntityCountByTagCache.Clear();
		}

		//RegionOverlay helpers-------------------------------------------

		public void SetRegionOverlayIsActive(bool isActive)
		{
			// Only human players use an overlay, and nothing is built while the map has zero width
			// or height.
			if (PlayerType != APlayerType.PT_Human) {
				return;
			}

			if (AMapController.Instance.Width == 0 || AMapController.Instance.Height == 0) {
				return;
			}

			if (RegionOverlay == null) {
				RegionOverlay = new ARegionOverlay(RegionOverlayPrefab, this);
			}
			else {
				// An overlay object that exists but reports IsCreated false is replaced with a
				// fresh one rather than reused.
				if (RegionOverlay.IsCreated() == false) {
					RegionOverlay = new ARegionOverlay(RegionOverlayPrefab, this);
				}
			}

			// Progress is recomputed before visibility is set, so an overlay that is switched on
			// shows current data.
			RegionOverlay.UpdateExpansionProgressForPlayer();
			RegionOverlay.SetActive(isActive);
		}

		public void UpdateRegionOverlayForCreatedCity(ACity city)
		{
			if (RegionOverlay == null) {
				return;
			}
			// The new city's tiles are first cleared from the overlay's per-city assignments, then
			// the city's own expansion progress is drawn.
			List<ATileCoord> containedCoords = city.GetControlledLocations();
			ClearTileCoordsFromRegionOverlay(containedCoords);
			RegionOverlay.UpdateExpansionProgressForCity(city);
		}

		public void ClearTileCoordsFromRegionOverlay(List<ATileCoord> containedCoords)
		{
			if (RegionOverlay == null) {
				return;
			}

			//cleanup any parts of this player's overlay that no longer connect to any city our part of
			foreach (ATileCoord coord in containedCoords) {
				ALocation loc = AMapController.Instance.GetLocation(coord);
				if (loc != null) {
					RegionOverlay.ClearLocationFromCities(loc);
				}
			}
		}

		public void UpdateRegionOverlay()
		{
			// Does nothing until an overlay exists and has been created.
			if (RegionOverlay == null || RegionOverlay.IsCreated() == false) {
				return;
			}
			RegionOverlay.UpdateExpansionProgressForPlayer(true);
		}

		public void UpdateExpansionProgressForLocation(
			ACity forCity, ALocation location,
			float progress, float expansionCost
		)
		{
			if (RegionOverlay == null) {
				return;
			}
			RegionOverlay.UpdateExpansionProgress(forCity, location, progress, expansionCost);
		}

		public void AddEntity(AEntity e, bool fromSaveState, bool isPooled, bool checkForDuplicates)
		{
			// A null entity is logged and ignored. The duplicate check is optional and searches
			// the whole list.
			if (e == null) {
				ALogger.LogWarning(string.Format("Attempting to add null entity to Entities list for player {0}!", PlayerNum));
				return;
			}

			if (checkForDuplicates == true && Entities.Contains(e) == true) {
				return;
			}

			Entities.Add(e);

			// Pooled entities join the list but are not counted by type. Entities restored from a
			// save skip the cumulative type count and the sim deck recompute.
			if (isPooled == false) {
				AdjustEntityCountTracking(e, +1);

				AGameData entStats = e.gameObject.GetComponent<AGameData>();
				if (fromSaveState == false) {
					AGameData gameData = gameObject.GetComponent<AGameData>();
					// The key is cTotalEntityTypeCount, a dash and the TypeID. It counts every add
					// and is not lowered by RemoveEntity.
					string entCountKey = cTotalEntityTypeCount + "-" + e.TypeID;
					gameData.AdjustBaseValue(entCountKey, 1f);

					//a card may care about building counts
					RecomputeSimDeckValues();
				}
			}
		}

		public void RemoveEntity(AEntity e, bool allowSpeculativeRemove, bool isPooled)
		{
			// Removing an entity that is not in the list changes nothing. A warning is logged only
			// when speculative removal is not allowed, and temporary units always count as
			// speculative.
			if (!Entities.Contains(e)) {
				AEntityCharacter entChar = e.gameObject.GetComponent<AEntityCharacter>();
				if (entChar != null && entChar.IsTemporaryUnit() == true) {
					allowSpeculativeRemove = true;
				}

				if (allowSpeculativeRemove == false) {
					if (e.CurrentLoc != null) {
						ALogger.LogWarningFormat(
							"Attempting to remove entity {0} ({2}) from player {1} but it is not present!",
						              e.GetUniqueID(), PlayerNum, e.CurrentLoc.TileCoord);
					} else {
						ALogger.LogWarningFormat(
							"Attempting to remove entity {0} (NO LOC) from player {1} but it is not present!",
						              e.GetUniqueID(), PlayerNum);
					}
				}
				return;
			}

			Entities.Remove(e);
			// The type count is lowered on every successful removal, pooled or not.
			AdjustEntityCountTracking(e, -1);

			//also remove entity from spawn entry counts, but we don't care if this is null or fails to remove it, this is a convenience tracking collection
			//the player's Entities list is what determines if something goes away, not these tracking collections
			if (e.HasTag(AEntity.cTagTrackBySpawnRegion) == true) {
				// Spawn-region tracking is a side collection. A tagged entity with no region key
				// is only warned about, and its removal from Entities still stands.
				string spawnRegionKey = e.gameObject.GetComponent<AGameData>().GetStringValue(AEntity.cSpawnRegion);
				if (string.IsNullOrEmpty(spawnRegionKey) == true) {
					ALogger.LogWarning("removing entity " + e.GetUniqueID() + ", has " + AEntity.cTagTrackBySpawnRegion + " set but has no spawn region!");
				}
				else {
					RemoveEntityFromSpawnRegion(e, spawnRegionKey);
				}
			}

			// Non-pooled removals resync upkeep and sim deck values, because the owned entities
			// have changed.
			if (isPooled == false) {
				//need to resync upkeep
				ComputeUpkeep();

				RecomputeSimDeckValues();
			}
		}

		//generic support queries
		public List<AEntity> GetEntitiesWithTag(string matchTag)
		{
			List<AEntity> retval = new List<AEntity>();
			GetEntitiesWithTag(retval, matchTag);
			return retval;
		}

		public
		List<AEntity> GetEntitiesWithTag(List<AEntity> retval, string matchTag)
		{
			// The reusable-list overloads clear the passed list first, so its contents are
			// replaced, not appended to.
			retval.Clear();

			foreach (AEntity ent in Entities) {
				if (ent.HasTag(matchTag) == true) {
					retval.Add(ent);
				}
			}
			return retval;
		}

		public List<AEntity> GetEntitiesOfType(string matchType)
		{
			List<AEntity> retval = new List<AEntity>();
			foreach (AEntity ent in Entities) {
				// Matches TypeID exactly and is case-sensitive, unlike GetEntityTagCount.
				if (ent.TypeID == matchType) {
					retval.Add(ent);
				}
			}
			return retval;
		}

		public
		Dictionary<MovementType, HashSet<int>> GetAllArmyPositionsByMovementType()
		{
			// Groups occupied tiles by movement type; entities without a character component or
			// without a location are skipped. Positions are stored as tile coordinate hash codes,
			// so several units on one tile give one entry.
			Dictionary<MovementType, HashSet<int>> retval = new Dictionary<MovementType, HashSet<int>>();

			foreach (AEntity entity in Entities) {
				AEntityCharacter entChar = entity.GetComponent<AEntityCharacter>();
				if (entChar == null || entChar.CurrentLoc == null) {
					continue;
				}

				MovementType mt = entChar.GetMovementType();
				HashSet<int> intMap;
				if (retval.ContainsKey(mt) == false) {
					HashSet<int> newmap = new HashSet<int>();
					retval.Add(mt, newmap);
				}

				intMap = retval[mt];
				ATileCoord coord = entChar.CurrentLoc.TileCoord;
				int coordHash = coord.GetHashCode();
				if (intMap.Contains(coordHash) == false) {
					intMap.Add(coordHash);
				}
			}

			return retval;
		}

		public HashSet<int> GetAllArmyPositions(int unitLayer)
		{
			HashSet<int> retval = new HashSet<int>();
			GetAllArmyPositions(retval, unitLayer);
			return retval;
		}

		//stores as one element per coord (TD_Int)
		public void GetAllArmyPositions(HashSet<int> retval, int unitLayer)
		{
			retval.Clear();

			foreach (AEntity entity in Entities) {
				AEntityCharacter entChar = entity.GetComponent<AEntityCharacter>();
				if (entChar == null || entChar.CurrentLoc == null) {
					continue;
				}
				// Passing AGame.cUnitLayerAll includes every layer; any other value keeps only
				// units on that layer.
				if (unitLayer != AGame.cUnitLayerAll) {
					if (entChar.UnitLayer != unitLayer) {
						continue;
					}
				}

				ATileCoord coord = entChar.CurrentLoc.TileCoord;
				int coordHash = coord.GetHashCode();
				if (retval.Contains(coordHash) == false) {
					retval.Add(coordHash);
				}
			}
		}

		//begin generic cities support------------------
		public void ResetCityCache(bool forceRebuild = false)
		{
			// Also resets the map controller's city cache. With forceRebuild true, the cache is
			// filled again immediately instead of on the next query.
			CityCache = null;
			AMapController.Instance.ResetCityCache();
			if (forceRebuild == true) {
				GetAllCities();
			}
		}

		public void GetAllVassals(List<ACity> retval)
		{
			// Clears the passed list and refills it with the vassal cities; null cache entries are
			// skipped, as in the counters below.
			retval.Clear();
			List<ACity> allCities = GetAllCities();
			foreach (ACity city in allCities) {
				if (city == null) {
					continue;
				}
				if (city.IsVassal() == true) {
					retval.Add(city);
				}
			}
		}

		public int GetVassalCount()
		{
			int retval = 0;
			List<ACity> allCities = GetAllCities();
			foreach (ACity city in allCities) {
				if (city == null) {
					continue;
				}
				if (city.IsVassal() == true) {
					retval++;
				}
			}
			return retval;
		}

		public int GetCityCount(bool includeSubregions = false)
		{
			int count = 0;
			List<ACity> allCities = GetAllCities();
			foreach (ACity city in allCities) {
				if (city == null) {
					continue;
				}
				// Subregions are left out unless includeSubregions is true.
				if (includeSubregions == false && city.IsSubregion() == true) {
					continue;
				}

				count++;
			}

			return count;
		}

		public
		void GetAllCities(List<ACity> retval, bool includeRegions, bool includeOutposts, bool includeVassals)
		{
			retval.Clear();
			List<ACity> allCities = GetAllCities();
			// When all three kinds are wanted, the cached list is copied whole.
			if (includeRegions && includeOutposts && includeVassals) {
				retval.AddRange(allCities);
				return;
			}

			foreach (ACity city in allCities) {
				bool isVassal = city.IsVassal();
				bool isOutpost = city.IsOutpost();

				// Vassal status is tested before outpost status, so a city that is both is
				// included if either flag is set. A city that is neither is included only when
				// includeRegions is true.
				if (isVassal && includeVassals == true) {
					retval.Add(city);
					continue;
				}
				if (isOutpost && includeOutposts == true) {
					retval.Add(city);
					continue;
				}
				if (isVassal == false && isOutpost == false && includeRegions == true) {
					retval.Add(city);
				}
			}
		}

		public List<ACity> GetAllCities()
		{
			// An empty cache counts as unbuilt, so a player with no cities rescans on every call.
			// The cached list itself is returned, so changes a caller makes to it change the
			// cache.
			if (CityCache == null || CityCache.Count == 0) {
				// We can't do this on PlayerID 0 since it hasn't run logic that builds new entities yet
				// and the below slow method just goes through every entity owned by that player
				// so it will return incorrect results (empty city list)
				if (PlayerNum == 0) {
					CityCache = new List<ACity>();
				} else {
					CityCache = GetAllCitiesSlow();
				}
			}

			return CityCache;
		}

		// Helper to find the city with the largest population on the world
		public ACity GetCityWithLargestPopulation()
		{
			List<ACity> civilizationCities = GetAllCities();

			// Starting from 0 means a city with population 0 is never chosen. The result is null
			// if no city has a positive population, and on a tie the first city found is kept.
			int largestPopulation = 0;
			ACity largestPopCity = null;
			foreach (ACity city in civilizationCities) {
				int population = city.GetPopulation();
				if (population > largestPopulation) {
					largestPopulation = population;
					largestPopCity = city;
				}
			}

			return largestPopCity;
		}

		List<ACity> GetAllCitiesSlow()
		{
			List<ACity> retval = new List<ACity>();
			// Players for which IsReal is false always get an empty list.
			if (IsReal() == false) {
				return retval;
			}

			// Crossing the threshold only logs a warning; the scan still runs in full.
			int entityCount = 10000;
			if (Entities.Count > entityCount) {
				ALogger.LogWarningFormat("Finding all cities, Entity list size is {0} which is large!", Entities.Count);
			}

			foreach (AEntity ent in Entities) {
				if (ent == null) {
					continue;
				}

				AEntityTile tileEnt = ent.gameObject.GetComponent<AEntityTile>();
				// Entities in this list that belong to another player are logged and skipped.
				if (ent.PlayerNum != PlayerNum) {
					if (tileEnt == null) {
						ALogger.LogWarning(string.Format("Player {0} has non-tile entity {1} belonging to player {2}!", PlayerNum, ent.GetUniqueID(), ent.PlayerNum));
					} else {
						ALogger.LogWarning(string.Format("Player {0} has tile entity {1} belonging to player {2}!", PlayerNum, ent.GetUniqueID(), ent.PlayerNum));
					}
					continue;
				}

				if (tileEnt != null) {
					if (tileEnt.IsCity(true) == true) {
						ACity city = ent.GetComponent<ACity>();
						// Cities being destroyed are excluded, and the Contains check keeps each
						// city to one entry.
						if (city != null && city.IsBeingDestroyed == false) {
							if (retval.Contains(city) == false) {
								retval.Add(city);
							}
						}
					}
				}
			}

			return retval;
		}

		//begin generic outposts support------------------

		public List<ACity> GetAllOutposts()
		{
			List<ACity> allMyCities = GetAllCities();
			List<ACity> retval = new List<ACity>();

			foreach (ACity city in allMyCities) {
				if (city == null) {
					continue;
				}

				// Keeps only cached cities that report IsOutpost; null entries are skipped.
				if (city.IsOutpost() == true) {
					if (retval.Contains(city) == false) {
						retval.Add(city);
					}
				}
			}

			return retval;
		}

		public ACity GetClosestCity(ATileCoord useCoord)
		{
			List<ACity> cities = GetAllCities();

			// Distance is measured to each city centre and to each of its towns, and the city that
			// owns the nearest point is returned. For example, a city 6 tiles away whose town is 2
			// tiles away beats a city 4 tiles away. Ties keep the earlier city, and the result is
			// null with no cities.
			int minDistance = int.MaxValue;
			ACity retval = null;
			foreach (ACity city in cities) {
				ATileCoord cityCoord = city.GetTileCoord();
				int straightDist = cityCoord.TileDistance(useCoord, true);
				if (straightDist < minDistance) {
					minDistance = straightDist;
					retval = city;
				}

				foreach (ATown town in city.GetTowns()) {
					ATileCoord townCoord = town.GetTileCoord();
					int townDist = townCoord.TileDistance(useCoord, true);
					if (townDist < minDistance) {
						minDistance = townDist;
						retval = city;
					}
				}
			}

			return retval;
		}

		public List<ATown> GetAllTowns()
		{
			List<ATown> retval = new List<ATown>();
			// Scans Entities directly rather than going through the city cache, logging and
			// skipping null entries.
			foreach (AEntity ent in Entities) {
				if (ent == null) {
					ALogger.LogWarningFormat("null entity entry in Entities list for player {0}", PlayerNum);
					continue;
				}

				ATown town = ent.GetComponent<ATown>();
				if (town != null) {
					retval.Add(town);
				}
			}

			return retval;
		}

		public List<ATileCoord> GetControlledLocations()
		{
			List<ATileCoord> retval = new List<ATileCoord>();
			List<ACity> cities = GetAllCities();
			foreach (ACity city in cities) {
				// Concatenates each cached city's controlled tiles in cache order.
				List<ATileCoord> cityLocs = city.GetControlledLocations();
				retval.AddRange(cityLocs);
			}

			return retval;
		}

		//General utils-------------------------
		public List<AEntityCharacter> GetUnits()
		{
			List<AEntityCharacter> retval = new List<AEntityCharacter>();
			GetUnits(retval);
			return retval;
		}

		public List<AEntityCharacter> GetUnits(List<AEntityCharacter> retval)
		{
			retval.Clear();
			foreach (AEntity entity in Entities) {
				if (entity == null) {
					ALogger.LogWarningFormat("null entity entry in Entities list for player {0}", PlayerNum);
					continue;
				}

				// Any entity with a character component counts as a unit.
				AEntityCharacter entChar = entity.GetComponent<AEntityCharacter>();
				if (entChar != null) {
					retval.Add(entChar);
				}
			}
			return retval;
		}

		public int GetEntityCount(string entID)
		{
			int retval;

			// Reads the per-type counter kept by AdjustEntityCountTracking; a type never seen
			// gives 0.
			if (EntityCounts.TryGetValue(entID, out retval) == true) {
				return retval;
			}

			return 0;
		}

		public int GetUnitCountSlow()
		{
			List<AEntityCharacter> allUnits = GetUnits();
			return allUnits.Count;
		}

		public int GetEntityTagCount(string matchTag)
		{
			int retval;
			// Results are cached per tag until the next count adjustment clears the cache. An
			// entity counts if its TypeID equals the tag, ignoring case, or if it carries the tag.
			if (EntityCountByTagCache.TryGetValue(matchTag, out retval) == true) {
				return retval;
			}

			int count = 0;
			foreach (AEntity ent in Entities) {
				if (ent.TypeID.Equals(matchTag, StringComparison.InvariantCultureIgnoreCase) == true
					|| ent.HasTag(matchTag) == true) {
					count++;
				}
			}

			EntityCountByTagCache.Add(matchTag, count);
			return count;
		}

		public bool HasAnyUnits()
		{
			foreach (AEntity ent in Entities) {
				if (ent.GetComponent<AEntityCharacter>() != null) {
					return true;
				}
			}
			return false;
		}

		//Diplomatic----------------
		public bool IsHostileTo(int checkPlayer, bool checkDiplomaticStatus)
		{
			// A player is never hostile to itself or to player 0. Without the diplomatic check,
			// every other player counts as hostile; with it, only hostile or war relationships do.
			if (checkPlayer == PlayerNum) {
				return false;
			}

			if (checkPlayer == 0) {
				return false;               //can not be hostile to null player
			}

			if (checkDiplomaticStatus == true) {
				DiplomaticRelationship dr = GetDiplomaticRelationship(checkPlayer);
				if (dr == DiplomaticRelationship.DR_Hostile || dr == DiplomaticRelationship.DR_War) {
					return true;
				}
				return false;
			}

			return true;
		}

		public string GetAbilityMouseoverText(ACard abilityCard, CanPlayResult cpr, GameObject rawTargetObj)
		{
			GameObject finalTarget = rawTargetObj;
			// The mouse targets can be on a per-tile basis. For example, if using the Entrench ability, it shouldn't highlight
			// for each separate tile in a given city radius - it should just use one city and build a city ability menu.

			if (finalTarget.GetComponent<ALocation>() != null) {

				// For cards tagged to use the unit as the target, a location target is swapped for
				// the first normal-layer unit on that tile, if there is one.
				bool useUnitAsAbilityTarget = abilityCard.CardTags.HasTag(cCardTagUseUnitAsAbilityTarget);
				if (useUnitAsAbilityTarget == true) {
					AEntityCharacter unit = finalTarget.GetComponent<ALocation>().GetFirstUnit(false, AGame.cUnitLayerNormal);
					if (unit != null) {
						finalTarget = unit.gameObject;
					}
				}
			}

			string loc = "";
			// The tooltip key depends on the play result and the card ID. The default cancel line
			// is appended after a CRLF.
			if (cpr == CanPlayResult.CPR_CanPlay) {
				loc = string.Format("Card-AbilityCanPlayTooltip-{0}", abilityCard.ID);
			} else {
				loc = string.Format("Card-AbilityCannotPlayTooltip-{0}", abilityCard.ID);
			}

			string loc2 = AStringTable.Instance.GetString("Card-AbilityCanPlayTooltip-DefaultCancel");

			string mouseText = AStringTable.Instance.GetString(loc) + "\r\n" + loc2;
			return mouseText;
		}

		public void LoadGameValues()
		{
			// Deserializes the game values XML asset into a wrapper and stores each entry's base
			// value. A variance is stored only when it is nonzero, and an integer flag only when
			// IsInt is true. For example, "#Foo" with base 3 and variance 2 stores base 3 and
			// variance 2 under the internal names for "Foo".
			if (AGame.Instance.GameValuesXML == null) {
				ALogger.LogWarning("No game values XML file defined");
				return;
			}

			XmlSerializer xmlizer = new XmlSerializer(typeof(AGameValuesWrapper));
			AGameValuesWrapper w;

			using (Stream stream = AGame.GenerateStreamFromString(AGame.Instance.GameValuesXML.text)) {
				w = xmlizer.Deserialize(stream) as AGameValuesWrapper;
			}

			AGameData gameData = gameObject.GetComponent<AGameData>();
			for (int i = 0; i < w.Entries.Length; i++) {
				string gameValRoot = w.Entries[i].Name;
				// A leading # is stripped so the stored key is built from the bare name.
				if (gameValRoot.StartsWith("#")) {
					gameValRoot = gameValRoot.Remove(0, 1);
				}

				string baseKey = GetGameValueInternalName(gameValRoot, AGame.cGameValBase);
				gameData.SetBaseValue(baseKey, w.Entries[i].Base, true);

				if (w.Entries[i].Variance != 0f) {
					string varianceKey = GetGameValueInternalName(gameValRoot, AGame.cGameValVariance);
					gameData.SetBaseValue(varianceKey, w.Entries[i].Variance, true);
				}

				if (w.Entries[i].IsInt == true) {
					string isIntKey = GetGameValueInternalName(gameValRoot, AGame.cGameValIsInt);
					gameData.SetBaseValueAsBool(isIntKey, true);
				}
			}
		}

		public bool IsGameValueNameMatch(string s, string matchGameValKey)
		{
			// Both names lose a leading #, but only the match key is turned into an internal base
			// name. s therefore has to be an internal name already. string.CompareTo is
			// culture-sensitive.
			if (matchGameValKey.StartsWith("#")) {
				matchGameValKey = matchGameValKey.Remove(0, 1);
			}
			if (s.StartsWith("#")) {
				s = s.Remove(0, 1);
			}

			if (GetGameValueInternalName(matchGameValKey, AGame.cGameValBase).CompareTo(s) == 0) {
				return true;
			}
			else {
				return false;
			}
		}

		public bool IsGameValueName(string s)
		{
			//we define game value keys to start with this
			if (s.StartsWith(cGameValRootKey)) {
				return true;
			}
			else {
				return false;
			}
		}

		public string GetGameValueDebugString(string gameValRoot)
		{
			string retval = "";

			float variance = GetGameValueVariance(gameValRoot);
			float baseVal = GetGameValue(gameValRoot, false, true);

			// Positive variance is shown as a range from base to base plus variance. For example,
			// base 3 with variance 2 prints "#Foo = 3 - 5".
			if (variance > 0f) {
				retval = string.Format("#{0} = {1} - {2}", gameValRoot, baseVal, baseVal + variance);
			}
			else {
				retval = string.Format("#{0} = {1}", gameValRoot, baseVal);
			}

			return retval;
		}

		public bool TryGetGameValueSpecial(string gameValName, out float specVal)
		{
			specVal = 0f;

			// Only the current-player name is special; it yields the current player's number as a
			// float.
			if (gameValName == AGame.cGameValSpecialCurrentPlayer) {
				specVal = Convert.ToSingle(AGame.Instance.CurrPlayer.PlayerNum);
				return true;
			}

			return false;
		}

		public bool TryGetGameValue(string gameValName, out float gameVal)
		{
			// HasKey separates a missing value from a stored 0: a missing one returns false with
			// 0.
			if (gameValName.StartsWith("#")) {
				gameValName = gameValName.Remove(0, 1);
			}

			string gameValKey = GetGameValueInternalName(gameValName, AGame.cGameValBase);
			AGameData gameData = gameObject.GetComponent<AGameData>();
			if (gameData.HasKey(gameValKey) == true) {
				gameVal = gameData.GetFloatValue(gameValKey, 0f);
				return true;
			}

			gameVal = 0f;
			return false;
		}

		public Dictionary<string, float> GetAllGameValues()
		{
			Dictionary<string, float> retval = new Dictionary<string, float>();
			// Collects every AGameData value whose key carries the game value root prefix.
			gameObject.GetComponent<AGameData>().GetValues(retval, cGameValRootKey);
			return retval;
		}

		public float GetGameValueVariance(string gameValName)
		{
			AGameData gameData = gameObject.GetComponent<AGameData>();

			// A value with no stored variance reads as 0.
			string gameValKey = GetGameValueInternalName(gameValName, AGame.cGameValVariance);
			return gameData.GetFloatValue(gameValKey, 0f);
		}
	}
}
