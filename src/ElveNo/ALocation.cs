/*
 * Models one hex map location as a Unity component: it keeps the entities placed on it, positions
 * them on sockets or on unit stations around the hex centre, and refreshes per-frame visuals such
 * as fog, grid lines, hover and the mixed-layer icon. Start runs SafeInit, registers the location
 * with AGame as a location and a phase updater, and builds the default socket set unless the
 * location is hidden. AddEntity and RemoveEntity keep several things in step: the Entities list,
 * cached combat and army data, the owner's entity tracking count, city economy and the minimap.
 * Many unit queries fill the shared TempUnitList buffer, so a list from one call is overwritten by
 * the next.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vectrosity;

namespace ElveNo
{
	public partial class ALocation : MonoBehaviour, IToolTipText, IGameEventTargetable, IPhaseUpdater, ISelectable {

		public string ID;

		[HideInInspector]
		public bool IsSelected;
		[HideInInspector]
		public bool IsHoverOver;

		[HideInInspector]
		public bool HasChanged;

		public bool IsHiddenLocation;

		public ulong IsRevealedStorage;

		public ATileCoord TileCoord;

		public string TerrainType;
		public int TerrainVariation;

		public GameObject SpawnedTerrainPrefab;
		public GameObject FogOverlay;
		public GameObject BlackmapOverlay;
		public GameObject WaterOverlay;
		public GameObject WavePlane;
		public GameObject MixedUnitLayerIcon;
		[HideInInspector]
		public bool HasWave;

		public bool AllowMultipleUnits;
		public bool UseTerrain;
		public bool BlockMovement;

		private List<Color32> HexGridLineColors = null;
		private VectorLine HexGridLine;

		private float UpdateLineTime;

		private AEntityTile CachedTile;
		private string CachedCombatSimulationKey;
		private ACombatSimulation CachedCombatSimulationResult;

		protected GameObject AttachAnchorDefault;
		protected bool HasSpawnedDecor;
		protected bool ClearDecorOnRebuild;

		private ARoad Roads = null;

		public GameObject MountainRange;

		protected bool LastHover;
		public bool FakeHover;
		public bool IsOnscreen;

		protected VectorLine TestLine;

		private bool HasBeenInitted;
		public bool IsFlattened;

		/// <summary>
		/// Rebuild schedule read by CheckLocationRebuild: 0 means nothing is pending, a positive
		/// value is the Time.fixedTime after which RebuildVisuals runs, and a negative value keeps
		/// mouse input blocked without ever rebuilding.
		/// </summary>
		private float NeedRebuildVisualsTime;
		private MovementType MoveTypeCached = MovementType.MT_None;
		private MovementType MoveTypeCached2 = MovementType.MT_None;

		private void Awake()
		{
			// Roads is created in Awake, so it exists before Start and before any other
			// component's Start can reach this location.
			Roads = new ARoad(this);

		}

		void Start () {
			// SafeInit is guarded by HasBeenInitted, so calling it here is harmless even if
			// another caller already ran it earlier.
			SafeInit();
			AGame.Instance.AddLocation(this);

			if (!IsHiddenLocation) {
				// Hidden locations get no sockets; AddEntity never uses sockets for them because
				// it parents and deactivates entities there instead.
				CreateSockets(AttachAnchorType.AT_Default);
			}
			AGame.Instance.AddPhaseUpdater(this);

		}

		public void SafeInit() {
			if (HasBeenInitted) {
				return;
			}
			HasBeenInitted = true;

			// Six default edge entries are added only when the list is empty, so later code
			// indexing edges 0 to 5 finds entries while data already present is kept.
			if (EdgeInfo.Count == 0) { 
				EdgeInfo.Clear(); 
				for (int i=0; i<6; ++i){
					EdgeInfo.Add(new ALocationEdgeInfo());
				} 							
			}
		}	
		public void SetContourVariation()
		{
			ATerrainType tt = GetTerrainType();
			tt.SetContourVariation(this);
		}

		public void OnscreenUpdate(ref AInstancedMeshBatchManager mapCollector) {
			int visPlayerNum = AGame.Instance.GetVisualizedPlayerNum();
			// The revealed check covers adjacency for the visualized player; it gates the grid
			// line and border drawing together with IsOnscreen, but mesh collection below needs
			// only this value.
			bool isOnscreenAndRevealed = GetIsRevealedAdjacent(visPlayerNum, false);
			AEntityTile entityTile = GetTile();
            if (entityTile != null)
            { 
                entityTile.OnscreenUpdate();
            }

            if (FogOverlay != null) {
				AMaterialAnimator vm = FogOverlay.GetComponent<AMaterialAnimator>();
				if (vm!=null && vm.gameObject.activeSelf) {
					vm.UpdateMaterial();
				}
			}

			if (HexGridLine != null) {
				HexGridLine.active = IsOnscreen && isOnscreenAndRevealed;
			}
			
			// UpdateLineTime is compared with Time.fixedTime and set to 0 after each pass, so
			// lines are redrawn on every call made after the first fixedTime tick.
			if (Time.fixedTime > UpdateLineTime) {

				if (IsOnscreen && isOnscreenAndRevealed) {
					//Draw lines here
					for (int i = 0; i < BorderDrawLines.Count; ++i){
						BorderDrawLines[i].Draw3D();
					}
					if (HexGridLine != null) {
						HexGridLine.Draw3D();
                    }
				}
				UpdateLineTime = 0.0f;
			}
			UpdateUIOverlays(visPlayerNum);
			if (isOnscreenAndRevealed) {
				// Instanced meshes are collected for every revealed location even when IsOnscreen
				// is false; mapCollector is passed by ref so the caller's batch manager receives
				// them.
				mapCollector.CollectInstancedMeshManager(this.InstanceMeshManager);
            }

		}
		public bool CheckOnscreenCenterDistance(float requiredCenterDist, float requiredTime) {
			APlayer visPlayer = AGame.Instance.GetVisualizedPlayer();
			// Two gates must both pass: the location must be within requiredCenterDist of the
			// screen centre, and the value the visualized player returns for this coord must be at
			// least requiredTime. For example, with requiredTime 1.5 a returned 0.8 yields false.
			if (AGame.GetOnscreenCenterDistance(gameObject.transform.position) > requiredCenterDist) {
				return false;
			}
			float loc_updateTime = visPlayer.SetOrUpdateOnscreenCenterCheckCoord(TileCoord);
			if (loc_updateTime < requiredTime) {
				return false;
			}
			
			return true;
		}

		// Return true if we can proceed with mouse input
		public bool CheckLocationRebuild() {
			// Worked case: with NeedRebuildVisualsTime 5.0, a call at fixedTime 4.2 returns false
			// and blocks input, while a call at 5.1 rebuilds, resets the field to 0 and returns
			// true.
			if (NeedRebuildVisualsTime == 0.0f) {
				return true;
			}
			// When rebuilding is disabled globally, input proceeds and the pending time is left as
			// it is, so the rebuild happens on a later call once rebuilding is allowed again.
			if (!AMapController.Instance.AllowLocationRebuild) {
				return true;
			}
			float curTime = Time.fixedTime;
			if (NeedRebuildVisualsTime <= 0.0f || curTime < NeedRebuildVisualsTime) {
				return false;
			}
			ALogger.LogStatus(string.Format("CheckLocationRebuild {0} START", TileCoord));
			RebuildVisuals();
			ALogger.LogStatus(string.Format("CheckLocationRebuild {0} END", TileCoord));
			NeedRebuildVisualsTime = 0;
			return true;
		}

		public void UpdateHover() {
			bool isHover = false;
			// An open dialog suppresses real mouseover, but FakeHover below still forces the hover
			// state on.
			if (AUIManager.Instance.OpenDialogs.Count == 0) {
				if (CheckMouseover()) {
					isHover = true;
				}
			}
			if (FakeHover) {
				isHover = true;
			}
			else if (AInputHandler.Instance.CurrentMouseoverObject != null && AInputHandler.Instance.CurrentMouseoverObject.GetComponent<ATileSlot>() != null) {
				// In this case OnLocationHover is not called at all, so the location keeps
				// whatever hover state it had before.
				return; // Don't finish the function if we are hovering over a battle board button.
			}
			OnLocationHover(isHover);
		}
		
		public bool CheckMouseover() { 
			if (AInputHandler.Instance.CurrentMouseoverObject == this.gameObject) { 
				return true; 
			}
			return false;
		}

		// Returns false if the location doesn't support resources or whatever
		public bool IsNormalLocation() { 
			if (IsHiddenLocation) { 
				return false; 
			}
			return true;
		}

		protected void UpdateAllResources() {
		}
		protected void UpdateResource(string gameDataResourceKey) {
			AGameData gddest = this.GetComponent<AGameData>();
			// The change comes from AGame for this location's AGameData and is applied through the
			// capped adjust, so the stored value stays within whatever cap AdjustBaseValueCapped
			// enforces.
			float rescost = AGame.Instance.GetResourceChange(gddest, gameDataResourceKey);
			gddest.AdjustBaseValueCapped(gameDataResourceKey, rescost);
		}
		protected void DoResourceDisplayIfNonZero(StringBuilder sb, string resKey) {
			AGameData gddest = this.GetComponent<AGameData>();
			bool isPlayerRes = false; 

			// The display string is appended whatever its content, using zero for both float
			// arguments and isPlayerRes false.
			sb.Append(AGame.Instance.GetResourceDisplay(gddest, resKey, 0f, 0f, isPlayerRes));
		}

		// Return a non-visual representation that can be converted to a string
		public string GetStatsText() {
			StringBuilder sb = new StringBuilder();
			// With no entities the result is an empty string; otherwise each name follows a dashed
			// separator and no newline is added after it.
			if (Entities.Count > 0) { 
				sb.Append("Entities\n");
				foreach (AEntity e in Entities) {
					sb.Append("---------\n");
					sb.Append(e.GetDisplayName());
				}
			}

			return sb.ToString();
		}

		public System.Random GetSocketMeshSysRand() {
			return this.SocketManager.SocketMeshSysRand;
        }

		//These would ideally be held in ASocketManager, but this way could help waterfalls
		protected void CreateSockets(AttachAnchorType anchorType) {
			// The 0.01 z offset moves every socket off the surface so grid lines still render over
			// them.
			Vector3 pos_offset = new Vector3(0.0f, 0.0f, 0.01f); //0.01f pos offset is for gridlines to render properly
			const float spacing = 0.85f;
			float height = 10.0f;
			List<Vector3> preAllocatedPositions = new List<Vector3>();
			// Ten rows of two sockets give 20 sockets. Row 2, for example, sits at z = -2 * 0.85 +
			// 0.01 = -1.69, with the first socket at x 0 and the second at x 0.85.
			for (int height_idx = 0; height_idx < height; ++height_idx) {
				preAllocatedPositions.Add(new Vector3(0.0f, 0.0f, height_idx * spacing * -1.0f) + pos_offset);	//default
				preAllocatedPositions.Add(new Vector3(spacing, 0.0f, height_idx * spacing * -1.0f) + pos_offset);	//waterfall
			}

			List<AEntitySocket> prealloc_sockets = new List<AEntitySocket>();
			for (int size_idx = 0; size_idx < preAllocatedPositions.Count; ++size_idx) {
				AEntitySocket newSocket = new AEntitySocket();
				newSocket.Entity = null;
				newSocket.Offset = preAllocatedPositions[size_idx];
				prealloc_sockets.Add(newSocket);			
			}
			// All 20 sockets start empty; AddEntity fills them through AttachToEmptySocket and
			// RemoveEntity clears them again.
			Sockets.Add(anchorType, prealloc_sockets);
		}

		public Vector3 AddEntity(AEntity a, bool fromSaveState) {
			HasChanged = true;

			a.ValidateLocation(this);
			// CurrentLoc is set before the entity joins Entities and before OnAddToLocation, so
			// callbacks already see this as its location.
			a.CurrentLoc = this;

			Entities.Add(a);
			ClearCachedCombatSimulation();

			// The graveyard only records the entity: it skips the add callback, the army cache
			// reset and the power level update.
			if (this != AGame.Instance.Graveyard) {
				a.OnAddToLocation(this, fromSaveState);
				ClearArmyUnitCache();

				if (IsOnscreen) {
					AEntityCharacter ch = a.GetComponent<AEntityCharacter>();
					if (ch != null) {
						UpdateArmyPowerLevel(ch);
					}
				}
			}

			Vector3 mypos = new Vector3(0.0f, 0.0f, 0.0f);

			// Hidden locations deactivate the entity, parent it here and return a zero vector,
			// which skips socket placement, city economy, ownership tracking and the minimap
			// update further down.
			if (IsHiddenLocation) { 
				a.gameObject.SetActive(false);
				a.transform.SetParent(this.transform);
				return mypos;
			}

			if (a.AttachToSocket) {
				mypos = AttachToEmptySocket(a);
			} else {
				a.transform.SetParent(this.transform);
				a.transform.localPosition = Vector3.zero;
				a.transform.localScale = Vector3.one;

				a.GetLocationAnchorRotation();
				// The anchor rotation is requested first, but the transform rotation is then set
				// to identity whatever that call did.
				a.transform.rotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);

				mypos = this.transform.position;
			}

			// Update this city's economy if a building added
			UpdateCityEconomy(a);

			APlayer p = a.GetPlayer();
			if (p!=null && p.PlayerType == APlayerType.PT_Human && ( AGame.Instance.CurrPlayer!=null && AGame.Instance.CurrPlayer.PlayerNum == p.PlayerNum) ) {
				UpdateCityStatus();
			}

            // If an entity is added MANUALLY, but it isn't a spawn pool entity and the location has an owner, track the add. Otherwise spawn/add tracking is handled somewhere else
            if (!a.IsPooled() && PlayerNum > 0 && !AGame.Instance.IsFakeNeutralPlayer(PlayerNum))  {
				AGame.Instance.GetPlayer(PlayerNum).AdjustEntityTrackingCount(a.TypeID, 1);
            }

			AMinimapPanel.Instance.SetMinimapTileAsDirty(this);
			return mypos;
		}

		public bool HasMixedUnitLayerUnits() { 
			// Unlike HasMixedUnitLayers, this check does not skip units flagged IsRemoved, and it
			// overwrites TempUnitList.
			this.GetEntitiesWithComponent<AEntityCharacter>(TempUnitList); 
			bool hasPrimaryUnits = false;
			bool hasSecondaryUnits = false;

			//Determine if this location has mixed secondary unit layer units
			foreach (AEntityCharacter ch in TempUnitList) {
				if (ch.UnitLayer == AUIManager.Instance.PrimaryUnitLayer) {
					hasPrimaryUnits = true; //Air layer on top
				} else if (ch.UnitLayer == AUIManager.Instance.SecondaryUnitLayer) {
					hasSecondaryUnits = true;
				}
			}
			if (hasPrimaryUnits && hasSecondaryUnits) {
				return true;
			}
			return false;
		}

        public Vector3 CalculatePositionOfUnitStation(int unitStation) {
            Vector3 newPos = GetMoveToPosition();
            // Station 0 is the move-to position itself; station n above 0 adds hex vertex n-1 at
            // the inner radius scaled by cRadiusPctForUnits, so stations 1 to 6 sit on the six
            // vertex directions.
            if (unitStation > 0) {
                float r = AMapController.Instance.GetHexInnerRadius() * cRadiusPctForUnits;
	            var offset_step = AMapController.GetHexVertex(unitStation - 1, r);
                newPos += offset_step;
            }
            return newPos;
        }
        public int CalculateAvailableUnitStation(int lastUnitPosition, int unitLayer) {
            int newUnitStation = 0;
            List<AEntityCharacter> unitsInLoc = new List<AEntityCharacter>();
            this.GetEntitiesWithComponent(unitsInLoc);
            // An empty location always returns station 0. Units on other layers are ignored, and a
            // station index of 7 or more is logged and not marked.
            if (unitsInLoc.Count > 0) {
                int maxUnitStations = 7;
                bool[] occupiedStations = new bool[maxUnitStations];
                foreach (AEntityCharacter u in unitsInLoc) {
                    if (u.UnitLayer == unitLayer) {
                        if(u.HexUnitStation < maxUnitStations) {
                            occupiedStations[u.HexUnitStation] = true;
                        } else {
                            ALogger.LogWarning(string.Format("Invalid HexUnitStation {0} for {1} at {2}", 
                            u.HexUnitStation, u.GetDisplayName(), TileCoord.ToString()));
                        }
                    }
                }
                // Only bother checking if there is at least 1 occupied slot
                if (occupiedStations[0]) {
                    if (lastUnitPosition < 0 || lastUnitPosition >= occupiedStations.Length) {						
	                    ALogger.LogWarning(string.Format("Invalid lastUnitPosition {0} at {1}", lastUnitPosition, TileCoord.ToString()));
                        return 0;
                    }

                    newUnitStation = lastUnitPosition;
                    while (occupiedStations[newUnitStation]) {
                        newUnitStation = (newUnitStation + 1) % maxUnitStations;
                        // After a full lap every station is taken, so the loop stops and
                        // lastUnitPosition is returned even though it is occupied.
                        if(newUnitStation == lastUnitPosition) {
                            ALogger.LogWarning(string.Format("All unit stations in {0} are taken!", TileCoord));
                            break;
                        }

                        if (newUnitStation < 0 || newUnitStation >= occupiedStations.Length) {
	                        ALogger.LogWarning(string.Format("Invalid newUnitPosition {0} at {1}!", newUnitStation, TileCoord.ToString()));
                            return 0;
                        }
                    }
                }
            }

            return newUnitStation;
        }

		// This method should be called any time a unit is added/removed from this location
		public void UpdateMixedUnitLayerIcon(List<AEntityCharacter> armyUnits = null, bool checkPlayerNum = false, int forPlayerNum = -1) { 
			// Passing null makes the method gather units itself into the shared TempUnitList.
			if (armyUnits == null) {
				this.GetEntitiesWithComponent<AEntityCharacter>(TempUnitList); 
				armyUnits = TempUnitList;
			}
			bool hasMultipleUnitLayers;
			bool hasMultipleUnitLayers_hasPrim;
			bool hasMultipleUnitLayers_hasSec;
			hasMultipleUnitLayers = HasMixedUnitLayers(armyUnits, out hasMultipleUnitLayers_hasPrim, out hasMultipleUnitLayers_hasSec, checkPlayerNum, forPlayerNum);
			SetMixedUnitLayerIcon(hasMultipleUnitLayers);

		}

		public bool HasMixedUnitLayers(List<AEntityCharacter> armyUnits, out bool hasPrimaryUnits, out bool hasSecondaryUnits, bool checkPlayerNum = false, int forPlayerNum = -1) { 
			hasPrimaryUnits = false; 
			hasSecondaryUnits = false;

			foreach (AEntityCharacter ch in armyUnits) {
				// With checkPlayerNum false every unit counts; with it true only units of
				// forPlayerNum count. Removed units never count, and layers other than the primary
				// and secondary ones are ignored.
				if (!checkPlayerNum || forPlayerNum == ch.PlayerNum) {
					if (ch.UnitLayer == AUIManager.Instance.PrimaryUnitLayer) {
						if (!ch.IsRemoved) { 
							hasPrimaryUnits = true; //Air layer on top
						}
					} else if (ch.UnitLayer == AUIManager.Instance.SecondaryUnitLayer) {
						if (!ch.IsRemoved) { 
							hasSecondaryUnits = true;
						}
					}
				}
			}
			return (hasPrimaryUnits && hasSecondaryUnits);
		}

		public void SetMixedUnitLayerIcon(bool hasMultipleUnitLayers) {
			if (MixedUnitLayerIcon == null) { return; }
			//Do onscreen culling here.
			int visPlayerNum = AGame.Instance.GetVisualizedPlayerNum();
			// The icon shows only when layers are mixed, the location is visible to the visualized
			// player and it is on screen.
			bool isNotCulled = GetIsVisible(visPlayerNum) && IsOnscreen;
			bool active = hasMultipleUnitLayers && isNotCulled;
			MixedUnitLayerIcon.SetActive(active);
		}

		public void UpdateUnitPositions(bool mixedUnitLayersOnly = false, bool enableIdleRefresh = false, bool ignoreTransports = false) {
			this.GetEntitiesWithComponent<AEntityCharacter>(TempUnitList);
			bool hasMultipleUnitLayers;
			bool hasPrimaryUnits;
			bool hasSecondaryUnits;
			hasMultipleUnitLayers = HasMixedUnitLayers(TempUnitList, out hasPrimaryUnits, out hasSecondaryUnits);
			SetMixedUnitLayerIcon(hasMultipleUnitLayers);

			// The icon is refreshed before this early return, so a call with mixedUnitLayersOnly
			// still updates it.
			if (mixedUnitLayersOnly && !hasMultipleUnitLayers) {
				return; //Nothing to do. Early out. 
			}

			int visPlayerNum = AGame.Instance.GetVisualizedPlayerNum();

			//Grab all ground level units at this location. 
			List<AEntityCharacter> ground_units = AObjectPoolManager.EntityCharacterListPool.Get();
			if (hasPrimaryUnits) {
				foreach (AEntityCharacter ch in TempUnitList) {
					if (ch.IsRemoved) { 
						continue; 
					} else if (ch.UnitLayer == AUIManager.Instance.PrimaryUnitLayer) { //Air layer (for now) on top
						if (ignoreTransports && ch.HasTag(AEntityCharacter.cTagWaterTransport)) { //Sea layer is secondary
							continue; 
						}						
						ch.UpdateMapSpriteVisibility(visPlayerNum);
						ground_units.Add(ch);
					}				
				}
                if (ground_units.Count > 0) {
                    this.PositionUnitsAroundCenter(ground_units, enableIdleRefresh);
                    ground_units.Clear();
				}
			}
			// This second pass takes every unit that is not on the primary layer, not only the
			// secondary layer, and positions that group separately from the first.
			if (hasSecondaryUnits) {
				foreach (AEntityCharacter ch in TempUnitList) {
					if (ch.IsRemoved) { continue; }
					if (ch.UnitLayer != AUIManager.Instance.PrimaryUnitLayer) {
					    if (ignoreTransports && ch.HasTag(AEntityCharacter.cTagWaterTransport)) { //Sea layer is secondary
						    continue; 
					    }
                        ch.UpdateMapSpriteVisibility(visPlayerNum);
						ground_units.Add(ch);
					}				
				}
                if (ground_units.Count > 0) {
                    this.PositionUnitsAroundCenter(ground_units, enableIdleRefresh);
                    ground_units.Clear();
				}
			}
			AObjectPoolManager.EntityCharacterListPool.Return(ground_units);
		}

		//This could live elsewhere
		protected void PositionUnitsAroundCenter(List<AEntityCharacter> units, bool enableIdleRefresh) {
			Vector3 hexcenter = this.transform.position;
			int formationIndex = 0;
			// Units are spread at 75 percent of the hex inner radius, and edge 3's centre at that
			// radius is passed to every team marker offset.
			float r = AMapController.Instance.GetHexInnerRadius() * 0.75f;

			var edge_center = AMapController.GetHexEdgeCenterPos(3, r);
			AEntityCharacter first = null;
			Vector3 groupfacing = Vector3.zero;

			for (int i=0; i < units.Count; ++i){
				var ag = units[i];
				// Temporary units are skipped without using up a formation index, so the remaining
				// units take consecutive stations starting at 0.
				if (ag.IsTemporaryUnit()) {
					continue;
				}

				// The group facing comes from the first unit that has a UnitFormation; units
				// handled before that unit get a zero facing.
				if (first==null && ag.UnitFormation!=null) {
					first= ag; 
					groupfacing = ag.UnitFormation.Facing;
				}

				// While the game is loading, positions are set without interpolation; air units
				// also skip it when enableIdleRefresh is true.
				bool ignoreInterpolation = AApplicationState.IsGameLoading();
				Vector3 newPos = CalculatePositionOfUnitStation(formationIndex);
				bool clearLocalOffset = false;
				if (ag.UnitLayer == AGame.cUnitLayerAir) {
					if (enableIdleRefresh) {
						ignoreInterpolation = true;
					}
					ag.UnitFormation.ClearLocalOffset(clearLocalOffset);
				}
				ag.SetUnitPositionAndFacing(formationIndex, newPos, groupfacing, ignoreInterpolation, clearLocalOffset);
				ag.SetTeamMarkerOffset( hexcenter, edge_center, formationIndex, units.Count );

                formationIndex++;
			}
		}

		public void RemoveEntity(AEntity a, bool moveToGraveyard) {
			// The removal callback runs and the anchor type is read before the entity changes
			// location, because the graveyard AddEntity below reassigns CurrentLoc.
			a.OnRemoveFromLocation(this);
			AttachAnchorType anchor_type = a.GetAttachAnchorType();

			if (moveToGraveyard) { 
				AGame.Instance.Graveyard.AddEntity(a, false);
			}
			// The entity is removed from this list after it has been handed to the graveyard, so
			// for a short time both locations list it.
			Entities.Remove(a);
			HasChanged = true;

			ClearArmyUnitCache();
			if (IsOnscreen) {
				AEntityCharacter ch = a.GetComponent<AEntityCharacter>();
				if (ch != null) {
					UpdateArmyPowerLevel(ch);
				}
			}

			// Removal from the graveyard, and removal of a pooled entity, stops here: tracking,
			// socket release, economy, socket meshes and the minimap are left untouched.
			if (this == AGame.Instance.Graveyard) {
				return;
			} else if (a.IsPooled()) {
				//If the entity is pooled, it hasn't developed a lasting bond with this location yet.
                return;
            }

			// If an entity is removed MANUALLY, but it isn't a spawn pool entity and the location has an owner, track the remove. Otherwise spawn/add tracking is handled somewhere else
			if ( PlayerNum > 0 && !AGame.Instance.IsFakeNeutralPlayer(PlayerNum) ) {
				AGame.Instance.GetPlayer(PlayerNum).AdjustEntityTrackingCount(a.TypeID, -1);
			}

			if (Sockets.ContainsKey(anchor_type)) { 
				// Only the first socket holding this entity under its anchor type is cleared.
				foreach (AEntitySocket s in Sockets[anchor_type]) {
					if (s.Entity == a) {
						s.Entity = null;
						break;
					}
				}
			}

			// Update this city's economy if a building removed
			UpdateCityEconomy(a);

			APlayer p = a.GetPlayer();
			// This check compares against the visualized player, whereas AddEntity compares
			// against AGame's CurrPlayer.
			if (p!=null && p.PlayerType == APlayerType.PT_Human && AGame.Instance.GetVisualizedPlayerNum()==p.PlayerNum) {
				UpdateCityStatus();
			}	

			DoSocketMeshPlacement();

			AMinimapPanel.Instance.SetMinimapTileAsDirty(this);

		}

		public bool CanPay(AResourceSet cost) {
			// The check works on cost.Copy() rather than on cost itself; after applying the
			// location's AGameData with factor -1, any positive total left means the location
			// cannot pay.
			AResourceSet var = cost.Copy();
			
			var.AdjustFromGameData(this.GetComponent<AGameData>(), -1.0f);
			if (var.GetTotal() > 0.0f) {
				return false;
			}
			
			return true;		
		}
		
		public void Pay(AResourceSet cost) {
			AResourceSet var = cost.Copy();
			AResourceSet fak = new AResourceSet();
			// The cost copy goes to TransferResources together with a new, empty AResourceSet as
			// the third argument.
			AGame.Instance.TransferResources(GetComponent<AGameData>(), var, fak);
			
		}
		
		public string GetDisplayName() {
			return AStringTable.Instance.GetString("UI-Misc-GenericLocDisplayName");
		}

		public List<AEntity> GetEntitiesHostileToPlayer(int hostileToPlayerNum, bool includeBuildings) {
			List<AEntity> ret = new List<AEntity>();
			List<AEntity> elist = GetEntities();
			APlayer player = AGame.Instance.GetPlayer(hostileToPlayerNum);
			foreach (AEntity e in elist) {
				if (e.GetComponent<AEntityBuilding>() == null || includeBuildings) {
					// With no player for hostileToPlayerNum the filter is skipped, so every
					// non-building entity is returned (buildings too when includeBuildings is
					// set).
					if (player == null || player.IsHostileTo(e.PlayerNum, true)) {
						ret.Add(e);
					}
				}				
			}
			return ret;			
		}

		public void GetEntitiesAdditive(List<AEntity> entList, int forPlayer) {
			// This appends without clearing entList; any negative forPlayer adds all entities
			// including null ones, while filtered adds skip nulls.
			if(forPlayer < 0) {
				entList.AddRange(Entities); //All of them
				return;
			}

			for(int i = 0;i < Entities.Count;i++) {
				AEntity ent = Entities[i];
				if (ent == null) { continue; }

				if(ent.PlayerNum == forPlayer) {
					entList.Add(ent);
				}
			}
		}

		public List<AEntity> GetEntities(int playerNum = -1) {
			List<AEntity> retval = new List<AEntity>();
			GetEntities(retval, playerNum);
			return retval;
		}
		public void GetEntities(List<AEntity> retval, int playerNum = -1) {
			// retval is cleared first; only -1 means all players, so any other negative playerNum
			// matches only entities whose PlayerNum equals it.
			retval.Clear();

			foreach (AEntity e in Entities) {
				if (playerNum == -1 || e.PlayerNum == playerNum) {
					retval.Add(e);
				}
			}
		}
		public List<AEntity> GetEntitiesOfType(string entityType, bool allowEliminatedEntities = false) {
			List<AEntity> retval = new List<AEntity>();
			GetEntitiesOfType(retval, entityType, allowEliminatedEntities);
			return retval;
		}
		public void GetEntitiesOfType(List<AEntity> retval, string entityType, bool allowEliminatedEntities = false) {
			retval.Clear();

			foreach (AEntity e in Entities) {
				// Eliminated entities are left out unless allowEliminatedEntities is set; the type
				// match is an exact string comparison.
				if (!allowEliminatedEntities && e.IsEliminated()) {
					continue;
				}
				if (e.TypeID.Equals(entityType)) {
					retval.Add(e);
				}
			}
		}
		public List<AEntity> GetEntitiesWithTag(string tagName, bool allowEliminatedEntities = false) {
			List<AEntity> retval = new List<AEntity>();
			GetEntitiesWithTag(retval, tagName, allowEliminatedEntities);
			return retval;
		}
		public void GetEntitiesWithTag(List<AEntity> retval, string tagName, bool allowEliminatedEntities = false) {
			retval.Clear();
			// The tag is sanitized once, before the loop, and each entity's HasTag is checked
			// against that sanitized form.
			string tagstr = AGame.SanitizeTag(tagName);

			foreach (AEntity e in Entities) {
				if (e == null) {
					ALogger.LogWarning("Location " + TileCoord.ToString() + " has a null entity!");
					continue;
				}
				if (!allowEliminatedEntities && e.IsEliminated()) {
					continue;
				}
				if (e.HasTag(tagstr)) {
					retval.Add(e);
				}
			}
		}
		public void ValidateAndDestroyAdjacentSubmeshes() {
            //All adjacent tiles changed since tile improvements do a 1 ring highlight and meshes tie a lot more into border shape now
            List<ALocation> adjacentLocs = GetAdjacentLocations();
            // Every adjacent location rebuilds its socket meshes, not this location itself.
            foreach(var loc in adjacentLocs) {
                loc.RebuildSocketMeshes();
            }
		}
		public List<AEntityBuilding> GetTileImprovements(List<AEntityBuilding> retval, bool includeRazed = true, bool includeOverlayBuildings = false) {
			retval.Clear();

			foreach (AEntity e in Entities) {
				AEntityBuilding building = e.GetComponent<AEntityBuilding>();
				if (building == null) {
					continue;
				}
				// A building passes if it has the tile improvement tag, or the tile overlay tag
				// when includeOverlayBuildings is set; razed ones are dropped only when
				// includeRazed is false.
				if (!building.HasTag(AEntityTile.cTagTileImprovement) && !(includeOverlayBuildings && building.HasTag(AEntityTile.cTagTileOverlay))) {
					continue;
				}
				if (!includeRazed && building.IsRazed()) {
					continue;
				}
				retval.Add(building);
			}
			return retval;
		}
		public void DestroyAllTileImprovements() {
			List<AEntityBuilding> eList = new List<AEntityBuilding>();
			GetTileImprovements(eList);
			// The adjacent socket mesh rebuild runs once per destroyed improvement, so three
			// improvements trigger three rebuild passes over the neighbours.
			foreach (AEntityBuilding e in eList) {
				e.DestroyEntity();
                ValidateAndDestroyAdjacentSubmeshes();             
            } 
		}
		public bool HasAnyTileImprovement(bool includeRazed = true) {
			foreach (AEntity e in Entities) {
				AEntityBuilding building = e.GetComponent<AEntityBuilding>();
				if (building == null) {
					continue;
				}
				// Only the tile improvement tag counts here; overlay buildings never make this
				// return true.
				if (!building.HasTag(AEntityTile.cTagTileImprovement)) {
					continue;
				}
				if (!includeRazed && building.IsRazed()) {
					continue;
				}
				return true;
			}
			return false;
		}
		public List<T> GetEntitiesWithComponent<T>() {
			List<T> retval = new List<T>();
			this.GetEntitiesWithComponent<T>(retval);
			return retval;
		}
		public void GetEntitiesWithComponent<T>(List<T> retval) {
			retval.Clear();

			// A pooled list is borrowed for the entity snapshot and returned at the end; retval is
			// cleared first, and null entities are logged and skipped.
			List<AEntity> entities = AObjectPoolManager.EntityListPool.Get();
			GetEntities(entities);

			foreach (AEntity e in entities) {
				if(e == null) {
					ALogger.LogWarningFormat("GetEntitiesWithComponent: Location " + TileCoord.ToString() + " has null (destroyed?) entity!");
					continue;
                }

				if (e.TryGetComponent(out T comp)) {
					retval.Add(comp);
				}
			}
			AObjectPoolManager.EntityListPool.Return(entities);
		}

		public bool HasCampOrNeutralTown() {
			List<AEntity> locEnts = GetEntities();
			foreach (AEntity ent in locEnts) {
				AEntityTile tile = ent.GetComponent<AEntityTile>();
				if (tile == null) {
					continue;
				}
				if (tile.IsCampOrNeutralTown()) {
					return true;
				}
			}
			return false;
		}
		public bool HasSettlement() {
			List<AEntity> locEnts = GetEntities();
			foreach (AEntity ent in locEnts) {
				AEntityTile tile = ent.GetComponent<AEntityTile>();
				if (tile == null) {
					continue;
				}
				if (tile.IsSettlement()) {
					return true;
				}
			}
			return false;
		}
		public bool HasEntityOfType(string entTypeID) {
			List<AEntity> locEnts = GetEntities();
			foreach (AEntity ent in locEnts) {
				if (ent.TypeID != entTypeID) {
					continue;
				}
				if (ent.IsEliminated()) {
					continue;
				}
				return true;
			}
			return false;
		}

		//List version! Will check if contains ANY or ALL as bool suggests
		public bool HasEntityOfType(List<string> entTypes, bool requireAll = false) {
			List<AEntity> locEnts = GetEntities();
			foreach(string entType in entTypes) {
				bool foundThisLoop = false;
				foreach (AEntity ent in locEnts) {
					if(ent.TypeID != entType) {
						continue;
                    }
					if(ent.IsEliminated()) {
						continue;
                    }

					foundThisLoop = true;
				}

				if (requireAll && !foundThisLoop) { //If we are requiring all tags, and didn't find this tag, early out
					return false;
                } else if (!requireAll && foundThisLoop) { //Found 1 requirement, early out
					return true;
                }
			}

			// Reached only when no early exit fired: true when requireAll is set with a non-empty
			// list, false otherwise, so an empty list gives false in both modes.
			return requireAll && entTypes.Count > 0;
		}
		public bool HasEntityWithTag(string tagName, bool allowEliminatedEntities = false) {
			if (GetEntitiesWithTag(tagName, allowEliminatedEntities).Count > 0) {
				return true;
			}
			return false;
		}
		public bool HasBuildingWithTag(string tagName) {
			List<AEntity> bldgs = GetBuildings();
			foreach(AEntity ent in bldgs) {
				if (ent.HasTag(tagName)) {
					return true;
				}
			}
			return false;
		}

		public AEntityCharacter GetFirstUnit(bool ignoreTransports, int unitLayer) {
			this.GetEntitiesWithComponent<AEntityCharacter>(TempUnitList);
			if (TempUnitList.Count==0) { return null; }

			for (int i=0; i<TempUnitList.Count; ++i) {
				AEntityCharacter ch = TempUnitList[i];
				// The first unit on the requested layer, or any unit for cUnitLayerAll, decides
				// the result. With ignoreTransports set, a unit that contains another returns
				// GetContainedUnit(true) instead of itself.
				if ((unitLayer == AGame.cUnitLayerAll) || (ch.UnitLayer == unitLayer)) {
					if (!ignoreTransports) {
						return TempUnitList[i];
					} else if (ch.IsContaining()){
						return ch.GetContainedUnit(true);
                    } else {
						return ch;
                    }
				}
			}

			return null;
		}

		public bool HasAnyUnits(int unitLayer) {
			// Transports are not unwrapped here, so a transport counts as a unit by itself.
			if (GetFirstUnit(false, unitLayer) == null) {
				return false;
			}
			return true;
		}

		public bool HasAnyUnits(PlayerRelationshipQuery prq, int forPlayerNum,
							bool checkLiving = false, bool checkTileDefenders = false,
							PlayerRelationshipQuery prq2 = PlayerRelationshipQuery.PRQ_Default,
							bool checkVisibility = false,
							bool removeNonCombatants = false )
		{
			APlayer player = AGame.Instance.GetPlayer(forPlayerNum);
			// An unknown player yields false; the warning is skipped for fake neutral player
			// numbers.
			if (player == null) {
				if ( !AGame.Instance.IsFakeNeutralPlayer(forPlayerNum) ) { 
					ALogger.LogWarning(string.Format("Checking has any units for invalid player {0}, prq {1} / {2}", forPlayerNum, prq.ToString(), prq2.ToString()));
				}
				return false;
			}

			int visPlayerNum = AGame.Instance.GetVisualizedPlayerNum();
			bool iAmVisPlayer = (forPlayerNum == visPlayerNum);

			for (int i=0; i<Entities.Count; ++i) { 
				AEntity ent = Entities[i];
				if (ent == null) { continue; }
				if (checkTileDefenders) {
					//Check tile defenders here, regardless of player num if checkTileDefenders is true, once PlayerCanPathThroughDefenders is false
					if (ent.HasTag(AEntityTile.cTagHasTileDefenders)) {
						if (!iAmVisPlayer) {
							return true;
						}
						if ( !Option_PlayerCanPathThroughDefenders && ent.PlayerNum != forPlayerNum ) {
							return true;
						}
					}
				}
				if (removeNonCombatants && ent.HasTag(ACombatManager.cTagNonCombatant)) {
					continue;
				}

				// Map tiles count as blocking only in defender mode, when owned by another player
				// and a settlement; otherwise a map tile still goes on to the visibility, living
				// and relationship checks.
				if (ent.HasTag(AMapController.cTagMapTile)) {
					if (checkTileDefenders) {
						AEntityTile tile = ent.GetComponent<AEntityTile>();
						if (tile.PlayerNum != forPlayerNum) {
							if (tile.IsSettlement()) {
								return true;
							}
						}
					}
				} else if (ent.HasTag(ACity.cTagBuilding)) {
					//Buildings are handled through specific "building right of passage" functions
					continue; 
				}
				// Visibility is a property of the location, not of the entity, so when it fails
				// every remaining entity is skipped; defender results above are returned before
				// this check.
				if (checkVisibility && !GetIsVisible(forPlayerNum)) {
					continue;
				}

				if (checkLiving) {
					AEntityCharacter ch = ent.GetComponent<AEntityCharacter>();
					if (ch == null || !ch.IsAlive()) {
						continue;
					}
				}
				// A unit counts once it matches the relationship queries prq and prq2 for
				// forPlayerNum.
				if ( player.CheckRelationships(ent, prq, prq2) )   {
					return true;
				}
			}

			return false;
		}

	} // end cl
	
	
}
