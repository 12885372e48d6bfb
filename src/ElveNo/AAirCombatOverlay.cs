/*
 * Draws the air combat overlay on the hex map. It gathers friendly and enemy air units and records
 * each hex inside their intercept ranges, plus combat hexes from an optional move path, in
 * OverlayLocations. It then packs one tile record per map hex into a buffer that AAirOverlay
 * uploads, and draws Vectrosity arrows for rebasing, targeting and reinforcements. Building starts
 * from CreateAirOverlayForSelectedUnits or CreateAirOverlayForFilter, which set the mask and
 * selection and then call CreateAirOverlay. Hovering swaps arrow sets, SetIsEnabled shows or hides
 * the result, and ClearOverlay tears it down and may rebuild it. AAirOverlay reads colors and tile
 * data back through the static Instance.
 */
using System;
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;

namespace ElveNo
{
    public class AAirCombatOverlay : MonoBehaviour
    {
        public static AAirCombatOverlay Instance;

        /// <summary>
        /// DrawArrow lifts the middle of each arrow by up to this height. A value of 0 keeps the
        /// control points on the straight line.
        /// </summary>
        [Header("0 = Straight Line, > 0 = Arc")]
        public float LineArcHeight = 10f;

        public float LineThickness = 20f;
        public Color NeutralColor = Color.white;
        public Color FriendlyColor = Color.green;
        public Color FriendlyColor2 = Color.green;
        public Color EnemyColor = Color.red;
        public Color MixedColor = Color.yellow;
        public GameObject OverlayObjectPrefab;
        public GameObject NoAirMoveAllowedOverlayPrefab;
        public Material ArrowMaterial;
        public Texture2D ArrowCapTexture;
        public Texture2D FriendlyTexture;
        public Texture2D EnemyTexture;
        /// <summary>
        /// Records whether the current overlay came from a unit selection or from the minimap
        /// filter. ClearOverlay rebuilds from scratch only when this is None.
        /// </summary>
        protected AirOverlayCreationState CreationState;
        /// <summary>
        /// Chooses which unit layers are gathered and whether rebase and target arrows are drawn.
        /// </summary>
        protected AirCombatOverlayMask OverlayMask;

        /// <summary>
        /// Hover handling and tooltips do nothing unless both IsEnabled and IsCreated are true.
        /// </summary>
        protected bool IsEnabled;
        protected bool IsCreated;
        /// <summary>
        /// Holds the last hovered hex that was targetable, or null. Arrows are rebuilt only when
        /// this value changes.
        /// </summary>
        protected ALocation HoverLocation;

        /// <summary>
        /// Optional move path. Its combat hexes become targetable overlay entries.
        /// </summary>
        protected APathContents AirUnitPath;

        /// <summary>
        /// Arrow drawing uses only the first unit as the origin. The count is used as the army size
        /// when checking rebase capacity.
        /// </summary>
        protected List<AEntityCharacter> SelectedUnits;
        protected List<GameObject> OverlayObjects = new List<GameObject>();
        protected List<VectorLine> Arrows = new List<VectorLine>();
        protected AAirOverlay AirOverlay;
        /// <summary>
        /// One entry per hex touched by an intercept range or by a path combat hex. Border edges
        /// are computed from which hexes are keys.
        /// </summary>
        protected Dictionary<ALocation, AAirOverlayLocation> OverlayLocations = new Dictionary<ALocation, AAirOverlayLocation>();
        /// <summary>
        /// One record per map hex that has a location, in the order SetOverlayTileData walks the
        /// map. AAirOverlay uploads this list.
        /// </summary>
        protected List<AOverlayTileData> TileBufferData = new List<AOverlayTileData>();

        /// <summary>
        /// Static, so it is shared by every instance. A later Init removes the end caps registered
        /// earlier before registering them again under the same names.
        /// </summary>
        private static bool IsInitialized = false;

        protected static string cAirOverlayPrefabPath = "UI/Overlays/LocAirOverlay";
        protected static string cNoAirMoveOverlayPrefabPath = "Gameplay/NoMoveAllowedOverlay";

        public static string cFriendlyAirArrow = "FriendlyAirArrow";
        public static string cEnemyAirArrow = "EnemyAirArrow";

        private AAirArrowParams NeutralArrowParams;
        private AAirArrowParams FriendlyArrowParams;
        private AAirArrowParams FriendlyArrowParams2;
        private AAirArrowParams EnemyArrowParams;
        /// <summary>
        /// A copy of ArrowMaterial made once per component and assigned to every arrow line.
        /// </summary>
        private Material ArrowMaterialInstance;
 
        public void Awake()
        {
            // Instance is set before Init, so AAirOverlay can reach this component from the moment
            // it exists.
            Instance = this;
            Init();
        }

        private void OnDestroy()
        {
            if(AirOverlay != null)
            {
                // The buffer exists only if CreateTileData has run, which happens the first time
                // overlays are spawned.
                AirOverlay.DestroyBuffer();
            }
        }

        public void Init()
        {
            // The copy is made only once; later Init calls keep the existing instance.
            if(ArrowMaterial != null && ArrowMaterialInstance == null)
            {
                ArrowMaterialInstance = new Material(ArrowMaterial);
            }

            if(IsInitialized)
            {
                VectorLine.RemoveEndCap(cEnemyAirArrow);
                VectorLine.RemoveEndCap(cFriendlyAirArrow);
            }

            // Both caps attach the arrowhead texture at the back end and differ only in their
            // first texture.
            VectorLine.SetEndCap(cFriendlyAirArrow, EndCap.Back, new Texture2D[] { FriendlyTexture, ArrowCapTexture });
            VectorLine.SetEndCap(cEnemyAirArrow, EndCap.Back, new Texture2D[] { EnemyTexture, ArrowCapTexture });
            // The neutral set and both friendly sets share the friendly cap name, so those arrows
            // differ only by color.
            NeutralArrowParams = new AAirArrowParams(cFriendlyAirArrow, NeutralColor);
            FriendlyArrowParams = new AAirArrowParams(cFriendlyAirArrow, FriendlyColor);
            FriendlyArrowParams2 = new AAirArrowParams(cFriendlyAirArrow, FriendlyColor2);
            EnemyArrowParams = new AAirArrowParams(cEnemyAirArrow, EnemyColor);

            IsInitialized = true;
        }

        /// <summary>
        /// Fills the tooltip first, then updates the arrows. The tooltip is an empty string when
        /// the hex is null, is not in the overlay, or the overlay is not both created and enabled.
        /// </summary>
        public void DoAirOverlayLocationHover(ALocation hoveredLoc, out string overlayLocTooltip)
        {
            GetTooltipTextForLocation(hoveredLoc, out overlayLocTooltip);
            UpdateArrowsForHoveredLocation(hoveredLoc);
        }

        private bool GetTooltipTextForLocation(ALocation loc, out string overlayLocTooltip)
        {
            overlayLocTooltip = "";
            if (loc == null)
            {
                return false;
            }

            if (!IsCreated || !IsEnabled)
            {
                return false;
            }

            AAirOverlayLocation overlayLoc;
            if (OverlayLocations.TryGetValue(loc, out overlayLoc))
            {
                overlayLocTooltip = overlayLoc.GetOverlayTooltip();
                return true;
            }

            return false;
        }

        private void UpdateArrowsForHoveredLocation(ALocation hoveredLoc)
        {
            if (!IsCreated || !IsEnabled)
            {
                return;
            }

            ALocation newHoverLoc = null;
            AAirOverlayLocation overlayLoc;
            // ReferenceEquals checks for a real null reference without going through any
            // overloaded equality operator. A hex counts as hovered only if it is in the overlay
            // and marked targetable.
            if (!ReferenceEquals(hoveredLoc, null) &&
                    OverlayLocations.TryGetValue(hoveredLoc, out overlayLoc) &&
                    overlayLoc.IsTargetable)
            {
                newHoverLoc = hoveredLoc;
            }

            // Stops arrows from being destroyed and redrawn on every hover event while the
            // effective hover target stays the same.
            if (HoverLocation == newHoverLoc)
            {
                return;
            }

            // Moving onto a targetable hex replaces the rebase and target arrows with
            // reinforcement arrows for that hex. Moving off it restores the rebase and target
            // arrows.
            DestroyArrows();

            if (newHoverLoc != null)
            {
                DrawAirReinforcementArrows(newHoverLoc);
            }
            else
            {
                DrawRebaseArrows();
                DrawTargetArrows();
            }

            HoverLocation = newHoverLoc;
        }

        /// <summary>
        /// Does nothing when the requested state matches the current one, so overlays are rebuilt
        /// only on a real change.
        /// </summary>
        public void SetIsEnabled(bool isEnabled)
        {
            if (isEnabled == IsEnabled)
            {
                return;
            }

            SetOverlayEnabled(isEnabled);
            IsEnabled = isEnabled;
        }

        private void SetOverlayEnabled(bool isEnabled)
        {
            if (isEnabled)
            {
                // Enabling rebuilds the tile buffer from the current OverlayLocations. Disabling
                // only deactivates the renderer and keeps the locations.
                SpawnOverlays();
            }
            else
            {
                HideOverlayLocations();
            }

            // Arrows are toggled through their active flag, not destroyed, so they can reappear
            // without being redrawn.
            SetMovementArrowsActive(isEnabled);
        }

        private void HideOverlayLocations()
        {
            if(AirOverlay != null)
            {
                AirOverlay.SetActive(false);
            }
        }

        private void SetMovementArrowsActive(bool isActive)
        {
            for (int i = 0; i < Arrows.Count; i++)
            {
                Arrows[i].active = isActive;
            }
        }

        /// <summary>
        /// With isForDeselect, the selection, flags and CreationState are all reset. Otherwise only
        /// the visuals are cleared and the selection, path and mask are kept. Afterwards, a
        /// deselect with the minimap air overlay visible rebuilds as a filter overlay. A
        /// non-deselect clear rebuilds with the kept data when that overlay is hidden and
        /// CreationState is None.
        /// </summary>
        public void ClearOverlay(bool isForDeselect)
        {
            if (isForDeselect)
            {
                DestroyOverlay(true);
            }
            else
            {
                DestroyAirOverlays();
                DestroyArrows();
                DestroyOverlayObjects();
            }

            bool isOverlayVisible = AMapOverlayManager.Instance.IsAirOverlayVisible();

            if (isOverlayVisible && isForDeselect)
            {
                CreateAirOverlayForFilter();
            }
            else if (!isOverlayVisible && !isForDeselect && CreationState == AirOverlayCreationState.None)
            {
                CreateAirOverlay();
            }
        }

        /// <summary>
        /// SetOverlayData passes false here, so the CreationState its caller has just set survives
        /// the reset.
        /// </summary>
        private void DestroyOverlay(bool resetCreationState = true)
        {
            DestroyAirOverlays();
            DestroyArrows();
            DestroyOverlayObjects();

            SelectedUnits = null;
            IsCreated = false;
            IsEnabled = false;

            if (resetCreationState)
            {
                CreationState = AirOverlayCreationState.None;
            }
        }

        public void DestroyAirOverlays()
        {
            // Only clears the entries and hides the renderer. The AirOverlay object and its buffer
            // are kept for reuse by CreateTileData.
            OverlayLocations.Clear();
            if(AirOverlay != null)
            {
                AirOverlay.SetActive(false);
            }
        }

        public void DestroyArrows()
        {
            for (int i = 0; i < Arrows.Count; i++)
            {
                VectorLine arrow = Arrows[i];
                // VectorLine.Destroy takes a ref, so a local copy is passed; the whole list is
                // cleared afterwards.
                VectorLine.Destroy(ref arrow);
            }

            Arrows.Clear();
        }

        public void DestroyOverlayObjects()
        {
            for (int j = 0; j < OverlayObjects.Count; j++)
            {
                UnityEngine.Object.Destroy(OverlayObjects[j]);
            }

            OverlayObjects.Clear();
        }

        public void CreateAirOverlayForSelectedUnits(List<AEntityCharacter> selectedAirUnits,
            APathContents pathContents = null)
        {
            // Resets the minimap's air-overlay settings before the selection overlay replaces
            // whatever is shown.
            AMinimapPanel.Instance.ResetOverlaySettings(AMinimapFilterType.MFT_AirOverlay);
            CreationState = AirOverlayCreationState.Selection;
            // The layer constants are combined as ints and then cast. This selection mask adds
            // rebase arrows to both unit layers.
            int mask = AirCombatOverlayMask.FriendlyLayer | 
                    AirCombatOverlayMask.EnemyLayer | AirCombatOverlayMask.RebaseArrows;
            SetOverlayData((AirCombatOverlayMask)mask, selectedAirUnits, pathContents);
            CreateAirOverlay();
        }

        public void CreateAirOverlayForFilter()
        {
            // Switches to Filter and sets a mask without rebase arrows only when some creation
            // state already exists. When the state is None, CreateAirOverlay runs with the mask
            // and selection already stored.
            if (CreationState != AirOverlayCreationState.None)
            {
                CreationState = AirOverlayCreationState.Filter;
                int mask = AirCombatOverlayMask.FriendlyLayer | AirCombatOverlayMask.EnemyLayer;
                SetOverlayData((AirCombatOverlayMask)mask);
            }
            CreateAirOverlay();
        }

        /// <summary>
        /// Includes the visualized player (DR_Self) and allies, and skips neutral players. Units
        /// are found only on the tiles gathered by AddControlledCityTiles.
        /// </summary>
        public List<AEntityCharacter> GetFriendlyAirUnits()
        {
            List<AEntityCharacter> friendlyAirUnits = new List<AEntityCharacter>();
            APlayer visualizedPlayerData = AGame.Instance.GetVisualizedPlayer();
            for (int i = 0; i < AGame.Instance.Players.Count; i++)
            {
                APlayer aplayer = AGame.Instance.Players[i];
                if (aplayer.PlayerType != APlayerType.PT_Neutral)
                {
                    DiplomaticRelationship diploStatus = visualizedPlayerData.GetDiplomaticRelationship(aplayer.PlayerNum);
                    if (diploStatus == DiplomaticRelationship.DR_Self ||
                        diploStatus == DiplomaticRelationship.DR_Alliance)
                    {
                        GetAirUnitsForPlayer(aplayer, ref friendlyAirUnits);
                    }
                }
            }
            return friendlyAirUnits;
        }

        public List<AEntityCharacter> GetEnemyAirUnits()
        {
            List<AEntityCharacter> enemyAirUnits = new List<AEntityCharacter>();
            APlayer visualizedPlayerData = AGame.Instance.GetVisualizedPlayer();
            for (int i = 0; i < AGame.Instance.Players.Count; i++)
            {
                APlayer aplayer = AGame.Instance.Players[i];
                // Excludes the visualized player explicitly and keeps only players whose
                // relationship is hostile or war.
                if (!(aplayer == visualizedPlayerData) && aplayer.PlayerType != APlayerType.PT_Neutral)
                {
                    DiplomaticRelationship diploStatus = visualizedPlayerData.GetDiplomaticRelationship(aplayer.PlayerNum);
                    if (diploStatus == DiplomaticRelationship.DR_Hostile || 
                        diploStatus == DiplomaticRelationship.DR_War)
                    {
                        GetAirUnitsForPlayer(aplayer, ref enemyAirUnits);
                    }
                }
            }
            return enemyAirUnits;
        }

        public void GetAirUnitsForPlayer(APlayer player, ref List<AEntityCharacter> airUnits)
        {
            List<AEntityTile> ownedCityTiles = new List<AEntityTile>();
            // The tile list is the same set used for rebase targets: city tiles, town tiles, and,
            // for outposts, controlled tiles with air capacity.
            AddControlledCityTiles(player, ownedCityTiles);

            List<AEntityCharacter> ownedAirUnits = new List<AEntityCharacter>();
            foreach (AEntityTile tile in ownedCityTiles)
            {
                ALocation loc = tile.GetLocation(true, true);
                // The same buffer is reused for every tile, but ALocation.GetArmyUnits clears it
                // first, so each tile adds only its own air units to airUnits. The location
                // lookup uses the same flags as in DrawRebaseArrowsForUnit.
                loc.GetArmyUnits(AGame.cUnitLayerAir, ownedAirUnits, false);
                airUnits.AddRange(ownedAirUnits);
            }
        }

        private void SetOverlayData(AirCombatOverlayMask layer, List<AEntityCharacter> selectedAirUnits = null,
            APathContents pathContents = null)
        {
            // Clears the previous visuals and state but keeps CreationState. The selection and
            // path stay null when not supplied, as in the filter call.
            DestroyOverlay(false);
            SelectedUnits = selectedAirUnits;
            AirUnitPath = pathContents;

            OverlayMask = layer;
        }

        /// <summary>
        /// Unit layers are gathered before path targets. A hex inside both friendly and enemy
        /// ranges ends up as one entry holding units from both sides. A path combat hex either
        /// creates an entry with no units or flags an existing one as targetable.
        /// </summary>
        private void CreateAirOverlay()
        {
            // Clear old data
            DestroyAirOverlays();
            DestroyArrows();
            DestroyOverlayObjects();
            // Create air zone overlays
            if (OverlayMask.IsLayerOn(AirCombatOverlayMask.FriendlyLayer))
            {
                List<AEntityCharacter> airUnits = GetFriendlyAirUnits();
                AddUnitsToOverlayLocation(airUnits);
            }

            if (OverlayMask.IsLayerOn(AirCombatOverlayMask.EnemyLayer))
            {
                List<AEntityCharacter> airUnits = GetEnemyAirUnits();
                AddUnitsToOverlayLocation(airUnits);
            }

            AddTargetableLocationsToOverlay(AirUnitPath);

            if (OverlayMask.IsLayerOn(AirCombatOverlayMask.RebaseArrows))
            {
                DrawRebaseArrows();
                // With RebaseArrows on, the overlay counts as created and enabled even when no hex
                // was marked, so hover handling still runs for the arrows.
                IsCreated = true;
                IsEnabled = true;
            }

            // Overlays are spawned only when at least one hex was marked.
            if (OverlayLocations.Values != null && OverlayLocations.Values.Count > 0)
            {
                SpawnOverlays();

                // Create arrows
                if (OverlayMask.IsLayerOn(AirCombatOverlayMask.RebaseArrows))
                {
                    // Drawn after SpawnOverlays, from the IsTargetable flags collected in
                    // OverlayLocations.
                    DrawTargetArrows();
                }
                IsCreated = true;
                IsEnabled = true;
            }
        }

        private void AddUnitsToOverlayLocation(List<AEntityCharacter> airUnitsToAdd)
        {
            foreach (AEntityCharacter unit in airUnitsToAdd)
            {
                if (unit == null)
                {
                    continue;
                }
                AddUnitToOverlayLocations(unit);
            }
        }

        /// <summary>
        /// Only path hexes whose move result begins combat or air combat are used. Coordinates
        /// without a location are skipped. An existing entry is flagged rather than replaced, so
        /// its unit lists are kept.
        /// </summary>
        private void AddTargetableLocationsToOverlay(APathContents pathContents)
        {
            if(pathContents == null)
            {
                return;
            }

            foreach (APathLocContents data in pathContents.PathLocations.Values)
            {
                if (data.LocationMoveResult == MoveResult.MV_BeginCombat ||
                        data.LocationMoveResult == MoveResult.MV_BeginAirCombat)
                {
                    ALocation loc = AMapController.Instance.GetLocation(data.Coords);
                    if (loc == null)
                    {
                        continue;
                    }

                    if (!OverlayLocations.ContainsKey(loc))
                    {
                        AAirOverlayLocation overlayLoc = new AAirOverlayLocation(loc, true);
                        OverlayLocations.Add(loc, overlayLoc);
                    }
                    else
                    {
                        OverlayLocations[loc].SetIsTargetable(true);
                    }
                }
            }
        }

        private void AddUnitToOverlayLocations(AEntityCharacter airUnit)
        {
            // The intercept range is read as an int that defaults to 0. A unit with range 0 marks
            // no hexes.
            int airIntercept = airUnit.GetComponent<AGameData>()
                    .GetFloatValueAsInt(AEntityCharacter.cStatAirInterceptRange, 0);
            if (airIntercept == 0)
            {
                return;
            }

            // For example, a range of 2 marks every location returned by GetTileCoordsInArea for
            // radius 2 around the unit's hex.
            List<ATileCoord> area = AMapController.GetTileCoordsInArea(airUnit.CurrentLoc.TileCoord, airIntercept);
            foreach (ATileCoord tileCoord in area)
            {
                ALocation loc = AMapController.Instance.GetLocation(tileCoord);
                if (loc == null)
                {
                    continue;
                }

                if (!OverlayLocations.ContainsKey(loc))
                {
                    // The first unit reaching a hex creates its entry; later units are appended
                    // through AddUnit.
                    AAirOverlayLocation overlayLoc = new AAirOverlayLocation(airUnit, loc);
                    OverlayLocations.Add(loc, overlayLoc);
                }
                else
                {
                    OverlayLocations[loc].AddUnit(airUnit);
                }
            }
        }

        /// <summary>
        /// Sets bit i when neighbor i is off the map, absent from the overlay, or in a different
        /// overlay state. For example, a hex whose neighbors 0 and 3 are missing gets 0b1001 = 9. A
        /// hex in state None always gets 0.
        /// </summary>
        public int GetBorderEdges(ALocation loc, AirOverlayState overlayState)
        {
            int borderEdges = 0;
            if(overlayState == AirOverlayState.None)
            {
                return borderEdges;
            }

            for (int i = 0; i < 6; i++)
            {
                bool isBorder = false;
                ALocation adjLoc = loc.GetAdjacentLocation(i);
                if (adjLoc == null)
                {
                    isBorder = true;
                }
                else
                {
                    AAirOverlayLocation overlayLoc;
                    if(!OverlayLocations.TryGetValue(adjLoc, out overlayLoc))
                    {
                        isBorder = true;
                    }
                    else if (overlayLoc.OverlayState != overlayState)
                    {
                        isBorder = true;
                    }
                }

                if (isBorder)
                {
                    borderEdges |= (1 << i);
                }
            }
            return borderEdges;
        }

        /// <summary>
        /// Steps run in this order: the renderer is created if needed, every entry's state is
        /// computed, then borders and bounds are built from those states, and finally the renderer
        /// is positioned and shown.
        /// </summary>
        private void SpawnOverlays()
        {
            int numTilesInMap = AMapController.Instance.Width * AMapController.Instance.Height;

            CreateTileData(numTilesInMap);
            CreateOverlayLocations();
            // The bounds start at opposite infinities, so the first overlay hex sets them. With no
            // overlay hex they stay infinite.
            Vector3 minPos = Vector3.positiveInfinity;
            Vector3 maxPos = Vector3.negativeInfinity;
            SetOverlayTileData(numTilesInMap, ref minPos, ref maxPos);
            CreateOverlayRendererObject(minPos, maxPos);
        }

        /// <summary>
        /// The renderer is created only once. Its record count comes from the map size at the first
        /// call.
        /// </summary>
        private void CreateTileData(int tileCount)
        {
            if(AirOverlay != null)
            {
                return;
            }

            if (OverlayObjectPrefab == null)
            {
                OverlayObjectPrefab = Resources.Load(cAirOverlayPrefabPath) as GameObject;
            }

            AirOverlay = new AAirOverlay(OverlayObjectPrefab, tileCount, 8);
        }

        /// <summary>
        /// AAirOverlay passes this list, in this order, to the material as _OverlayColors.
        /// </summary>
        public List<Color> GetAirOverlayColors()
        {
            return new List<Color>()
            {
                FriendlyColor,
                EnemyColor,
                MixedColor,
                Color.magenta,
            };
        }

        /// <summary>
        /// Create sets each entry's OverlayState and tooltip. Entries on unrevealed hexes, entries
        /// without units, and entries with no friendly or hostile owner keep state None.
        /// </summary>
        private void CreateOverlayLocations()
        {
            int visualizedPlayerNum = AGame.Instance.GetVisualizedPlayerNum();
            foreach (AAirOverlayLocation loc in OverlayLocations.Values)
            {
                loc.Create(visualizedPlayerNum);
            }
        }

        /// <summary>
        /// Walks the map column by column: x = i / Height and y is the remainder. For example, with
        /// Height 40, i = 85 gives x = 2, y = 5. Hexes with no location add no record, and
        /// non-overlay hexes get a zero mask and state None.
        /// </summary>
        private void SetOverlayTileData(int tileCount, ref Vector3 minPos, ref Vector3 maxPos)
        {
            TileBufferData.Clear();
            for (int i = 0; i < tileCount; i++)
            {
                int x = i / AMapController.Instance.Height;
                int y = i - (x * AMapController.Instance.Height);
                ALocation loc = AMapController.Instance.GetLocation(new ATileCoord(x, y));
                if (loc == null)
                {
                    continue;
                }

                AOverlayTileData data = new AOverlayTileData(0, AirOverlayState.None);
                AAirOverlayLocation airOverlayLoc = null;
                if (OverlayLocations.TryGetValue(loc, out airOverlayLoc))
                {
                    // Borders are built here, after CreateOverlayLocations has set every entry's
                    // state, because GetBorderEdges compares the states of neighboring hexes.
                    airOverlayLoc.CreateOverlayBorders();
                    airOverlayLoc.UpdateMinAndMaxPositions(ref minPos, ref maxPos);

                    data = airOverlayLoc.OverlayTileData;
                }
                TileBufferData.Add(data);
            }

            // SetBufferData reads TileBufferData back through Instance, so the list must be
            // complete before this call.
            AirOverlay.SetBufferData();
        }

        public List<AOverlayTileData> GetOverlayTileData()
        {
            return TileBufferData;
        }

        /// <summary>
        /// The bounds are applied before the renderer is activated.
        /// </summary>
        private void CreateOverlayRendererObject(Vector3 minPos, Vector3 maxPos)
        {
            AirOverlay.SetMinAndMaxPositions(minPos, maxPos);
            AirOverlay.SetActive(true);
        }

        public void DrawInterceptArrows(APlayer player, ALocation targetLoc, bool isAttacker, AAirArrowParams arrowParams)
        {
            // With a selection, the full army of the first selected unit is passed on instead of
            // the raw selection list.
            List<AEntityCharacter> selectedUnits = SelectedUnits;

            if (SelectedUnits != null && SelectedUnits.Count > 0)
            {
                selectedUnits = SelectedUnits[0].GetArmyUnits(false, true);
            }

            List<AEntityCharacter> possibleAirReinforcements = player.GetPossibleAirReinforcements(targetLoc,
                 selectedUnits, isAttacker);
            // Each possible reinforcement gets an arrow from its own hex to the target hex.
            for (int j = 0; j < possibleAirReinforcements.Count; j++)
            {
                AEntityCharacter airUnit = possibleAirReinforcements[j];
                DrawAirArrow(airUnit, airUnit.CurrentLoc, targetLoc, arrowParams);
            }
        }

        /// <summary>
        /// Draws only for a non-empty selection that passes CanSelectionMakeMove. It adds one arrow
        /// from the first unit's hex to each targetable hex.
        /// </summary>
        private void DrawTargetArrows()
        {
            if(SelectedUnits == null)
            {
                return;
            }

            if(SelectedUnits.Count <= 0)
            {
                return;
            }

            if (!CanSelectionMakeMove(SelectedUnits))
            {
                return;
            }

            foreach (AAirOverlayLocation overlayLoc in OverlayLocations.Values)
            {
                if (overlayLoc.IsTargetable)
                {
                    DrawAirInterceptArrowsForUnit(SelectedUnits[0], overlayLoc.Location);
                }
            }
        }

        /// <summary>
        /// The selection count is passed as the army size, so capacity is checked for the whole
        /// group.
        /// </summary>
        private void DrawRebaseArrows()
        {
            if (SelectedUnits == null)
            {
                return;
            }

            if(SelectedUnits.Count <= 0)
            {
                return;
            }

            if (CanSelectionMakeMove(SelectedUnits))
            {
                DrawRebaseArrowsForUnit(SelectedUnits[0], SelectedUnits.Count);
            }
        }

        private bool CanSelectionMakeMove(List<AEntityCharacter> selectedUnits)
        {
            return AEntityCharacter.HasAllMoveableAirUnits(selectedUnits);
        }

        protected void DrawAirReinforcementArrows(ALocation hoveredLoc)
        {
            if (SelectedUnits == null)
            {
                return;
            }

            if (SelectedUnits.Count <= 0)
            {
                return;
            }

            if (CanSelectionMakeMove(SelectedUnits))
            {
                DrawAirInterceptArrowsForUnit(SelectedUnits[0], hoveredLoc, true);
            }
        }

        /// <summary>
        /// The direct arrow is always drawn. Reinforcement arrows are added only when the target
        /// hex holds a foreign army, or, with no army, a settlement tile owned by another player.
        /// </summary>
        protected void DrawAirInterceptArrowsForUnit(AEntityCharacter unit, ALocation locationToAttack, bool showReinforcements = false)
        {
            DrawAirArrow(unit, unit.CurrentLoc, locationToAttack, FriendlyArrowParams2);

            if(!showReinforcements)
            {
                return;
            }

            AEntity blockingUnit = locationToAttack.GetArmyRep(AGame.cUnitLayerAll, true, true);
            if (blockingUnit == null)
            {
                AEntityTile tile = locationToAttack.GetTile();
                if (tile.PlayerNum != unit.PlayerNum && tile.IsSettlement())
                {
                    blockingUnit = tile;
                }
            }

            if(blockingUnit == null)
            {
                return;
            }

            if (blockingUnit.PlayerNum == unit.PlayerNum)
            {
                return;
            }

            APlayer friendlyPlayer = AGame.Instance.GetPlayer(unit.PlayerNum);
            APlayer enemyPlayer = AGame.Instance.GetPlayer(blockingUnit.PlayerNum);

            // Both the attacker's and the defender's possible reinforcements are drawn, with
            // friendly and enemy colors.
            DrawInterceptArrows(friendlyPlayer, locationToAttack, true, FriendlyArrowParams);
            DrawInterceptArrows(enemyPlayer, locationToAttack, false, EnemyArrowParams);
        }

        /// <summary>
        /// Tiles without air capacity are skipped. For example, with 3 slots remaining and an army
        /// of 2, an arrow is drawn. With 1 slot remaining, a no-move marker is placed instead,
        /// unless the unit already stands on that tile.
        /// </summary>
        private void DrawRebaseArrowsForUnit(AEntityCharacter unit, int armySize = 1)
        {
            APlayer player = AGame.Instance.GetPlayer(unit.PlayerNum);

            List<AEntityTile> ownedCityTiles = new List<AEntityTile>();

            AddControlledCityTiles(player, ownedCityTiles);

            foreach(AEntityTile tile in ownedCityTiles)
            {
                if(tile.GetAirUnitCapacity() <= 0)
                {
                    continue;
                }

                int linksRemaining = tile.GetRemainingAirUnitCapacity();
                ALocation loc = tile.GetLocation(true, true);

                if(linksRemaining - armySize >= 0)
                {
                    DrawAirArrow(unit, unit.CurrentLoc, loc, NeutralArrowParams);
                }
                else if(unit.CurrentLoc != loc)
                {
                    DrawOverlayObject(loc); // Too many air units here
                }
            }
        }

        /// <summary>
        /// Adds each city tile and its town tiles. For outposts it also adds controlled tiles with
        /// air capacity that are not already listed. Null tiles are skipped.
        /// </summary>
        private void AddControlledCityTiles(APlayer controllingPlayer, List<AEntityTile> targets)
        {
            List<ACity> ownedCities = controllingPlayer.GetAllCities();
            for (int i = 0; i < ownedCities.Count; i++)
            {
                AEntityTile tile = ownedCities[i].GetTile();
                if(tile != null)
                {
                    targets.Add(tile);
                }

                AddControlledTownTiles(ownedCities[i], targets);

                if (ownedCities[i].IsOutpost())
                {
                    AddAirCapacityTiles(ownedCities[i], targets);
                }
            }
        }

        private void AddControlledTownTiles(ACity playerCity, List<AEntityTile> targets)
        {
            List<ATown> cityTowns = playerCity.GetTowns();
            for (int i = 0; i < cityTowns.Count; i++)
            {
                AEntityTile tile = cityTowns[i].GetTile();
                if (tile != null)
                {
                    targets.Add(tile);
                }
            }
        }

        private void AddAirCapacityTiles(ACity playerCity, List<AEntityTile> targets)
        {
            List<AEntityTile> controlledTiles = playerCity.GetControlledTiles("");
            for (int i = 0; i < controlledTiles.Count; i++)
            {
                AEntityTile tile = controlledTiles[i];
                if (tile.GetAirUnitCapacity() > 0 && !targets.Contains(tile))
                {
                    targets.Add(tile);
                }
            }
        }

        public void DrawOverlayObject(ALocation loc)
        {
            if (NoAirMoveAllowedOverlayPrefab == null)
            {
                NoAirMoveAllowedOverlayPrefab = Resources.Load(cNoAirMoveOverlayPrefabPath) as GameObject;
            }

            // The marker is parented to the location so it sits on that hex. It is tracked so
            // DestroyOverlayObjects can remove it.
            GameObject obj = UnityEngine.Object.Instantiate(NoAirMoveAllowedOverlayPrefab, loc.transform);
            obj.SetActive(true);
            OverlayObjects.Add(obj);
        }

        public void DrawAirArrow(AEntityCharacter unit, ALocation startLoc, ALocation destLoc, AAirArrowParams arrowParams)
        {
            // A move onto the unit's own hex gets no arrow.
            if (startLoc == destLoc)
            {
                return;
            }

            Vector3 from = startLoc.transform.position;
            Vector3 to = destLoc.transform.position;
            float vertexRadius = AMapController.Instance.GetHexVertexRadius();
            Vector3 shortestDisplacement;
            bool isShortestDisplacementWrapped = AMapController.Instance.IsShortestDisplacementWrapped(startLoc.TileCoord, destLoc.TileCoord, out shortestDisplacement);
            Vector3 shortestDirection = shortestDisplacement.normalized;

            // With a vertex radius of 1, the arrow starts 0.75 past the start hex's center and
            // stops 0.4 short of the destination center, so it leaves and lands inside the hexes.
            Vector3 fromOffset = shortestDirection * (vertexRadius * 0.75f);
            Vector3 toOffset = -shortestDirection * (vertexRadius * 0.4f);

            // When the shortest path crosses the map's wrap edge, two arrows are drawn. One runs
            // from the start past the near edge, and one runs from the mirrored point beyond the
            // far edge to the target. Suffixes -0 and -1 keep their names distinct.
            if (isShortestDisplacementWrapped)
            {
                Vector3 wrappedOnLeftCoord = from + shortestDisplacement;
                Vector3 wrappedOnRightCoord = to - shortestDisplacement;

                DrawArrow(unit, from + fromOffset, wrappedOnLeftCoord, arrowParams, "-0");
                DrawArrow(unit, wrappedOnRightCoord, to + toOffset, arrowParams, "-1");
                return;
            }

            DrawArrow(unit, from + fromOffset, to + toOffset, arrowParams);
        }

        private void DrawArrow(AEntityCharacter unit, Vector3 startPos, Vector3 endPos, AAirArrowParams arrowParams,
            string nameAppend = "")
        {
            // Five segments give six control points, 40 spline points, and a reserved capacity of
            // 800 line points.
            int lineSegments = 5;
            int splinePoints = lineSegments * 8;
            int vectorPoints = splinePoints * 20;
            float t = 1f / lineSegments;

            List<Vector3> preSplinePoints = new List<Vector3>(lineSegments + 1);
            for (int i = 0; i < lineSegments + 1; i++)
            {
                float percentLine = i * t;
                Vector3 posOnLine = Vector3.Lerp(startPos, endPos, percentLine);

                // t = (1 - 4 * (x - 0.5)^2) where 0 < x < 1
                // This will peak at 1 when x = 0.5
                float xValue = (percentLine * 2f) - 1f;
                // For example, with LineArcHeight 10, the six points p = 0, 0.2, 0.4, 0.6, 0.8, 1
                // give x = -1, -0.6, -0.2, 0.2, 0.6, 1, so the lifts are 0, 6.4, 9.6, 9.6, 6.4, 0.
                float tValue = 1 - (xValue * xValue);

                // Determine the arc height for the center point.
                // Raise world point by that amount so that line will be in the middle of the arc
                float arcHeight = Mathf.Lerp(0, LineArcHeight, tValue);
                posOnLine.y += arcHeight; // Lift the whole arc
                preSplinePoints.Add(posOnLine);
            }

            VectorLine line = new VectorLine(
                            string.Format("AirArrow-{0}{1}", unit.TypeID, nameAppend),
                            new List<Vector3>(vectorPoints),
                            LineThickness,
                            LineType.Continuous,
                            Joins.Weld);
            // Builds an open spline through the lifted control points. drawEnd limits drawing to
            // the spline's points.
            line.MakeSpline(preSplinePoints.ToArray(), splinePoints, false);
            line.drawEnd = splinePoints;

            if (ArrowMaterialInstance != null)
            {
                line.material = ArrowMaterialInstance;
            }
            // Every arrow uses the same body texture; arrows differ by color and end cap.
            line.texture = FriendlyTexture;
            line.color = arrowParams.ArrowColor;
            line.active = true;
            line.endCap = arrowParams.Name;
            // Draw3DAuto keeps the line drawn in 3D automatically until it is destroyed.
            line.Draw3DAuto();

            // Tracked so DestroyArrows and SetMovementArrowsActive can reach the line.
            Arrows.Add(line);
        }
    }
}
