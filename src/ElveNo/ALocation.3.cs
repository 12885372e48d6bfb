using ElveNo;
using System;
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cinemachine;
using UnityEngine.Rendering;
using DG.Tweening;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace ElveNo {
	public partial class ALocation : MonoBehaviour, IToolTipText, IGameEventTargetable, IPhaseUpdater, ISelectable
	{
		public static float cWaterOverlayHeight = 5.35f;
		public static float cBlackMapOverlayHeight = 0.0f;

		public int PlayerNum = -1;

		public static int cVisStorageSentinelValue = -99;
		public Dictionary<int, int> IsVisibleStorage = new Dictionary<int, int>();

        public static string cNumVisits = "NumVisits";
		public static string cDeckAdv = "ADV";
		public static string cDeckAction = "ACTION";

		public static string cSharedPrefix = "Shared";
		public static string cLocTemp = "LocTemp";
		public static string cMoveCost = "MoveCost";
		public static string cMaxArmySize = "#MAX_ARMY_SIZE";

        public static string cTagCreateLocationPrefab = "CreateLocationPrefab";
        public static string cLocationPrefabScale = "LocationPrefabScale";
        public static string cLocationPrefabVariants= "PrefabVariants";
        public static string cLocationPrefabRandomRotation= "LocationPrefabRandomRotation";
        public static string cTerrainTagNoFogSkirt = "NoFogSkirt";
        public static string cCombatSeedValue = "CombatSeedValue";
        public static string cCombatSeedTurn = "CombatSeedTurn";

		public float BaseScale = 1.0f;
		public float SelectedScale = 1.25f;


        public Dictionary<int, int> TransportRegions = new Dictionary<int, int>();

        public static string cDeployedUnitKey = "DeployedUnit";
		public Dictionary<int, ATerrainChunkRegenData> TerrainChunkRegenStates = new Dictionary<int, ATerrainChunkRegenData>();

		public static string cTagIsDefended = "IsDefended";

		[NonSerialized]
		public int ContourVariation = -1;

        public List<ALocationEdgeInfo> EdgeInfo = new List<ALocationEdgeInfo>();
        private List<VectorLine> BorderDrawLines = new List<VectorLine>();

		public float cRadiusPctForUnits = 0.7f;

		public List<GameObject> DataOverlays = new List<GameObject>();
		public static int TotalDataOverlays = 0;
		public List<AWorldUIOverlay> UIOverlayObjects = new List<AWorldUIOverlay>();

		private List<AEntity> RemoveList = new List<AEntity>();
		private List<AEntity> DestroyedList = new List<AEntity>();
		private List<AEntity> TempGetEntities = new List<AEntity>();
		private List<AEntityCharacter> TempGetOccupiedUnits = new List<AEntityCharacter>();

		private List<AEntityCharacter> TempArmyListCheckSubset = new List<AEntityCharacter>();

		//This is the collection of everything contained by this tile.
		[HideInInspector]
		public List<AEntity> Entities = new List<AEntity>();

        public List<GameObject> ConnectedLocations = new List<GameObject>();

		private Dictionary<int, float> CachedMoveCostPerPlayer = new Dictionary<int, float>();

		protected Dictionary<AttachAnchorType, List<AEntitySocket>> Sockets = new Dictionary<AttachAnchorType, List<AEntitySocket>>();
        public ASocketManager SocketManager = new ASocketManager();

		protected Dictionary<int, ATerrainLocationCacheEntry> TerrainLocCache = new Dictionary<int, ATerrainLocationCacheEntry>();

        public AInstancedMeshManager InstanceMeshManager = new AInstancedMeshManager();

        private List<ADecorRemovalZone> DecorSocketRemovalZones = new List<ADecorRemovalZone>();

		private List<ATerrainAlignedMesh> TerrainAlignedMeshes = new List<ATerrainAlignedMesh>();

		private List<ARoadTrackerEntry> RoadTrackers = new List<ARoadTrackerEntry>();

		protected Dictionary<int, List<GameObject>> RiverSegments = new Dictionary<int, List<GameObject>>();

		public AEdgeMeshManager TransitionMeshes = new AEdgeMeshManager();

		private int MoveTypeCachePlayer = -1;

		private Dictionary<int, List<AEntityCharacter>> ArmyUnitCaches = new Dictionary<int, List<AEntityCharacter>>();
		private Dictionary<int, bool> ArmyUnitCacheDirty = new Dictionary<int, bool>();
		private Dictionary<int, List<AEntityCharacter>> ArmyUnitSelectedCaches = new Dictionary<int, List<AEntityCharacter>>();
		private Dictionary<int, bool> ArmyUnitSelectedCacheDirty = new Dictionary<int, bool>();

		private List<GameObject> FogEdges = new List<GameObject>();

		private bool CreateEdgeTransitions = true;

		private AEdgeTransition[] EdgeTransitions = new AEdgeTransition[6];

		public float cReferenceScale = 8;
		public float cLocationSpriteFactor = 2.0f;

        public static string cTerrainSelectedSoundEvent = "TerrainSelected";
		public static string cLocationLandArmiesLabel = "Game-Location-LandArmiesLabel";
		public static string cLocationAirArmiesLabel = "Game-Location-AirArmiesLabel";
		public static string cUnexploredName = "Unexplored";

		private List<ATerrainDecal> TempTerrainDecals = new List<ATerrainDecal>();

        private List<AGameDataEntry> TempGameDataEntryList = new List<AGameDataEntry>();

		private List<AEntityCharacter> TempUnitList = new List<AEntityCharacter>();
		private List<AEntityCharacter> TempGetUnitReturnList = new List<AEntityCharacter>();

		public static bool Option_PlayerCanPathThroughDefenders = false;

		private List<AEntityCharacter> TempUnitCountList = new List<AEntityCharacter>();

		private List<ALocation> AdjacentLocations = new List<ALocation>();

		private List<AEntity> DeferredEntityAdds = new List<AEntity>();
		private List<AEntityCharacter> TempArmyValidateList = new List<AEntityCharacter>();

		private List<AGoodsIcon> CombatAlertIcons = new List<AGoodsIcon>();



        /// <summary>
        /// Runs when this location is selected. A revealed location hands the click to its tile, or
        /// to the UI for an empty tile. An unrevealed one plays the "Unexplored" variant of the
        /// terrain sound. The selection indicator is shown in both cases.
        /// </summary>
        private void OnSelected()
		{
            // Revealed state is checked for the visualized player, not the current player, so what
            // is shown matches what is on screen.
            if (this.GetIsRevealed(AGame.Instance.GetVisualizedPlayerNum(), false))
            {
                AEntityTile loctile = this.GetTile();

                if (loctile == null)
                {
                    AUIManager.Instance.OnEmptyTileSelected(TileCoord);

                    // The selection sound only plays when no entity ended up selected. This lets a
                    // selected entity's own feedback take over.
                    if (AInputHandler.Instance.SelectedEntity == null)
                    {
                        PlaySelectionSound();
                    }
                }
                else
                {
                    // The tile gets the world click first. That may select an entity, and the
                    // check below relies on seeing that result.
                    loctile.OnWorldClick(null, 0);

                    if (AInputHandler.Instance.SelectedEntity == null)
                    {
                        loctile.PlaySelectionSound();
                    }
                }
            }
            else
            {
                ASoundManager.Instance.PlayCustomizedSoundEvent(cTerrainSelectedSoundEvent, cUnexploredName, 0f, true);
            }
			AUIManager.Instance.ShowSelectedLocationIndicator(this);
		}

		private void OnDeselected()
		{
		}


        /// <summary>
        /// Looks up a location by its child name under the "Locations" root object. Returns null
        /// and logs a warning if no such child exists. GameObject.Find is called each time, so
        /// avoid calling this inside hot loops.
        /// </summary>
        public static ALocation GetLocation(string locationID)
        {
			Transform t = GameObject.Find("Locations").transform.Find(locationID);
			if (t == null)
			{
				ALogger.LogWarningFormat("Could not get location {0}", locationID);
				return null;
			}

            return t.gameObject.GetComponent<ALocation>();
        }

		/// <summary>
		/// Resolves a location from the location object itself, or from an entity standing on it.
		/// Returns null for a null input, or when the entity has no current location.
		/// </summary>
		public static ALocation GetLocationFromGameObject(GameObject fromObj)
		{
			if(fromObj == null)
			{
				return null;
			}

			ALocation location = fromObj.GetComponent<ALocation>();

			if(location != null)
			{
				return location;
			}

			AEntity entity = fromObj.GetComponent<AEntity>();

			if(entity != null)
			{
				location = entity.CurrentLoc;
			}

			if(location == null)
			{
                // An entity that is contained inside another has no location of its own. In that
                // case null is expected, so no warning is logged.
                if (entity == null || !entity.IsContained())
                {
                    ALogger.LogWarning(string.Format("GetLocationFromGameObject failed for {0} which had no location!", fromObj));
                }
				return null;
            }

            return location;
		}

		// ---- tile, reveal/visibility storage, transport regions, caches ----

		/// <summary>
		/// The tile entity standing on this location (cached), or null.
		/// </summary>
		public AEntityTile GetTile()
		{
			if (CachedTile != null && !CachedTile.IsRemoved)
			{
				return CachedTile;
			}
			CachedTile = null;
			foreach (AEntity ent in Entities)
			{
				if (ent == null || ent.IsRemoved)
				{
					continue;
				}
				AEntityTile tile = ent.GetComponent<AEntityTile>();
				if (tile != null)
				{
					CachedTile = tile;
					break;
				}
			}
			return CachedTile;
		}

		/// <summary>
		/// One bit per player in IsRevealedStorage.
		/// </summary>
		public bool GetIsRevealed(int playerNum, bool includeFakeReveal = false)
		{
			if (includeFakeReveal)
			{
				throw new NotImplementedException("unwritten: ALocation.GetIsRevealed");
			}
			if (playerNum < 0 || playerNum >= AData.cMaxBitfieldPackLength)
			{
				return false;
			}
			return (IsRevealedStorage & (1UL << playerNum)) != 0;
		}

		public void SetRevealed(bool revealed, int playerNum)
		{
			if (playerNum < 0 || playerNum >= AData.cMaxBitfieldPackLength)
			{
				return;
			}
			if (revealed)
			{
				IsRevealedStorage |= (1UL << playerNum);
			}
			else
			{
				IsRevealedStorage &= ~(1UL << playerNum);
			}
		}

		/// <summary>
		/// How many sources make this location visible to the player (0 when none).
		/// </summary>
		public int GetVisibleStorage(int playerNum)
		{
			int count;
			return IsVisibleStorage.TryGetValue(playerNum, out count) ? count : 0;
		}

		public void AdjustVisible(int playerNum, int delta)
		{
			IsVisibleStorage[playerNum] = GetVisibleStorage(playerNum) + delta;
		}

		public bool GetIsVisible(int playerNum)
		{
			return GetVisibleStorage(playerNum) > 0;
		}

		/// <summary>
		/// The player's transport region of this location, or -1 when not assigned.
		/// </summary>
		public int GetTransportRegion(int playerNum)
		{
			int region;
			return TransportRegions.TryGetValue(playerNum, out region) ? region : -1;
		}

		public void SetTransportRegion(int playerNum, int region)
		{
			TransportRegions[playerNum] = region;
		}

		public void ClearTransportRegion(int playerNum)
		{
			TransportRegions.Remove(playerNum);
		}

		public int DistanceTo(ALocation other, bool wrapAround = false)
		{
			return TileCoord.TileDistance(other.TileCoord, wrapAround);
		}

		/// <summary>
		/// The cached simulation if it was stored under the same key, else null.
		/// </summary>
		public ACombatSimulation GetCachedCombatSimulation(string key)
		{
			return (CachedCombatSimulationKey != null && CachedCombatSimulationKey == key) ? CachedCombatSimulationResult : null;
		}

		public void SetCachedCombatSimulation(string key, ACombatSimulation simulation)
		{
			CachedCombatSimulationKey = key;
			CachedCombatSimulationResult = simulation;
		}

		public void ClearCachedCombatSimulation()
		{
			CachedCombatSimulationKey = null;
			CachedCombatSimulationResult = null;
		}

		public void AddUIOverlay(AWorldUIOverlay overlay)
		{
			if (!UIOverlayObjects.Contains(overlay))
			{
				UIOverlayObjects.Add(overlay);
			}
		}

		public void RemoveUIOverlay(AWorldUIOverlay overlay)
		{
			UIOverlayObjects.Remove(overlay);
		}

		/// <summary>
		/// Keeps decor out of a circle around worldPos (stored relative to the location).
		/// </summary>
		public void AddDecorRemovalZone(Vector3 worldPos, float radius)
		{
			DecorSocketRemovalZones.Add(new ADecorRemovalZone { LocalPosition = worldPos - transform.position, Radius = radius });
		}

		// ---- interfaces ----

		public GameObject GetGameObject()
		{
			return gameObject;
		}

		public string GetNameInEvent()
		{
			throw new NotImplementedException("unwritten: ALocation.GetNameInEvent");
		}

		public bool GetToolTipText(out string addText, out bool replaceDisplayName, out Vector2 offset, ToolTipFormat format = ToolTipFormat.TTF_Normal)
		{
			throw new NotImplementedException("unwritten: ALocation.GetToolTipText");
		}

		public void UpdatePhase(int turnCount, GamePhase currPhase)
		{
			// When a player's turn starts, the location pushes its move cost for that player (roads, what the
			// player has revealed and its terrain bonuses may have changed) and drops its cached combat result.
			if (currPhase != GamePhase.cPhaseTurnStart || IsHiddenLocation)
			{
				return;
			}
			ClearCachedCombatSimulation();
			APlayer curr = AGame.Instance.CurrPlayer;
			if (curr != null)
			{
				UpdateMoveCostForPlayer(curr.PlayerNum);
			}
		}

		public void SetSelected(bool selected)
		{
			throw new NotImplementedException("unwritten: ALocation.SetSelected");
		}

		// ---- unwritten ----

		public bool GetIsRevealedAdjacent(int playerNum, bool includeFakeReveal = false)
		{
			throw new NotImplementedException("unwritten: ALocation.GetIsRevealedAdjacent");
		}

		public bool IsFakeRevealState()
		{
			throw new NotImplementedException("unwritten: ALocation.IsFakeRevealState");
		}

		public bool HasUnrevealedEdge(int edgeDir, int playerNum)
		{
			throw new NotImplementedException("unwritten: ALocation.HasUnrevealedEdge");
		}

		public static ACloudRevealState GetCloudOverlayColor(bool isRevealed, bool isVisible, bool isAdjRevealed, bool isAdjVisible, bool isAdjRevealed2, bool isAdjVisible2)
		{
			throw new NotImplementedException("unwritten: ALocation.GetCloudOverlayColor");
		}

		public void RebuildVisuals(bool p0 = true, bool p1 = true)
		{
			// Headless, the visuals are the overlays' shown state for the player whose view is shown: black
			// where the player has not revealed the location, fog where it is revealed but not seen now.
			int viewer = (AGame.Instance != null) ? AGame.Instance.GetVisualizedPlayerNum() : -1;
			bool revealed = viewer < 0 || GetIsRevealed(viewer);
			bool visible = viewer < 0 || GetIsVisible(viewer);
			if (BlackmapOverlay != null)
			{
				BlackmapOverlay.SetActive(!revealed);
			}
			if (FogOverlay != null)
			{
				FogOverlay.SetActive(revealed && !visible);
			}
			NeedRebuildVisualsTime = 0f;
		}

		public void RebuildSocketMeshes(bool p0 = true)
		{
			throw new NotImplementedException("unwritten: ALocation.RebuildSocketMeshes");
		}

		/// <summary>
		/// Places this location's socket meshes again after its contents changed (nothing while it
		/// has none).
		/// </summary>
		public void DoSocketMeshPlacement()
		{
			SocketManager.RebuildSocketMeshes();
		}

		public Vector3 AttachToEmptySocket(AEntity entity)
		{
			throw new NotImplementedException("unwritten: ALocation.AttachToEmptySocket");
		}

		public Vector3 GetMoveToPosition()
		{
			throw new NotImplementedException("unwritten: ALocation.GetMoveToPosition");
		}

		/// <summary>
		/// Unowned land, the player's own, and the land of a player it is allied with, has open
		/// borders with or is hostile to or at war with may be entered; peace (or no contact)
		/// closes it.
		/// </summary>
		public bool CanEnterDiplomatically(int playerNum, bool p1 = false)
		{
			if (PlayerNum <= 0 || PlayerNum == playerNum || AGame.Instance.IsFakeNeutralPlayer(PlayerNum))
			{
				return true;
			}
			APlayer owner = AGame.Instance.GetPlayer(PlayerNum);
			if (owner == null)
			{
				return true;
			}
			switch (owner.GetDiplomaticRelationship(playerNum))
			{
				case DiplomaticRelationship.DR_Alliance:
				case DiplomaticRelationship.DR_OpenBorders:
				case DiplomaticRelationship.DR_Hostile:
				case DiplomaticRelationship.DR_War:
					return true;
				default:
					return false;
			}
		}

		public bool CanSpawnDefenders(bool checkIsDefendedTag)
		{
			throw new NotImplementedException("unwritten: ALocation.CanSpawnDefenders");
		}

		/// <summary>
		/// Whether spaceRequired more units of the player fit on the layer here under the player's
		/// maximum army size (no limit when it has none).
		/// </summary>
		public bool HasSpaceFor(int spaceRequired, int playerNum, int unitLayer)
		{
			APlayer player = AGame.Instance.GetPlayer(playerNum);
			int maxArmySize = (player != null) ? player.GetMaxArmySize() : 0;
			if (maxArmySize <= 0)
			{
				return true;
			}
			int present = 0;
			foreach (AEntityCharacter unit in GetEntitiesWithComponent<AEntityCharacter>())
			{
				if (unit.PlayerNum == playerNum && (unitLayer == AGame.cUnitLayerAll || unit.UnitLayer == unitLayer))
				{
					++present;
				}
			}
			return present + spaceRequired <= maxArmySize;
		}

		public bool HasUnitsWithRelationship(PlayerRelationshipQuery query, int playerNum, bool p2, bool p3)
		{
			throw new NotImplementedException("unwritten: ALocation.HasUnitsWithRelationship");
		}

		public void GetUnits(int unitLayer, List<AEntityCharacter> results)
		{
			throw new NotImplementedException("unwritten: ALocation.GetUnits");
		}

		public int GetUnitCount(int unitLayer)
		{
			throw new NotImplementedException("unwritten: ALocation.GetUnitCount");
		}

		public List<AEntityCharacter> GetDeployedUnits(int playerNum = -1)
		{
			throw new NotImplementedException("unwritten: ALocation.GetDeployedUnits");
		}

		public string GetUnitsTooltipTextInternal(ToolTipFormat format, List<AEntityCharacter> units, List<AEntityCharacter> otherUnits, out int count)
		{
			throw new NotImplementedException("unwritten: ALocation.GetUnitsTooltipTextInternal");
		}

		public bool IsCoastalWater()
		{
			throw new NotImplementedException("unwritten: ALocation.IsCoastalWater");
		}

		public void UpdateBorderTiles()
		{
			throw new NotImplementedException("unwritten: ALocation.UpdateBorderTiles");
		}

		public void UpdateCityEconomy(AEntity entity)
		{
			// A building added to or taken from a city's tile changes what the city makes.
			if (entity == null || !entity.HasTag(AEntity.cTagBuilding))
			{
				return;
			}
			AEntityTile tile = GetTile();
			ACity city = (tile != null) ? tile.GetCity() : null;
			if (city != null)
			{
				city.CheckRefreshEconomy();
			}
		}

		public void UpdateCityStatus()
		{
			// The city shown on this tile shows its new state.
			AEntityTile tile = GetTile();
			ACity city = (tile != null) ? tile.GetCity() : null;
			if (city != null)
			{
				city.UpdateFrame();
			}
		}

		public List<ACity> GetInfluencingCities()
		{
			throw new NotImplementedException("unwritten: ALocation.GetInfluencingCities");
		}

		public void RemoveAllInfluence(List<ACity> cities)
		{
			throw new NotImplementedException("unwritten: ALocation.RemoveAllInfluence");
		}

		public ACity GetStrongestCityInfluence(int playerNum)
		{
			throw new NotImplementedException("unwritten: ALocation.GetStrongestCityInfluence");
		}

		public void RemoveBorderVisionRadiusForPlayer(int num, int playerNum, int visRadiusOverride)
		{
			throw new NotImplementedException("unwritten: ALocation.RemoveBorderVisionRadiusForPlayer");
		}

		public void ShowDataOverlay(bool show)
		{
			foreach (GameObject overlay in DataOverlays)
			{
				if (overlay != null)
				{
					overlay.SetActive(show);
				}
			}
		}

		public void UpdateOverlay(int playerNum, bool p1)
		{
			throw new NotImplementedException("unwritten: ALocation.UpdateOverlay");
		}

		public void UpdateUIOverlays(int playerNum)
		{
			throw new NotImplementedException("unwritten: ALocation.UpdateUIOverlays");
		}

		public void SetUIOverlaysActive()
		{
			throw new NotImplementedException("unwritten: ALocation.SetUIOverlaysActive");
		}

		public void UpdateTargetingOverlays(bool isOnScreen)
		{
			throw new NotImplementedException("unwritten: ALocation.UpdateTargetingOverlays");
		}

		public void SetWaterOverlay()
		{
			throw new NotImplementedException("unwritten: ALocation.SetWaterOverlay");
		}

		public void ClearHexGridLines()
		{
			throw new NotImplementedException("unwritten: ALocation.ClearHexGridLines");
		}

		public AEconOverlay CreateEconOverlay(GameObject prefab, Transform parent, Vector3 offset, bool in2D)
		{
			throw new NotImplementedException("unwritten: ALocation.CreateEconOverlay");
		}

		public void OnLocationHover(bool isHover)
		{
			throw new NotImplementedException("unwritten: ALocation.OnLocationHover");
		}

		public void PlaySelectionSound()
		{
			throw new NotImplementedException("unwritten: ALocation.PlaySelectionSound");
		}

		/// <summary>
		/// Copies the location's saved fields into the state.
		/// </summary>
		public void Capture(ALocationState state)
		{
			state.ID = ID;
			state.TileCoord = TileCoord;
			state.TerrainType = TerrainType;
			state.TerrainVariation = TerrainVariation;
			state.BlockMovement = BlockMovement;
			state.PlayerNum = PlayerNum;
			state.IsRevealedStorage = IsRevealedStorage;
			state.RoadState = Roads != null ? Roads.RoadBits : (ushort)0;

			AGameData gameData = GetComponent<AGameData>();
			if (gameData != null)
			{
				state.GameData = new AGameDataState();
				gameData.CaptureState(state.GameData);
			}

			state.IsVisibleStoragePlayers.Clear();
			state.IsVisibleStorageCount.Clear();
			foreach (KeyValuePair<int, int> kv in IsVisibleStorage)
			{
				state.IsVisibleStoragePlayers.Add(kv.Key);
				state.IsVisibleStorageCount.Add(kv.Value);
			}

			state.TransportRegionPlayers.Clear();
			state.TransportRegionValues.Clear();
			foreach (KeyValuePair<int, int> kv in TransportRegions)
			{
				state.TransportRegionPlayers.Add(kv.Key);
				state.TransportRegionValues.Add(kv.Value);
			}

			state.DecorSocketRemovalZones.Clear();
			foreach (ADecorRemovalZone zone in DecorSocketRemovalZones)
			{
				state.DecorSocketRemovalZones.Add(zone.Capture());
			}

			state.RoadTrackers.Clear();
			state.RoadTrackers.AddRange(RoadTrackers);

			state.ChunkSculptStates.Clear();
			state.ChunkSculptStates.AddRange(TerrainChunkRegenStates.Values);

			state.EdgeInfoState.Clear();
			foreach (ALocationEdgeInfo edge in EdgeInfo)
			{
				state.EdgeInfoState.Add(edge.GetStateValue());
			}

			// A copy, since the socket manager hands out its live list.
			List<string> meshIDs = SocketManager.GetCaptureState();
			state.IndexedMeshIDs = meshIDs != null ? new List<string>(meshIDs) : new List<string>();
		}

		/// <summary>
		/// Restores the saved fields from the state; rebuilding the visuals is left to the caller.
		/// </summary>
		public void Apply(ALocationState state)
		{
			ID = state.ID;
			TileCoord = state.TileCoord;
			TerrainType = state.TerrainType;
			TerrainVariation = state.TerrainVariation;
			BlockMovement = state.BlockMovement;
			PlayerNum = state.PlayerNum;
			IsRevealedStorage = state.IsRevealedStorage;
			if (Roads != null)
			{
				Roads.RoadBits = state.RoadState;
			}

			AGameData gameData = GetComponent<AGameData>();
			if (gameData != null && state.GameData != null)
			{
				gameData.ApplyState(state.GameData);
			}

			IsVisibleStorage.Clear();
			for (int i = 0; i < state.IsVisibleStoragePlayers.Count && i < state.IsVisibleStorageCount.Count; i++)
			{
				IsVisibleStorage[state.IsVisibleStoragePlayers[i]] = state.IsVisibleStorageCount[i];
			}

			TransportRegions.Clear();
			for (int i = 0; i < state.TransportRegionPlayers.Count && i < state.TransportRegionValues.Count; i++)
			{
				TransportRegions[state.TransportRegionPlayers[i]] = state.TransportRegionValues[i];
			}

			DecorSocketRemovalZones.Clear();
			foreach (ADecorRemovalZoneState zoneState in state.DecorSocketRemovalZones)
			{
				DecorSocketRemovalZones.Add(ADecorRemovalZone.FromState(zoneState));
			}

			RoadTrackers.Clear();
			RoadTrackers.AddRange(state.RoadTrackers);

			TerrainChunkRegenStates.Clear();
			foreach (ATerrainChunkRegenData regen in state.ChunkSculptStates)
			{
				TerrainChunkRegenStates[regen.ChunkIndex] = regen;
			}

			EdgeInfo.Clear();
			foreach (int edgeState in state.EdgeInfoState)
			{
				EdgeInfo.Add(ALocationEdgeInfo.FromStateValue(edgeState));
			}

			SocketManager.ApplyState(state.IndexedMeshIDs != null ? new List<string>(state.IndexedMeshIDs) : null);
			CachedTile = null;
		}
	}

}
