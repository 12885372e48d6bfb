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
	}

}
