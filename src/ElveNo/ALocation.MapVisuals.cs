/*
 * Builds and maintains the map visuals of one hex location: the hex grid outline, roads and their
 * tracker entries, river edges and segments, shared mountain range prefabs, edge terrain
 * transitions and corner transition meshes, plus onscreen toggling of units and overlays. Hex grid
 * methods share the HexGridLine and HexGridLineColors fields and create the line lazily, only
 * while the grid is shown and the location is onscreen. Mountain ranges are built once per
 * contiguous mountain group, and each prefab is shared by up to three locations. Onscreen changes
 * go through SetIsOnscreen, which then refreshes water, units, transition meshes, overlays and the
 * grid.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vectrosity;

namespace ElveNo
{
    public partial class ALocation : MonoBehaviour, IToolTipText, IGameEventTargetable, IPhaseUpdater, ISelectable
    {
        #region All the Hex Grid Stuff
        /// <summary>
        /// The grid points are built in local space, so the line is placed by a matrix whose
        /// translation column is this location's position. Pass false when a Draw3D call follows
        /// anyway, as CreateHexGridLines does.
        /// </summary>
        public void SetHexGridDrawTransform(bool needsRedraw = true)
        {
            if (HexGridLine == null) return;

            Matrix4x4 mat = Matrix4x4.identity;
            mat.SetColumn(3, transform.position);

            HexGridLine.matrix = mat;

            if (needsRedraw)
                HexGridLine.Draw3D();
        }

        /// <summary>
        /// With checkVisibility true and a line already built for a revealed-adjacent location, the
        /// line is only redrawn. Otherwise the line is created if missing, and its active state
        /// follows reveal adjacency and onscreen state.
        /// </summary>
        public void UpdateHexGrid(bool checkVisibility)
        {
            //for now have it go off visibility to the visualized player
            if (!AMapController.ShowingHexGrid) return;

            if (!IsOnscreen) return;

            APlayer visPlayer = AGame.Instance.GetVisualizedPlayer();
            if (visPlayer == null) return;

            int visPlayerID = visPlayer.PlayerNum;
            bool isRevealedAdjacent = GetIsRevealedAdjacent(visPlayerID);

            //if it's already been created
            if (checkVisibility)
            {
                // A line that exists but is not revealed-adjacent falls through, so its active
                // flag below is switched off.
                if (isRevealedAdjacent && HexGridLine != null)
                {
                    HexGridLine.Draw3D();
                    return;
                }
            }

            // Does nothing when HexGridLine already exists, so the code below only updates the
            // active state in that case.
            CreateHexGridLines();

            if (HexGridLine != null)
                HexGridLine.active = isRevealedAdjacent && IsOnscreen;
        }

        //Just creates the vecline
        private void CreateHexGridLines()
        {
            // Returns at once when a line exists, so a line is built at most once until something
            // clears HexGridLine.
            if (HexGridLine != null) return;
            if (!AMapController.ShowingHexGrid) return;

            string objName = String.Format("HexGridLine,{0}", ID);
            // Local-space points; SetHexGridDrawTransform moves them to this location.
            List<Vector3> points = GetHexGridLinePoints(false);
            float thickness = AMapController.HexGridLineWidth;

            HexGridLine = new VectorLine(objName, points, thickness, LineType.Continuous, Joins.None);
            HexGridLine.layer = LayerMask.NameToLayer("TransparentFX");
            SetHexGridDrawTransform(false);
            HexGridLine.Draw3D();
            // The line mesh neither casts nor receives shadows.
            MeshRenderer meshRen = HexGridLine.rectTransform.GetComponent<MeshRenderer>();
            meshRen.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRen.receiveShadows = false;

            // Colors are filled on first creation so SetColors always gets one color per segment.
            if (HexGridLineColors == null)
                ResetHexGrid();

            HexGridLine.SetColors(HexGridLineColors);
        }

        /// <summary>
        /// Four consecutive hex vertices give three continuous segments, which is why
        /// SetHexGridColor stores three colors. World positions also set every point to the grid
        /// line height; local positions keep height 0.
        /// </summary>
        private List<Vector3> GetHexGridLinePoints(bool isWorldPos)
        {
            Vector3 topBase = Vector3.zero;
            if (isWorldPos)
                topBase = transform.position;

            List<Vector3> lineTemplate = new List<Vector3>();

            // One radius for all vertices; vertex i is read from the controller for indices 0
            // through 3.
            float vertexRadius = AMapController.Instance.GetHexVertexRadius();
            for (int i = 0; i < 4; i++)
            {
                Vector3 point = AMapController.GetHexVertex(i, vertexRadius, 0f);
                point = topBase + point;
                if (isWorldPos)
                    point.y = AMapController.Instance.GridLineHeight;
                lineTemplate.Add(point);
            }

            return lineTemplate;
        }

        /// <summary>
        /// Restores the default look: black with the controller's grid alpha on all three segments,
        /// and the default width when the line exists.
        /// </summary>
        public void ResetHexGrid()
        {
            Color lineColor = Color.black;
            lineColor.a = AMapController.HexGridLineAlpha;
            SetHexGridColor(lineColor);

            if (HexGridLine != null)
                HexGridLine.SetWidth(AMapController.HexGridLineWidth);
        }

        /// <summary>
        /// The color list is kept even while no line exists, so CreateHexGridLines can apply it
        /// later.
        /// </summary>
        public void SetHexGridColor(Color lineColor)
        {
            if (HexGridLineColors == null)
                HexGridLineColors = new List<Color32>();

            HexGridLineColors.Clear();

            for (int i = 0; i < 3; i++)
                HexGridLineColors.Add(lineColor);

            if (HexGridLine == null) return;
            HexGridLine.SetColors(HexGridLineColors);
        }

        /// <summary>
        /// edgeDir is used straight as a segment index, so only 0, 1 and 2 are accepted. For
        /// example, edgeDir 4 logs a warning and changes nothing. When no line exists, one is built
        /// first without the visibility shortcut.
        /// </summary>
        public void SetHexGridEdgeColor(int edgeDir, Color lineColor)
        {
            if (HexGridLine == null)
            {
                UpdateHexGrid(false);
                if (HexGridLine == null) return;
            }

            int colorIndex = edgeDir;
            // The range check also relies on HexGridLineColors being filled when the line was
            // created.
            if (colorIndex < 0 || colorIndex >= HexGridLineColors.Count)
            {
                ALogger.LogWarningFormat("invalid color index {0}, colorIndex", colorIndex);
                return;
            }

            HexGridLineColors[colorIndex] = lineColor;
            HexGridLine.SetColors(HexGridLineColors);
        }

        public void ShowHexGridLines(bool v)
        {
            // Hiding clears the line and resets the stored colors, so a later show starts from
            // default colors.
            if (!v)
            {
                //Don't store the reference
                ClearHexGridLines();
                ResetHexGrid();
                return;
            }

            // Colors are reset before the line is created, so the new line picks up the defaults.
            ResetHexGrid();
            UpdateHexGrid(true);
        }
        #endregion

        #region Roads, bridges, and rivers
        /// <summary>
        /// Forces the road visuals to be built, the same as UpdateRoads(true).
        /// </summary>
        public void CreateRoads()
        {
            Roads.UpdateRoads(true);
        }

        public void UpdateRoads(bool forceCreate)
        {
            Roads.UpdateRoads(forceCreate);
        }

        public bool HasRoadOnDir(int roadDir)
        {
            return Roads.HasRoadOnDir(roadDir);
        }

        /// <summary>
        /// The road direction is always added. A tracker entry, holding the direction and hash
        /// codes of both anchor coordinates, is added only when both anchors are valid.
        /// </summary>
        public void AddRoadOnDir(int roadDir, ATileCoord anchor1, ATileCoord anchor2)
        {
            Roads.AddRoadOnDir(roadDir);

            if (anchor1.IsValid() && anchor2.IsValid())
            {
                ARoadTrackerEntry entry = new ARoadTrackerEntry();
                entry.Dir = roadDir;
                entry.AnchorHash1 = anchor1.GetHashCode();
                entry.AnchorHash2 = anchor2.GetHashCode();

                RoadTrackers.Add(entry);
            }
        }

        public void RemoveRoadOnDir(int roadDir)
        {
            Roads.RemoveRoadOnDir(roadDir);
        }

        public bool HasAnyRoad()
        {
            return Roads.HasAnyRoad();
        }

        /// <summary>
        /// GetDeltaDirection yields -1 for a coordinate that is not a neighbor, which counts as no
        /// road.
        /// </summary>
        public bool HasRoadTo(ATileCoord tc)
        {
            int delta = AMapController.GetDeltaDirection(TileCoord, tc);

            if (delta == -1)
                return false;

            return HasRoadOnDir(delta);
        }

        public void ClearBridgeOnEdge(int edgeIndex)
        {
            Roads.ClearBridgeOnEdge(edgeIndex);
        }

        public void AddBridgeObjectToEdge(int edgeIndex, GameObject bridgeObj)
        {
            Roads.AddBridgeObjectToEdge(edgeIndex, bridgeObj);
        }

        /// <summary>
        /// A road direction stays only while at least one tracker entry for it is still valid when
        /// excludeEnt is left out. Invalid entries are dropped, and any direction with a road but
        /// no valid entry loses its road. A road added without valid anchors has no entry, so the
        /// next validation removes it. Road visuals are rebuilt only when a road was removed.
        /// </summary>
        public void ValidateRoadTrackers(AEntity excludeEnt)
        {
            List<ARoadTrackerEntry> removed = null;
            // One flag per hex direction, 0 through 5; entry.Dir indexes it directly.
            bool[] foundDirs = new bool[6];
            for (int i = 0; i < 6; i++)
                foundDirs[i] = false;

            foreach (ARoadTrackerEntry entry in RoadTrackers)
            {
                if (entry.IsValid(excludeEnt))
                {
                    foundDirs[entry.Dir] = true;
                }
                else
                {
                    if (removed == null)
                        removed = new List<ARoadTrackerEntry>();
                    removed.Add(entry);
                } 
            }

            bool updated = false;
            for (int i = 0; i < 6; i++)
            {
                if (!foundDirs[i] && HasRoadOnDir(i))
                {
                    RemoveRoadOnDir(i);
                    updated = true;
                }
            }

            // Removal is done after the loop because RoadTrackers cannot change while it is
            // enumerated.
            if (removed != null)
            {
                foreach (ARoadTrackerEntry entry in removed)
                    RoadTrackers.Remove(entry);
            }

            if(updated)
                UpdateRoads(true);
        }

        /// <summary>
        /// Several prefabs can be stored per edge; the first one for an edge creates its list.
        /// </summary>
        public void AddRiverSegmentPrefab(int edgeIndex, GameObject prefab)
        {
            if (RiverSegments.ContainsKey(edgeIndex))
            {
                RiverSegments[edgeIndex].Add(prefab);
            }
            else
            {
                List<GameObject> objs = new List<GameObject>();
                objs.Add(prefab);

                RiverSegments.Add(edgeIndex, objs);
            }
        }

        /// <summary>
        /// Runs only when the terrain uses river segments and this edge has no stored list yet. The
        /// segment is turned along the edge and placed at its start vertex for clockwise flow, or
        /// turned backwards and placed at the end vertex for counterclockwise flow.
        /// </summary>
        public void CreateRiverSegment(int edgeIndex, bool clockwiseFlow)
        {
            if (!AMeshTerrain.Instance.UseRiverSegments) return;

            if (RiverSegments.ContainsKey(edgeIndex) &&
                RiverSegments[edgeIndex] != null) return;

            AEdgeVector3 vecOnHex = AMapController.Instance.CreateEdgeVector(this, edgeIndex, 1f, true);

            // The y component is zeroed before normalizing so the segment faces along the ground.
            Vector3 direction = vecOnHex.v2 - vecOnHex.v1;
            direction.y = 0;
            direction.Normalize();

            GameObject riverSegment = Instantiate(Resources.Load("Terrain/Prefabs/RiverMeshTest_Corner")) as GameObject;

            riverSegment.transform.forward = direction;
            Vector3 position = vecOnHex.v1;

            if (!clockwiseFlow)
            {
                position = vecOnHex.v2;
                riverSegment.transform.forward = -direction;
            }

            // Every segment sits at the terrain's fixed river height, whatever the vertex height.
            position.y = AMeshTerrain.Instance.cRiverSegmentWorldHeight;
            riverSegment.transform.position = position;

            // After placement, the segment's component carves holes for colliders; a missing
            // component only logs a warning.
            ACarveHolesForColliders carveHolesForColl = riverSegment.GetComponent<ACarveHolesForColliders>();

            if (carveHolesForColl == null)
            {
                ALogger.LogWarning("River Mesh does not have ACarveHolesForColliders component");
                return;
            }

            carveHolesForColl.CutHolesForColliders();
        }

        /// <summary>
        /// SafeInit runs first so EdgeInfo holds an entry for edgeDir before the river data is
        /// written. The visuals are rebuilt afterwards to show the new river edge.
        /// </summary>
        public void CreateRiverEdge(int edgeDir, bool isFlowClockwise, int riverVariant)
        {
            GetAdjacentLocation(edgeDir);

            SafeInit();

            EdgeInfo[edgeDir].HasRiver = true;
            EdgeInfo[edgeDir].RiverWinding = isFlowClockwise;
            EdgeInfo[edgeDir].RiverVariant = riverVariant;

            RebuildVisuals(false, false);
        }

        public bool HasAnyRiverEdges()
        {
            // An empty EdgeInfo means edge data was never set up, which counts as no rivers.
            if (EdgeInfo.Count == 0) return false;

            for (int dir = 0; dir < 6; dir++)
            {
                if (EdgeInfo[dir].HasRiver)
                    return true;
            }

            return false;
        }

        public bool HasRiverEdge(int dir)
        {
            // Negative directions, such as a -1 from a direction lookup, count as no river.
            if (dir < 0) return false;
            if (EdgeInfo.Count == 0) return false;

            return EdgeInfo[dir].HasRiver;
        }

        /// <summary>
        /// Only coastal water can be an outlet. It is one when, on the clockwise check, a corner on
        /// any of its six directions touches a river edge.
        /// </summary>
        public bool HasRiverOutlet()
        {
            if (!IsCoastalWater()) return false;
            
            for (int dir = 0; dir < 6; dir++)
            {
                if (CornerTouchesAnyRiver(dir, true))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The map controller gives two candidate edges at this corner: dir1 on this location and
        /// dir2 on the location at tc2. A river on either edge counts; a missing location at tc2
        /// means only dir1 was checked.
        /// </summary>
        public bool CornerTouchesAnyRiver(int dir, bool isClockwiseCheck)
        {
            ATileCoord tc1, tc2;
            int dir1, dir2;
            AMapController.Instance.GetPossibleEdgeMoves(TileCoord, dir, isClockwiseCheck, out tc1, out tc2, out dir1, out dir2);

            if (HasRiverEdge(dir1))
                return true;

            ALocation rightLoc = AMapController.Instance.GetLocation(tc2);
            if (rightLoc == null)
                return false;

            if (rightLoc.HasRiverEdge(dir2))
                return true;

            return false;
        }
        #endregion

        #region Mountain ranges
        /// <summary>
        /// Runs for mountains, and for locations that still hold a range after their terrain
        /// changed, so the old prefab is removed. The range is then created only if the location is
        /// a mountain.
        /// </summary>
        public void RebuildMountainRange()
        {
            if (TerrainType != "TT_MOUNTAIN" && MountainRange == null)
                return;

            ClearMountainRange();
            CreateMountainRange();
        }

        /// <summary>
        /// Ranges are shared by up to three locations, so the reference is cleared on every
        /// contiguous mountain location. Each distinct prefab is destroyed once.
        /// </summary>
        public void ClearMountainRange()
        {
            if (MountainRange == null && TerrainType != "TT_MOUNTAIN") return;

            List<GameObject> markedForDestroy = new List<GameObject>();
            foreach (ALocation loc in AMapController.Instance.GetContiguousLocationsOfTerrainType(this, "TT_MOUNTAIN", false))
            {
                GameObject mRange = loc.MountainRange;
                loc.MountainRange = null;
                if (mRange != null && !markedForDestroy.Contains(mRange))
                    markedForDestroy.Add(mRange);
            }

            for (int i = 0; i < markedForDestroy.Count; i++)
                Destroy(markedForDestroy[i]);
        }

        /// <summary>
        /// Reorders the list in place to ascending X, with ties broken by ascending Y. Every pass
        /// swaps neighboring pairs that are out of order down to index 0, so each new element
        /// settles at its sorted place.
        /// </summary>
        public void SortLocations(List<ALocation> locs)
        {
            for(int i = 1; i < locs.Count; i++)
            {
                for(int j = i; j > 0; j--)
                {
                    ALocation right = locs[j];
                    ALocation left = locs[j - 1];

                    ATileCoord rightTC = right.TileCoord;
                    ATileCoord leftTC = left.TileCoord;

                    if (rightTC.X < leftTC.X)
                    {
                        locs[j] = left;
                        locs[j - 1] = right;
                    }
                    else if (rightTC.X == leftTC.X && rightTC.Y < leftTC.Y)
                    {
                        locs[j] = left;
                        locs[j - 1] = right;
                    }
                }
            }
        }

        /// <summary>
        /// Sorting makes the random picks below depend only on the set of locations, not on the
        /// order the contiguous search returned. Each CreateMountainRangeMesh call removes at least
        /// one location until the list is empty, so the loop ends.
        /// </summary>
        public void CreateMountainRange()
        {
            if (TerrainType != "TT_MOUNTAIN") return;
            if (MountainRange != null) return;

            List<ALocation> allMountainLocations = AMapController.Instance.GetContiguousLocationsOfTerrainType(this, "TT_MOUNTAIN", true);
            SortLocations(allMountainLocations); //Sort mountains by ascending coordinate

            while(allMountainLocations.Count > 0)
                CreateMountainRangeMesh(allMountainLocations);
        }

        /// <summary>
        /// The pick is deterministic. The coordinate sums are mixed by XORs, a cube and shifts in
        /// default unchecked int arithmetic, so overflow wraps instead of throwing. The same set of
        /// locations always yields the same index and variant. Mathf.Abs keeps the index within 0
        /// to Count-1; with one location it is always 0.
        /// </summary>
        public ALocation GetRandomMountainRangeLocation(List<ALocation> mountainRangeLocs, out int variantIndex)
        {
            int sumX = 0;
            int sumY = 0;
            foreach (ALocation loc in mountainRangeLocs)
            {
                ATileCoord tC = loc.TileCoord;
                sumX += tC.X;
                sumY += tC.Y;
            }

            const int amp = 4532;
            int seed = (sumX + sumY);
            seed = (seed ^ (amp * sumX));
            seed = (seed ^ (7391 * sumY));
            seed = (seed * seed * seed * 1043);
            seed = ((seed >> 13) ^ seed);

            int index = Mathf.Abs(seed % mountainRangeLocs.Count); //returns indices from the list given to us
            variantIndex = seed % AMeshTerrain.Instance.MountainRangeVariations; //decides which of the prefab variations is used

            return mountainRangeLocs[index];
        }

        //skips locations holding a landmark tile
        private ALocation GetMountainRangeLocation(List<ALocation> mountainRangeLocs, out int variantIndex)
        {
            // Each candidate is removed from the list whether or not it is accepted, so a
            // landmark-tagged location is never tried twice. When the list runs out, the result is
            // null with variant -1.
            while(mountainRangeLocs.Count != 0)
            {
                ALocation loc = GetRandomMountainRangeLocation(mountainRangeLocs, out variantIndex);
                mountainRangeLocs.Remove(loc);
                AEntityTile tile = loc.GetTile();
                if (tile == null)
                    return loc;

                if (!tile.HasTag(ALandmarkManager.cTagLandmark))
                    return loc;
            }

            variantIndex = -1;
            return null;
        }

        /// <summary>
        /// Consumes locations from locsInMountainRange. The main mountain is picked first, then
        /// unassigned mountain neighbors are added up to a total of min(neighbor count + 1, 3). For
        /// example, four mountain neighbors give a cap of 3: the main mountain plus two neighbors.
        /// </summary>
        public void CreateMountainRangeMesh(List<ALocation> locsInMountainRange)
        {
            List<ALocation> chosenMountainRange = new List<ALocation>();

            ALocation mainMountain;
            int mainVariantIndex;
            mainMountain = GetMountainRangeLocation(locsInMountainRange, out mainVariantIndex); //This removes a location from locsInMountainRange

            if (mainMountain == null) return;

            chosenMountainRange.Add(mainMountain);

            //The number of additional mountain locations is determined by how many adjacent, contiguous mountains there are.
            List<ALocation> cLocs = mainMountain.GetAdjacentLocationsWithTerrainType("TT_MOUNTAIN");
            // The name says "additional", but this is compared with chosenMountainRange.Count,
            // which already holds the main mountain.
            int numAdditionalMountains = Mathf.Min(cLocs.Count + 1, 3);

            while(cLocs.Count > 0)
            {
                if (chosenMountainRange.Count >= numAdditionalMountains) break;

                ALocation nextLoc; //We don't actually care about variants from subloc spawns
                int variant;
                nextLoc = GetMountainRangeLocation(cLocs, out variant); //this removes from cLocs

                if (nextLoc == null) //end of list
                    break;

                // A neighbor already used in another range, or outside this group, is dropped from
                // the candidates without being added.
                if (locsInMountainRange.Contains(nextLoc))
                {
                    chosenMountainRange.Add(nextLoc);
                    locsInMountainRange.Remove(nextLoc);
                }
            }

            // Only the main mountain's variant is used; the main mountain stays at index 0 for
            // placement.
            SpawnMountainRange(chosenMountainRange, mainVariantIndex);
        }

        /// <summary>
        /// Variant 0 uses the base prefab name; for example, variant 2 appends "_Var2". One
        /// instance is created and stored on every location of the range.
        /// </summary>
        public void SpawnMountainRange(List<ALocation> mountainRangeLocs, int mountainVariantIndex)
        {
            string variationAppend = "";
            if (mountainVariantIndex > 0)
                variationAppend = "_Var" + mountainVariantIndex;

            int topDir;
            string append = GetMountainRangePrefabAppend(mountainRangeLocs, out topDir);

            GameObject mountainRange = InstantiateMountainPrefab(mountainRangeLocs[0], append, variationAppend, topDir);

            foreach (ALocation l in mountainRangeLocs)
            {
                l.MountainRange = mountainRange;
            }
        }

        /// <summary>
        /// One location gives "Single" with no direction; two give "Double" facing from the first
        /// to the second. For three, the difference between the directions from the main mountain
        /// to the other two picks the shape: 1 or 5 is "Triple", 2 or 4 "Triple_Offset", 3
        /// "Triple_Straight".
        /// </summary>
        public string GetMountainRangePrefabAppend(List<ALocation> mountainRangeLocs, out int topDir)
        {
            topDir = -1;
            if (mountainRangeLocs.Count == 1)
            {
                return "Single";
            }
            else if (mountainRangeLocs.Count == 2)
            {
                topDir = AMapController.GetDeltaDirection(mountainRangeLocs[0].TileCoord, mountainRangeLocs[1].TileCoord);
                return "Double";
            }

            int dir01 = AMapController.GetDeltaDirection(mountainRangeLocs[0].TileCoord, mountainRangeLocs[1].TileCoord);
            int dir02 = AMapController.GetDeltaDirection(mountainRangeLocs[0].TileCoord, mountainRangeLocs[2].TileCoord);
            int diff = Mathf.Abs(dir01 - dir02);

            // The facing is the lower direction of the pair, or the higher one when the pair wraps
            // past 5. For example, directions 5 and 0 give diff 5, so topDir is 5; directions 1
            // and 3 give diff 2, so topDir is 1. Opposite directions keep dir01.
            topDir = dir01;
            if (diff > 3)
                topDir = Mathf.Max(dir01, dir02);
            else if (diff < 3)
                topDir = Mathf.Min(dir01, dir02);

            if (diff == 1 || diff == 5)
                return "Triple";
            if (diff == 2 || diff == 4)
                return "Triple_Offset";

            return "Triple_Straight";
        }

        //returns the instantiated prefab
        public GameObject InstantiateMountainPrefab(ALocation startLoc, string prefabAppend, string variationAppend, int mountainDir)
        {
            string mountainPath = string.Format("Entities/Environment/Mountains/Mountain_Revamp/Mountain_{0}{1}", prefabAppend, variationAppend);
            UnityEngine.Object mountainPrefab = Resources.Load(mountainPath);

            if (mountainPrefab == null)
            {
                ALogger.LogWarningFormat("Could not find mountain prefab at path: {0}", mountainPath);
                return null;
            }

            GameObject mountainInstance = Instantiate(mountainPrefab) as GameObject;
            if (mountainDir != -1)
            {
                mountainInstance.transform.forward = AMeshTerrain.AdjacentDirectionTable[mountainDir];
            }

            Vector3 newPos = startLoc.transform.position;
            newPos.y = AMeshTerrain.Instance.cMountainMeshHeight;
            mountainInstance.transform.position = newPos;
            mountainInstance.transform.SetParent(startLoc.transform, true);

            return mountainInstance;
        }
        #endregion

        #region Transition and Edge System
        public ALocation GetAdjacentLocation(int dir)
        {
            ATileCoord adjTC = AMapController.GetTileCoordInDirection(TileCoord, dir);
            return AMapController.Instance.GetLocation(adjTC);
        }

        public bool EdgeCornerTouchesTag(int cornerEdge, string checkTag)
        {
            return AMapController.Instance.EdgeCornerTouchesTag(TileCoord, cornerEdge, checkTag);
        }

        /// <summary>
        /// The steps run in this order: clear forces CreateCachedEdgeTransitionValues to rebuild
        /// every slot, and matrices can only update on the rebuilt transitions.
        /// </summary>
        public void RebuildCachedEdgeTransitionValues()
        {
            ClearCachedEdgeTransitionValues();
            CreateCachedEdgeTransitionValues();
            UpdateCachedEdgeTransitionMatrices();
        }

        /// <summary>
        /// Destroys each slot's spline edge and empties all six slots. With forAdjLocs set, each
        /// neighbor is cleared too; that call uses the default false, so clearing spreads only one
        /// step.
        /// </summary>
        public void ClearCachedEdgeTransitionValues(bool forAdjLocs = false)
        {
            CreateEdgeTransitions = true;

            for(int i = 0; i < 6; i++)
            {
                AEdgeTransition edgeTrans = EdgeTransitions[i];
                if (edgeTrans != null)
                {
                    edgeTrans.DestroySplineEdge();
                    EdgeTransitions[i] = null;
                }

                if (forAdjLocs)
                {
                    ALocation adjLoc = GetAdjacentLocation(i);
                    if (adjLoc != null)
                        adjLoc.ClearCachedEdgeTransitionValues();
                }
            }
        }

        /// <summary>
        /// Runs only after a clear has set CreateEdgeTransitions, then resets the flag, so repeated
        /// calls cost nothing. Slots already filled, for example by sharing in
        /// CreateEdgeTransition, are kept.
        /// </summary>
        public void CreateCachedEdgeTransitionValues()
        {
            if (!CreateEdgeTransitions)
                return;

            for (int i = 0; i < 6; i++)
            {
                if (EdgeTransitions[i] == null)
                {
                    ALocation adjLoc = GetAdjacentLocation(i);

                    if (adjLoc == null)
                        EdgeTransitions[i] = new AEdgeTransition(this, null, i);
                    else
                        CreateEdgeTransition(adjLoc, i);
                }
            }

            CreateEdgeTransitions = false;
        }

        /// <summary>
        /// Looks up the terrain transition from this type to the neighbor's type and wraps it for
        /// this edge.
        /// </summary>
        public void CreateEdgeTransition(ALocation adjLoc, int edgeDir)
        {
            ATerrainType tType = GetTerrainType();
            ATerrainType adjType = adjLoc.GetTerrainType();

            ATerrainTransition transition = tType.GetTransitionTo(adjType.ID, true, false, false); 

            AEdgeTransition edgeTransition = new AEdgeTransition(this, transition, edgeDir);
            EdgeTransitions[edgeDir] = edgeTransition;

            if (edgeTransition == null) return;
            // Only the location that owns the transition copies it to the slots facing the other
            // locations on the edge, so they share one object instead of building their own.
            if (edgeTransition.TransitionLocation != this) return;
            //Since the other locations on the edge have the same transition, might as well set it

            foreach (ALocation l in edgeTransition.EdgeLocations)
            {
                int dir = AMapController.GetDeltaDirection(TileCoord, l.TileCoord);
                EdgeTransitions[dir] = edgeTransition;
            }
        }

        public void UpdateCachedEdgeTransitionMatrices()
        {
            for(int i = 0; i < 6; i++)
            {
                AEdgeTransition edgeTrans = EdgeTransitions[i];
                if(edgeTrans != null)
                {
                    edgeTrans.UpdateWorldToLocalMatrix();
                }
            }
        }

        /// <summary>
        /// Builds the transitions lazily on first use; pass false to skip the matrix refresh when
        /// it was already done.
        /// </summary>
        public AEdgeTransition GetOrCreateCachedEdgeTransitionValues(int edge, bool updateMatrices = true)
        {
            CreateCachedEdgeTransitionValues();

            if (updateMatrices)
                UpdateCachedEdgeTransitionMatrices();

            return EdgeTransitions[edge];
        }

        /// <summary>
        /// Uses the transition from the neighbor's type to this type, and only its first mesh
        /// variation. Returns 0 when no such transition or variation list exists.
        /// </summary>
        public float GetTransitionCoastalOffset(int edgeIndex)
        {
            ATerrainType thisType = GetTerrainType();
            ATerrainType adjType = GetAdjacentLocation(edgeIndex).GetTerrainType();
            
            ATerrainTransition transition = adjType.GetTransitionTo(thisType.ID, false, false, true);
            if (transition != null && transition.MeshVariations != null)
                return transition.MeshVariations[0].CoastalOffset;

            return 0f;
        }
        #endregion

        #region Army Units
        /// <summary>
        /// Sets the split deselect flag on every character here and, unless turned off, sets
        /// selection to the opposite of that flag. The army cache is cleared on the first
        /// character's current location, which can differ from this one; that case is logged. With
        /// no characters, a warning is logged and nothing is cleared.
        /// </summary>
        public void SetArmySplitDeselectAll(bool deselectStatus, bool alsoSetIsSelectedToBeInverse = true)
        {
            List<AEntityCharacter> entList = this.GetEntitiesWithComponent<AEntityCharacter>();
            ALocation actualArmyLoc = null;
            foreach(AEntityCharacter e in entList)
            {
                if(actualArmyLoc == null)
                {
                    actualArmyLoc = e.CurrentLoc;
                }

                e.SetStackSplitDeselectFlagStatus(deselectStatus);

                if (alsoSetIsSelectedToBeInverse)
                    e.GetComponent<ASelectable>().IsSelected = !deselectStatus;
            }

            if (actualArmyLoc == null)
            {
                ALogger.LogWarning(string.Format("SetArmySplitDeselectAll - no army Loc found for {0} units, is this is an actual problem?", entList.Count));
                return;
            }

            if(actualArmyLoc != this)
            {
                ALogger.LogWarning(string.Format("ArmyLoc {0} is different than self location {1}, tell Morgan about this", actualArmyLoc.TileCoord, TileCoord));
            }

            actualArmyLoc.ClearArmyUnitCache();
        }
        #endregion

        /// <summary>
        /// True only for locations revealed and visible to the visualized player that border either
        /// a settlement owned by a visualized player or units whose first entry belongs to a
        /// visualized player.
        /// </summary>
        public bool IsImportantLocationToVisualize()
        {
            int playerNum = AGame.Instance.GetVisualizedPlayerNum();

            if (!GetIsRevealed(playerNum)) return false;
            if (!GetIsVisible(playerNum)) return false;

            List<ALocation > adjLocs = GetAdjacentLocations();
            foreach (ALocation loc in adjLocs)
            {
                AEntityTile tile = loc.GetTile();
                if(tile != null)
                {
                    APlayer tilePlayer = tile.GetPlayer();
                    if (tilePlayer != null &&
                        tilePlayer.IsVisualized() &&
                        tile.IsSettlement())
                        return true;
                }

                // TempUnitList is a reused buffer filled per neighbor; only its first unit is
                // checked.
                loc.GetUnits(AGame.cUnitLayerAll, TempUnitList);

                if (TempUnitList.Count > 0 && TempUnitList[0].GetPlayer().IsVisualized())
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsLocOnScreen()
        {
            return IsOnscreen;
        }

        //This method checks more accurately
        public bool CheckIsOnScreenMath(bool applyConservativeEstimate = true)
        {
            float threshold = 0.1f;
            if (applyConservativeEstimate)
                threshold = -0.2f;
            return AGame.IsOnScreen(transform.position, threshold);
        }

        //This method immediately sets the onscreen state
        public void SetIsOnscreen(bool isOnScreen)
        {
            // Work happens only when the state changes, so the refreshes below run once per
            // onscreen or offscreen switch.
            if (isOnScreen == IsOnscreen) return;
            
            IsOnscreen = isOnScreen;
            SetOnScreenObjects(isOnScreen);
            SetOnScreenAndRevealedObjects();
        }

        public void SetOnScreenObjects(bool isOnScreen)
        {
            SetWaterOverlay();
            SetIsEnabledOnUnits();
            UpdateTransitionMeshes();
            UpdateTargetingOverlays(isOnScreen);
            SetUIOverlaysActive();
        }

        /// <summary>
        /// Rebuilds mountains, then refreshes river and transition mesh visibility.
        /// </summary>
        public void UpdateTerrainMeshes()
        {
            RebuildMountainRange();
            UpdateRivers();
            UpdateTransitionMeshes();
        }

        /// <summary>
        /// An edge counts as revealed when this location or any other location on the same edge is
        /// revealed to the visualized player. A hidden location next to a revealed one therefore
        /// still shows that shared edge.
        /// </summary>
        public bool IsEdgeRevealed(int edgeIndex)
        {
            int playerNum = AGame.Instance.GetVisualizedPlayerNum();
            if (GetIsRevealed(playerNum))
                return true;

            foreach(ALocation l in AMapController.Instance.GetOtherLocationsOnEdge(this, edgeIndex))
            {
                if (l.GetIsRevealed(playerNum))
                    return true;
            }

            return false;
        }

        public void UpdateTransitionMeshes()
        {
            for(int i = 0; i < 6; i++)
            {
                bool isRevealed = IsEdgeRevealed(i);
                // Meshes on an edge are active only while the edge is revealed and this location
                // is onscreen.
                TransitionMeshes.UpdateMeshesOnEdge(i, isRevealed && IsOnscreen);
            }
        }

        public void ClearTransitionMeshes()
        {
            for(int i = 0; i < 6; i++)
            {
                TransitionMeshes.DestroyObjectsOnEdge(i, true);
            }
        }

        /// <summary>
        /// For each edge i, looks at the corner shared by this location, the neighbor in direction
        /// i, and the neighbor in the previous direction, (i + 5) % 6; for i = 0 that is direction
        /// 5. A corner needs a transition from this terrain to at least one of them. The mesh shape
        /// depends on which transitions match. The default shape is LEFT_STRAIGHT; the edge's
        /// neighbor's variation is used first.
        /// </summary>
        public void CreateTransitionMeshes()
        {
            TransitionMeshes.Location = this;

            ATerrainType thisType = GetTerrainType();

            for (int i = 0; i < 6; i++)
            {
                // Edges already holding a mesh are skipped. Each spawned mesh is also stored on
                // both neighbors, so a corner is not spawned twice from different locations.
                if(TransitionMeshes.HasMeshOnEdge(i))
                {
                    continue;
                }

                int cCornerLocDir = (i + 5) % 6;                
                ALocation adjLoc = GetAdjacentLocation(i);
                ALocation cCornerLoc = GetAdjacentLocation(cCornerLocDir);

                // Corners at the map border, where either neighbor is missing, get no mesh.
                if (adjLoc == null || cCornerLoc == null) continue;

                ATerrainType adjType = adjLoc.GetTerrainType();
                ATerrainType cCornerType = cCornerLoc.GetTerrainType();

                ATerrainTransition transAdjToThis = thisType.GetTransitionTo(adjType.ID, false, false, true);
                ATerrainTransition transAdjToCCorner = thisType.GetTransitionTo(cCornerType.ID, false, false, true);

                if(transAdjToThis == null && transAdjToCCorner == null)
                {
                    continue;
                }

                ATerrainTransition transThisToCCorner = cCornerType.GetTransitionTo(adjType.ID, false, false, true);
                ATerrainTransition transCCornerToAdj = adjType.GetTransitionTo(cCornerType.ID, false, false, true);

                MeshTransitionType meshTransitionType = MeshTransitionType.LEFT_STRAIGHT;
                AMeshTransitionVariation variation;
                if (transAdjToThis != null)
                    variation = transAdjToThis.MeshVariations[0];
                else
                    variation = transAdjToCCorner.MeshVariations[0];

                int meshPlacementDir = i;
                Vector3 originalPos = transform.position;
                Vector3 placementDirection = AMapController.Instance.CreateEdgeVector(this, i).GetDirection();

                //first check is just if both locations are the same type
                if (transAdjToThis != null && transAdjToThis.AreMeshTransitionsEqual(transAdjToCCorner))
                {
                    meshTransitionType = MeshTransitionType.CONVEX_CORNER;
                    variation = transAdjToThis.MeshVariations[0];
                }
                else
                {
                    // When the transition toward the edge's neighbor also appears between the two
                    // neighbors, the corner is concave and faces along this edge.
                    if (transAdjToThis != null && 
                        (transAdjToThis.AreMeshTransitionsEqual(transCCornerToAdj) || 
                         transAdjToThis.AreMeshTransitionsEqual(transThisToCCorner)))
                    {
                        meshTransitionType = MeshTransitionType.CONCAVE_CORNER;
                        placementDirection = AMapController.Instance.CreateEdgeVector(this, i).GetDirection();
                        variation = transAdjToThis.MeshVariations[0];
                    }
                    else if (transAdjToCCorner != null && 
                             (transAdjToCCorner.AreMeshTransitionsEqual(transThisToCCorner) || 
                              transAdjToCCorner.AreMeshTransitionsEqual(transCCornerToAdj)))
                    {
                        meshTransitionType = MeshTransitionType.CONCAVE_CORNER;
                        // When the transition toward the corner neighbor matches one between the
                        // neighbors, the corner is concave and faces along the neighbor's edge (i
                        // + 4) % 6.
                        placementDirection = AMapController.Instance.CreateEdgeVector(adjLoc, (i + 4) % 6).GetDirection();
                        variation = transAdjToCCorner.MeshVariations[0];
                    }
                    else if(transAdjToCCorner != null &&
                            transAdjToThis == null &&
                            transThisToCCorner == null &&
                            transCCornerToAdj == null)
                    {
                        meshTransitionType = MeshTransitionType.RIGHT_STRAIGHT;
                        placementDirection = -AMapController.Instance.CreateEdgeVector(this, cCornerLocDir).GetDirection();
                        variation = transAdjToCCorner.MeshVariations[0];
                    }
                }

                GameObject spawnedPrefab = null;
                if(variation.InstantiateTransitionMesh(meshTransitionType, out spawnedPrefab))
                {
                    spawnedPrefab.transform.SetParent(transform);

                    Vector3 placementPos;
                    // The mesh sits at vertex i of this hex, pushed outward by the variation's
                    // radius offset, at the variation's own height.
                    float distFromCenter = AMapController.Instance.GetHexVertexRadius() + variation.RadiusOffset;

                    placementPos = AMapController.GetAdjustedHexVertex(originalPos, meshPlacementDir, distFromCenter);

                    placementPos.y = variation.PlacementHeight;
                    spawnedPrefab.transform.position = placementPos;
                    spawnedPrefab.transform.forward = placementDirection;

                    TransitionMeshes.AddObjectOnEdge(meshPlacementDir, spawnedPrefab);

                    //mirror the transitionmesh for the adjacent location
                    if(adjLoc != null)
                        adjLoc.TransitionMeshes.AddObjectOnEdge((meshPlacementDir + 4) % 6, spawnedPrefab);

                    //mirror the transition mesh for that cCorner Loc
                    if (cCornerLoc != null)
                        cCornerLoc.TransitionMeshes.AddObjectOnEdge((meshPlacementDir + 2) % 6, spawnedPrefab);
                }
            }
        }

        public void UpdateRivers()
        {
            for (int i = 0; i < 0; i++)
            {
                bool isRevealed = IsEdgeRevealed(i);
                UpdateRiverMeshesOnEdge(i, isRevealed);
            }
        }

        /// <summary>
        /// Shows or hides every river segment stored for the edge. Each segment that becomes
        /// visible has its blend material refreshed; a missing ATerrainBlend only logs a warning.
        /// </summary>
        public void UpdateRiverMeshesOnEdge(int edgeDir, bool isRevealed)
        {
            if (!RiverSegments.ContainsKey(edgeDir))
                return;

            foreach (GameObject g in RiverSegments[edgeDir])
            {
                g.SetActive(isRevealed);
                if (isRevealed)
                {
                    //We need to reset the water animations whenever it becomes enabled
                    ATerrainBlend blend = g.GetComponentInChildren<ATerrainBlend>();
                    if (blend == null)
                        ALogger.LogWarningFormat("River segment at {0} missing ATerrainBlend script", TileCoord.ToString());
                    else
                        blend.UpdateMeshMaterial();
                }
            }
        }


        /// <summary>
        /// Runs only when the visualized player is a real player. Onscreen, the grid line is built
        /// if missing and then activated; offscreen, an existing line is hidden but kept.
        /// </summary>
        public void SetOnScreenAndRevealedObjects()
        {
            APlayer locPlayer = AGame.Instance.GetVisualizedPlayer();
            if (locPlayer == null || !locPlayer.IsReal())
                return;

            if(IsOnscreen)
            {
                if (HexGridLine == null)
                    UpdateHexGrid(true);

                if(HexGridLine != null)
                    HexGridLine.active = true;
            }
            else
            {
                if (HexGridLine != null)
                    HexGridLine.active = false;
            }
        }

        /// <summary>
        /// Units show only while this location is visible to the visualized player and onscreen.
        /// The army is read from the primary unit layer, or from the secondary layer when the
        /// primary one is empty.
        /// </summary>
        public void SetIsEnabledOnUnits()
        {
            int visualizedPlayerNum = AGame.Instance.GetVisualizedPlayerNum();

            bool shouldBeActive = GetIsVisible(visualizedPlayerNum) && IsOnscreen;

            int unitLayer = AUIManager.Instance.PrimaryUnitLayer;
            List<AEntityCharacter> army = GetArmy(unitLayer, false);
            if(army.Count == 0)
            {
                unitLayer = AUIManager.Instance.SecondaryUnitLayer;
                army = GetArmy(unitLayer, false);
            }

            // The power level is updated only when the units will be shown; the mixed layer icon
            // is refreshed in every case.
            if (shouldBeActive)
                UpdateArmyPowerLevel(army, unitLayer);

            UpdateMixedUnitLayerIcon();

            foreach(AEntityCharacter e in army)
            {
                e.SetUnitModelVisibility(shouldBeActive);
                e.UpdateArmyMarkerVisibility(shouldBeActive, visualizedPlayerNum);
            }
        }

        #region Terrain Aligned Meshes
        /// <summary>
        /// Refills the cached list from the child components, then compacts it in place. The index
        /// moves forward only when an entry is kept, so no entry after a removed one is skipped.
        /// </summary>
        public void GetTerrainAlignedMeshes()
        {
            TerrainAlignedMeshes.Clear();
            GetComponentsInChildren<ATerrainAlignedMesh>(TerrainAlignedMeshes);

            int index = 0;
            while(index < TerrainAlignedMeshes.Count)
            {
                if (TerrainAlignedMeshes[index] == null)
                    TerrainAlignedMeshes.RemoveAt(index);
                else
                    index++;
            }
        }

        /// <summary>
        /// Skips null or inactive entries and aligns each remaining mesh using this location's
        /// terrain type.
        /// </summary>
        public void AlignMeshesToTerrain()
        {
            foreach(ATerrainAlignedMesh terrAligned in TerrainAlignedMeshes)
            {
                if (terrAligned == null || !terrAligned.isActiveAndEnabled) continue;

                ATerrainType terrainType = GetTerrainType();
                terrAligned.AlignMeshToWorld(terrainType);
            }
        }
        #endregion
    }
}
