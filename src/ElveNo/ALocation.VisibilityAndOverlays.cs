using ElveNo;
using System;
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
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
				// The map's first and last rows always count as revealed here (see IsFakeRevealState)
				if (IsFakeRevealState())
				{
					return true;
				}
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
			// The tile standing here names the location; a bare location has the generic name
			AEntityTile tile = GetTile();
			return (tile != null) ? tile.GetDisplayName() : GetDisplayName();
		}

		public bool GetToolTipText(out string addText, out bool replaceDisplayName, out Vector2 offset, ToolTipFormat format = ToolTipFormat.TTF_Normal)
		{
			// The location's tooltip lists the armies standing on it (land, then air)
			offset = Vector2.zero;
			replaceDisplayName = false;
			List<AEntityCharacter> landUnits = new List<AEntityCharacter>();
			List<AEntityCharacter> airUnits = new List<AEntityCharacter>();
			GetUnits(AGame.cUnitLayerNormal, landUnits);
			GetUnits(AGame.cUnitLayerAir, airUnits);
			int count;
			addText = GetUnitsTooltipTextInternal(format, landUnits, airUnits, out count);
			return count > 0;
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
			if (IsSelected == selected)
			{
				return;
			}
			IsSelected = selected;
			if (selected)
			{
				OnSelected();
			}
			else
			{
				OnDeselected();
			}
		}

		// ---- unwritten ----

		public bool GetIsRevealedAdjacent(int playerNum, bool includeFakeReveal = false)
		{
			// Revealed itself, or beside a revealed location (its edges show)
			if (GetIsRevealed(playerNum, includeFakeReveal))
			{
				return true;
			}
			for (int dir = 0; dir < 6; dir++)
			{
				ALocation adj = GetAdjacentLocation(dir);
				if (adj != null && adj.GetIsRevealed(playerNum, includeFakeReveal))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsFakeRevealState()
		{
			// The first and last rows are the map's polar edges: they count as revealed for the rules that
			// ask for it, while their cloud cover never lifts
			AMapController map = AMapController.Instance;
			if (map == null || map.Height <= 0)
			{
				return false;
			}
			return TileCoord.Y == 0 || TileCoord.Y == map.Height - 1;
		}

		public bool HasUnrevealedEdge(int edgeDir, int playerNum)
		{
			// The neighbour across the edge exists and the player has not revealed it
			ALocation adj = GetAdjacentLocation(edgeDir);
			return adj != null && !adj.GetIsRevealed(playerNum, true);
		}

		public static ACloudRevealState GetCloudOverlayColor(bool isRevealed, bool isVisible, bool isAdjRevealed, bool isAdjVisible, bool isAdjRevealed2, bool isAdjVisible2)
		{
			// A corner is shared with two neighbours: it clears as far as the most revealed of the three,
			// while the centre keeps this location's own cover
			ACloudRevealState own = new ACloudRevealState(isRevealed, isVisible);
			bool anyRevealed = isRevealed || isAdjRevealed || isAdjRevealed2;
			bool anyVisible = isVisible || isAdjVisible || isAdjVisible2;
			return new ACloudRevealState(anyRevealed, anyVisible, own.FullCoverage, own.PartialCoverage);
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
			SocketManager.RebuildSocketMeshes();
			// New socket meshes move the decor around them
			if (p0)
			{
				MarkForDecorRebuild(false);
			}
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
			// The first free socket of the entity's anchor takes it; with none free it stands at the centre
			List<AEntitySocket> sockets;
			entity.transform.SetParent(transform);
			entity.transform.localScale = Vector3.one;
			if (Sockets.TryGetValue(entity.GetAttachAnchorType(), out sockets))
			{
				foreach (AEntitySocket socket in sockets)
				{
					if (socket.Entity == entity || socket.Entity == null || socket.Entity.IsRemoved)
					{
						socket.Entity = entity;
						entity.transform.localPosition = socket.Offset;
						return entity.transform.position;
					}
				}
			}
			entity.transform.localPosition = Vector3.zero;
			return transform.position;
		}

		public Vector3 GetMoveToPosition()
		{
			// Units gather at the hex centre, standing on the terrain where it is higher
			Vector3 pos = transform.position;
			if (AMeshTerrain.Instance != null && AMeshTerrain.Instance.TerrainChunks.Count > 0)
			{
				pos.y = Mathf.Max(pos.y, AMeshTerrain.Instance.GetHeightAt(pos));
			}
			return pos;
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
			// A tile here that raises defenders (and, when asked, is marked as defended)
			foreach (AEntity ent in Entities)
			{
				if (ent == null || ent.IsEliminated() || !ent.HasTag(AEntityTile.cTagHasTileDefenders))
				{
					continue;
				}
				if (!checkIsDefendedTag || ent.HasTag(cTagIsDefended))
				{
					return true;
				}
			}
			return false;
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
			// p2: living units only; p3: a tile here that raises defenders counts as its owner's unit
			APlayer player = AGame.Instance.GetPlayer(playerNum);
			if (player == null)
			{
				return false;
			}
			foreach (AEntity ent in Entities)
			{
				if (ent == null || ent.IsRemoved)
				{
					continue;
				}
				AEntityCharacter ch = ent.GetComponent<AEntityCharacter>();
				if (ch == null)
				{
					if (p3 && ent.HasTag(AEntityTile.cTagHasTileDefenders) && player.CheckRelationships(ent, query, PlayerRelationshipQuery.PRQ_Default))
					{
						return true;
					}
					continue;
				}
				if (p2 && !ch.IsAlive())
				{
					continue;
				}
				if (player.CheckRelationships(ent, query, PlayerRelationshipQuery.PRQ_Default))
				{
					return true;
				}
			}
			return false;
		}

		public void GetUnits(int unitLayer, List<AEntityCharacter> results)
		{
			results.Clear();
			foreach (AEntityCharacter unit in GetEntitiesWithComponent<AEntityCharacter>())
			{
				if (!unit.IsRemoved && (unitLayer == AGame.cUnitLayerAll || unit.UnitLayer == unitLayer))
				{
					results.Add(unit);
				}
			}
		}

		public int GetUnitCount(int unitLayer)
		{
			GetUnits(unitLayer, TempUnitCountList);
			int count = TempUnitCountList.Count;
			TempUnitCountList.Clear();
			return count;
		}

		public List<AEntityCharacter> GetDeployedUnits(int playerNum = -1)
		{
			// The units standing here that are deployed to this location's tile (of one player, or all for -1)
			List<AEntityCharacter> deployed = new List<AEntityCharacter>();
			AEntityTile tile = GetTile();
			if (tile == null)
			{
				return deployed;
			}
			foreach (AEntityCharacter unit in GetEntitiesWithComponent<AEntityCharacter>())
			{
				if (unit.IsRemoved || (playerNum != -1 && unit.PlayerNum != playerNum))
				{
					continue;
				}
				if (unit.GetDeployedTile() == tile)
				{
					deployed.Add(unit);
				}
			}
			return deployed;
		}

		public string GetUnitsTooltipTextInternal(ToolTipFormat format, List<AEntityCharacter> units, List<AEntityCharacter> otherUnits, out int count)
		{
			// One line per army layer: its label, then the units (their names; the summary only counts them)
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			count = 0;
			List<AEntityCharacter>[] groups = new List<AEntityCharacter>[] { units, otherUnits };
			string[] labels = new string[] { cLocationLandArmiesLabel, cLocationAirArmiesLabel };
			for (int g = 0; g < groups.Length; g++)
			{
				if (groups[g] == null)
				{
					continue;
				}
				int groupCount = 0;
				System.Text.StringBuilder names = new System.Text.StringBuilder();
				foreach (AEntityCharacter unit in groups[g])
				{
					if (unit == null || unit.IsRemoved)
					{
						continue;
					}
					groupCount++;
					if (format != ToolTipFormat.TTF_Summary)
					{
						names.Append('\n').Append(unit.GetDisplayName());
					}
				}
				if (groupCount == 0)
				{
					continue;
				}
				count += groupCount;
				if (sb.Length > 0)
				{
					sb.Append('\n');
				}
				sb.Append(AStringTable.Instance.GetString(labels[g])).Append(' ').Append(groupCount).Append(names);
			}
			return sb.ToString();
		}

		public bool IsCoastalWater()
		{
			// Water beside land
			ATerrainType tt = GetTerrainType();
			if (tt == null || !tt.Tags.Contains(AEntityCharacter.cTerrainTagWaterMovement))
			{
				return false;
			}
			foreach (ALocation adj in GetAdjacentLocations())
			{
				ATerrainType adjType = adj.GetTerrainType();
				if (adjType != null && adjType.Tags.Contains(ATerrainType.cTerrainTagLand))
				{
					return true;
				}
			}
			return false;
		}

		public void UpdateBorderTiles()
		{
			// The owner's border runs along each edge shared with a location of another owner (or
			// the map's edge); the lines are made again, drawn with the location's lines.
			for (int i = 0; i < BorderDrawLines.Count; ++i)
			{
				VectorLine oldLine = BorderDrawLines[i];
				VectorLine.Destroy(ref oldLine);
			}
			BorderDrawLines.Clear();
			if (PlayerNum <= 0 || AGame.Instance.IsFakeNeutralPlayer(PlayerNum))
			{
				return;
			}
			APlayer owner = AGame.Instance.GetPlayer(PlayerNum);
			float vertexRadius = AMapController.Instance.GetHexVertexRadius();
			for (int dir = 0; dir < 6; dir++)
			{
				ALocation adj = GetAdjacentLocation(dir);
				if (adj != null && adj.PlayerNum == PlayerNum)
				{
					continue;
				}
				// Edge dir lies between vertices dir and dir + 1
				List<Vector3> points = new List<Vector3>
				{
					transform.position + AMapController.GetHexVertex(dir, vertexRadius),
					transform.position + AMapController.GetHexVertex((dir + 1) % 6, vertexRadius)
				};
				VectorLine line = new VectorLine(string.Format("BorderLine,{0},{1}", ID, dir), points, AMapController.HexGridLineWidth, LineType.Discrete, Joins.None);
				// In the owner's colour, once its nation (and so its colour) is set up
				if (owner != null && owner.SetupState != null)
				{
					line.SetColor(owner.GetPlayerColor(false));
				}
				BorderDrawLines.Add(line);
			}
			UpdateLineTime = Time.fixedTime;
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
			// A city influences the location while it has expansion progress toward it
			List<ACity> cities = new List<ACity>();
			string key = ACity.GetExpansionProgressKey(TileCoord);
			foreach (ACity city in AGame.Instance.GetAllCities())
			{
				if (city != null && city.GetComponent<AGameData>().GetFloatValue(key) > 0f)
				{
					cities.Add(city);
				}
			}
			return cities;
		}

		public void RemoveAllInfluence(List<ACity> cities)
		{
			// The cities' expansion progress toward this location is dropped (it now has an owner)
			string key = ACity.GetExpansionProgressKey(TileCoord);
			foreach (ACity city in cities)
			{
				if (city != null)
				{
					city.GetComponent<AGameData>().RemoveBaseValue(key);
				}
			}
		}

		public ACity GetStrongestCityInfluence(int playerNum)
		{
			// The player's city with the most expansion progress toward this location, or null
			ACity best = null;
			float bestProgress = 0f;
			foreach (ACity city in GetInfluencingCities())
			{
				if (city.PlayerNum != playerNum)
				{
					continue;
				}
				float progress = city.GetExpansionProgress(TileCoord);
				if (progress > bestProgress)
				{
					bestProgress = progress;
					best = city;
				}
			}
			return best;
		}

		public void RemoveBorderVisionRadiusForPlayer(int num, int playerNum, int visRadiusOverride)
		{
			// The border vision around the location passes from the old owner (num) to the new
			// one (playerNum): each sees the tiles within its border vision range (or the override).
			if (num == playerNum)
			{
				return;
			}
			if (num > 0 && !AGame.Instance.IsFakeNeutralPlayer(num))
			{
				foreach (ALocation loc in GetBorderVisionLocations(num, visRadiusOverride))
				{
					if (loc.GetVisibleStorage(num) > 0)
					{
						loc.AdjustVisible(num, -1);
					}
				}
			}
			if (playerNum > 0 && !AGame.Instance.IsFakeNeutralPlayer(playerNum))
			{
				foreach (ALocation loc in GetBorderVisionLocations(playerNum, -1))
				{
					loc.SetRevealed(true, playerNum);
					loc.AdjustVisible(playerNum, 1);
				}
			}
		}

		private List<ALocation> GetBorderVisionLocations(int playerNum, int visRadiusOverride)
		{
			List<ALocation> locs = new List<ALocation>();
			APlayer plr = AGame.Instance.GetPlayer(playerNum);
			int radius = visRadiusOverride;
			if (radius < 0)
			{
				radius = (plr != null) ? Mathf.RoundToInt(plr.GetGameValue(APlayer.cGameValueBorderVisionRange, false, false, 0f)) : 0;
			}
			foreach (ATileCoord tc in AMapController.GetTileCoordsInArea(TileCoord, radius))
			{
				ALocation loc = AMapController.Instance.GetLocation(tc);
				if (loc != null)
				{
					locs.Add(loc);
				}
			}
			return locs;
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
			// Black where the player has not revealed the location, fog where revealed but unseen now;
			// p1 also refreshes the water overlay and the UI overlays
			bool revealed = playerNum < 0 || GetIsRevealed(playerNum);
			bool visible = playerNum < 0 || GetIsVisible(playerNum);
			if (BlackmapOverlay != null)
			{
				BlackmapOverlay.SetActive(!revealed);
			}
			if (FogOverlay != null)
			{
				FogOverlay.SetActive(revealed && !visible);
			}
			if (p1)
			{
				SetWaterOverlay();
				UpdateUIOverlays(playerNum);
			}
		}

		public void UpdateUIOverlays(int playerNum)
		{
			for (int i = UIOverlayObjects.Count - 1; i >= 0; i--)
			{
				AWorldUIOverlay overlay = UIOverlayObjects[i];
				if (overlay == null)
				{
					UIOverlayObjects.RemoveAt(i);
					continue;
				}
				overlay.UpdateOverlay(playerNum);
			}
		}

		public void SetUIOverlaysActive()
		{
			foreach (AWorldUIOverlay overlay in UIOverlayObjects)
			{
				if (overlay != null)
				{
					overlay.SetVisible(false, -1);
				}
			}
		}

		public void UpdateTargetingOverlays(bool isOnScreen)
		{
			// The combat alert icons over the location show only while it is on screen
			foreach (AGoodsIcon icon in CombatAlertIcons)
			{
				if (icon != null)
				{
					icon.gameObject.SetActive(isOnScreen);
				}
			}
		}

		public void SetWaterOverlay()
		{
			// Water terrain shows its hex overlay while on screen and revealed to the player shown
			if (WaterOverlay == null)
			{
				return;
			}
			ATerrainType tt = GetTerrainType();
			bool isWater = tt != null && tt.Tags.Contains(ATerrainType.cTerrainTagUseWaterHexOverlay);
			int viewer = AGame.Instance.GetVisualizedPlayerNum();
			WaterOverlay.SetActive(isWater && IsOnscreen && GetIsRevealed(viewer));
		}

		public void ClearHexGridLines()
		{
			if (HexGridLine != null)
			{
				VectorLine.Destroy(ref HexGridLine);
			}
			HexGridLine = null;
		}

		public AEconOverlay CreateEconOverlay(GameObject prefab, Transform parent, Vector3 offset, bool in2D)
		{
			// Only over locations the player shown has revealed
			if (prefab == null || !GetIsRevealed(AGame.Instance.GetVisualizedPlayerNum()))
			{
				return null;
			}
			GameObject overlayObj = Instantiate(prefab, parent);
			AEconOverlay overlay = overlayObj.GetComponent<AEconOverlay>();
			if (overlay == null)
			{
				Destroy(overlayObj);
				return null;
			}
			overlayObj.transform.position = transform.position + offset;
			DataOverlays.Add(overlayObj);
			return overlay;
		}

		public void OnLocationHover(bool isHover)
		{
			IsHoverOver = isHover;
			if (isHover == LastHover)
			{
				return;
			}
			LastHover = isHover;
			// The hovered hex's grid lines are drawn again with the hover state
			UpdateLineTime = 0f;
		}

		public void PlaySelectionSound()
		{
			ASoundManager.Instance.PlayCustomizedSoundEvent(cTerrainSelectedSoundEvent, TerrainType, 0f, true);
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
