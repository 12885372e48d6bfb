using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// The map: every location by tile coord, map size and creation parameters, hex geometry and adjacency.
    /// </summary>
    public class AMapController : MonoBehaviour
    {
        public static AMapController Instance;

        /// <summary>
        /// Cube-coordinate offsets of the six neighbours of a hex.
        /// </summary>
        private static readonly ACubeTileCoord[] cCubeNeighbourOffsets = new ACubeTileCoord[]
        {
            new ACubeTileCoord(1, -1, 0), new ACubeTileCoord(1, 0, -1), new ACubeTileCoord(0, 1, -1),
            new ACubeTileCoord(-1, 1, 0), new ACubeTileCoord(-1, 0, 1), new ACubeTileCoord(0, -1, 1)
        };

        public static bool ShowingHexGrid;
        public static float HexGridLineWidth;
        public static string cTerrainTypeGrassland = "TerrainTypeGrassland";
        public static float HexGridLineAlpha = 1f;
        public static string cTagMapTile = "MapTile";
        public static string cNoFixedConstructionCost = "NoFixedConstructionCost";

        /// <summary>
        /// Every location of the map by the hash of its tile coord.
        /// </summary>
        public Dictionary<int, ALocation> Locations = new Dictionary<int, ALocation>();

        public int Height;
        public AMapCreateParams MapParams;
        public int Width;
        public float GridLineHeight;
        public Dictionary<string, FastNoiseUnity> NamedNoises = new Dictionary<string, FastNoiseUnity>();
        public string EmptySettledTileID;
        public bool ForceNewMap;
        public bool AllowLocationRebuild;

        public void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Null outside the map.
        /// </summary>
        public ALocation GetLocation(ATileCoord coord)
        {
            ALocation loc;
            Locations.TryGetValue(coord.GetHashCode(), out loc);
            return loc;
        }

        /// <summary>
        /// The location of a coord hash (ATileCoord.GetHashCode), or null.
        /// </summary>
        public ALocation GetLocation(int coordHash)
        {
            ALocation loc;
            Locations.TryGetValue(coordHash, out loc);
            return loc;
        }

        public static Vector3 GetAdjustedHexVertex(Vector3 locPos, int meshPlacementDir, float distFromCenter = 0f)
        {
            throw new NotImplementedException("unwritten: AMapController.GetAdjustedHexVertex");
        }

        public static int GetDeltaDirection(ATileCoord fromCoord, ATileCoord toCoord)
        {
            throw new NotImplementedException("unwritten: AMapController.GetDeltaDirection");
        }

        public ATerrainType GetTerrain(string terrainID)
        {
            throw new NotImplementedException("unwritten: AMapController.GetTerrain");
        }

        public AEdgeVector3 CreateEdgeVector(ALocation adjLoc, int edgeIndex, float p2 = 0f, bool isClockwiseTraversal = false)
        {
            throw new NotImplementedException("unwritten: AMapController.CreateEdgeVector");
        }

        public float GetHexVertexRadius()
        {
            throw new NotImplementedException("unwritten: AMapController.GetHexVertexRadius");
        }

        public AEntityTile GetTile(ATileCoord coord)
        {
            ALocation loc = GetLocation(coord);
            return loc != null ? loc.GetTile() : null;
        }

        /// <summary>
        /// Fills (after clearing) and returns the given list, or a new one.
        /// </summary>
        public List<ALocation> GetAllLocations(List<ALocation> results = null)
        {
            if (results == null)
            {
                results = new List<ALocation>();
            }
            results.Clear();
            results.AddRange(Locations.Values);
            return results;
        }

        public void GetHexDims(out float hexWidth, out float hexLength)
        {
            throw new NotImplementedException("unwritten: AMapController.GetHexDims");
        }

        public float GetHexInnerRadius()
        {
            throw new NotImplementedException("unwritten: AMapController.GetHexInnerRadius");
        }

        /// <summary>
        /// The six neighbouring coords (wrapped horizontally when a map exists); callers check
        /// that a location exists there.
        /// </summary>
        public static void GetAdjacentCoords(List<ATileCoord> results, ATileCoord coord)
        {
            results.Clear();
            ACubeTileCoord center = new ACubeTileCoord(coord);
            int width = Instance != null ? Instance.Width : 0;
            foreach (ACubeTileCoord offset in cCubeNeighbourOffsets)
            {
                ATileCoord adj = (center + offset).ConvertToTileCoord();
                if (width > 0)
                {
                    adj.X = (short)(((adj.X % width) + width) % width);
                }
                results.Add(adj);
            }
        }

        public static List<ATileCoord> GetAdjacentCoords(ATileCoord coord)
        {
            List<ATileCoord> results = new List<ATileCoord>();
            GetAdjacentCoords(results, coord);
            return results;
        }

        public Vector3 GetWorldPos(ATileCoord tileCoord, bool p1 = false)
        {
            throw new NotImplementedException("unwritten: AMapController.GetWorldPos");
        }

        /// <summary>
        /// The existing neighbouring locations; fills (after clearing) the given list or a new one.
        /// </summary>
        public List<ALocation> GetAdjacentLocations(ATileCoord coord, List<ALocation> results = null)
        {
            if (results == null)
            {
                results = new List<ALocation>();
            }
            results.Clear();
            foreach (ATileCoord adj in GetAdjacentCoords(coord))
            {
                ALocation loc = GetLocation(adj);
                if (loc != null)
                {
                    results.Add(loc);
                }
            }
            return results;
        }

        public List<AEntityTile> GetAllTilesInRegion(ACity theCity)
        {
            throw new NotImplementedException("unwritten: AMapController.GetAllTilesInRegion");
        }

        public static Vector3 GetHexVertex(int i, float vertexRadius, float p2 = 0f)
        {
            throw new NotImplementedException("unwritten: AMapController.GetHexVertex");
        }

        public ALocation GetLocationFromWorldPos(Vector3 wpos)
        {
            throw new NotImplementedException("unwritten: AMapController.GetLocationFromWorldPos");
        }

        public AEntityTile GetMapTile(ATileCoord coord)
        {
            return GetTile(coord);
        }

        public AEntityTile GetMapTile(int coordHash)
        {
            return GetTile(ATileCoord.FromHash(coordHash));
        }

        public List<ALocation> GetContiguousLocationsOfTerrainType(ALocation p0, string p1, bool p2)
        {
            throw new NotImplementedException("unwritten: AMapController.GetContiguousLocationsOfTerrainType");
        }

        public static ATileCoord GetTileCoordInDirection(ATileCoord tileCoord, int dir)
        {
            throw new NotImplementedException("unwritten: AMapController.GetTileCoordInDirection");
        }

        public static Vector3 GetHexEdgeCenterPos(int edgeDir, float radius = 0f)
        {
            throw new NotImplementedException("unwritten: AMapController.GetHexEdgeCenterPos");
        }

        public static List<ATileCoord> GetTileCoordsInArea(ATileCoord centerCoord, int radius)
        {
            throw new NotImplementedException("unwritten: AMapController.GetTileCoordsInArea");
        }

        public bool IsShortestDisplacementWrapped(ATileCoord tileCoord, ATileCoord p1, out Vector3 shortestDisplacement)
        {
            throw new NotImplementedException("unwritten: AMapController.IsShortestDisplacementWrapped");
        }

        public List<ATileCoord> GenerateStartPositionsRandom()
        {
            throw new NotImplementedException("unwritten: AMapController.GenerateStartPositionsRandom");
        }

        public List<ATileCoord> GenerateStartPositionSeparated(StartPositionControls positionControls)
        {
            throw new NotImplementedException("unwritten: AMapController.GenerateStartPositionSeparated");
        }

        public List<ATileCoord> GenerateStartPositionHalves()
        {
            throw new NotImplementedException("unwritten: AMapController.GenerateStartPositionHalves");
        }

        public int CountLocationsInAreaByTerrainTag(ATileCoord testCoord, int avoidDist, string avoidTerrainTag, bool p3)
        {
            throw new NotImplementedException("unwritten: AMapController.CountLocationsInAreaByTerrainTag");
        }

        public List<ATileCoord> FindTilesInAreaWithMovementType(ATileCoord tileCoord, int radius, MovementType mt, int playerNum)
        {
            throw new NotImplementedException("unwritten: AMapController.FindTilesInAreaWithMovementType");
        }

        public void DoSetup(bool w)
        {
            throw new NotImplementedException("unwritten: AMapController.DoSetup");
        }

        public void CreateNewMap()
        {
            throw new NotImplementedException("unwritten: AMapController.CreateNewMap");
        }

        public bool HasTileOfTypeInRadius(ATileCoord tileCoord, string cType, int radius)
        {
            throw new NotImplementedException("unwritten: AMapController.HasTileOfTypeInRadius");
        }

        public void GetPossibleEdgeMoves(ATileCoord tileCoord, int dir, bool isClockwiseCheck, out ATileCoord tc1, out ATileCoord tc2, out int dir1, out int dir2)
        {
            throw new NotImplementedException("unwritten: AMapController.GetPossibleEdgeMoves");
        }

        public bool EdgeCornerTouchesTag(ATileCoord cornerEdge, int checkTag, string p2)
        {
            throw new NotImplementedException("unwritten: AMapController.EdgeCornerTouchesTag");
        }

        public List<ALocation> GetOtherLocationsOnEdge(ALocation p0, int edgeIndex)
        {
            throw new NotImplementedException("unwritten: AMapController.GetOtherLocationsOnEdge");
        }

        public void CreateMapTile(string emptySettledTileID, ATileCoord tileCoord, int toPlayer)
        {
            throw new NotImplementedException("unwritten: AMapController.CreateMapTile");
        }

        public void GetAllLocationsAtDistance(List<ALocation> list, ATileCoord tileCoord, int i)
        {
            throw new NotImplementedException("unwritten: AMapController.GetAllLocationsAtDistance");
        }

        public List<AEntityTile> GetTilesInArea(ATileCoord tileCoord, int maxTilesToCheck)
        {
            throw new NotImplementedException("unwritten: AMapController.GetTilesInArea");
        }

        public void AddDecorRebuildLocation(ALocation p0, bool doesClearDecor)
        {
            throw new NotImplementedException("unwritten: AMapController.AddDecorRebuildLocation");
        }

        public ATileCoord GetTileCoordFromWorldPos(Vector3 worldPos, out float x, out float y)
        {
            throw new NotImplementedException("unwritten: AMapController.GetTileCoordFromWorldPos");
        }

        public Vector3 GetWrappedWorldPos(Vector3 position)
        {
            throw new NotImplementedException("unwritten: AMapController.GetWrappedWorldPos");
        }

        public static ATileCoord GetClosestTileCoord(ATileCoord toCoord, List<ATileCoord> allOurCoords)
        {
            throw new NotImplementedException("unwritten: AMapController.GetClosestTileCoord");
        }

        public List<ACity> FindAllCitiesInRadius(ATileCoord fromCoord, int maxRange)
        {
            throw new NotImplementedException("unwritten: AMapController.FindAllCitiesInRadius");
        }

        public List<ATileCoord> GetTileCoordsByMovementCost(AEntityCharacter pathUnit, ATileCoord stackCoord, APathParams pathParams)
        {
            throw new NotImplementedException("unwritten: AMapController.GetTileCoordsByMovementCost");
        }

        public void ClearMoveRangeOverlay()
        {
            throw new NotImplementedException("unwritten: AMapController.ClearMoveRangeOverlay");
        }

        public void ResetCityCache()
        {
            throw new NotImplementedException("unwritten: AMapController.ResetCityCache");
        }

        public ATileCoord FindNearestLocationWithCapacity(ATileCoord useTileCoord, int spawnPlayerNum, int p2, MovementType movementType, int unitLayer, int p5)
        {
            throw new NotImplementedException("unwritten: AMapController.FindNearestLocationWithCapacity");
        }

        public List<List<ALocation>> GetContiguousLocationGroups(ALocation location, int p1, bool p2, List<ALocation> p3, string p4, bool p5, List<ATileCoord> controlledLocations)
        {
            throw new NotImplementedException("unwritten: AMapController.GetContiguousLocationGroups");
        }

        public float GetWaterLevel()
        {
            throw new NotImplementedException("unwritten: AMapController.GetWaterLevel");
        }

        public List<AEntityTile> GetAllTilesGlobal()
        {
            throw new NotImplementedException("unwritten: AMapController.GetAllTilesGlobal");
        }

        public void GetOnScreenLocations(List<ALocation> locals)
        {
            throw new NotImplementedException("unwritten: AMapController.GetOnScreenLocations");
        }

        public void DestroyAllLocations()
        {
            throw new NotImplementedException("unwritten: AMapController.DestroyAllLocations");
        }

        public ALocation CreateLocation(ATileCoord tileCoord)
        {
            throw new NotImplementedException("unwritten: AMapController.CreateLocation");
        }
    }
}
