using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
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

        /// <summary>
        /// The terrain types (ArrayOfATerrainType), read by DoSetup.
        /// </summary>
        public TextAsset TerrainTypesXML;
        public Dictionary<string, ATerrainType> Terrains = new Dictionary<string, ATerrainType>();
        /// <summary>
        /// The terrain of every location before the biome layers paint the map.
        /// </summary>
        public string DefaultTerrainTypeID = "TerrainTypeOcean";
        /// <summary>
        /// Outer radius of a hex (centre to corner) in world units; the inner radius is the
        /// outer times cInnerRadiusFactor.
        /// </summary>
        public float HexRadius = cDefaultHexRadius;
        public float WaterLevel;
        /// <summary>
        /// Locations whose decor must be placed again (true: cleared first).
        /// </summary>
        public Dictionary<ALocation, bool> DecorRebuildLocations = new Dictionary<ALocation, bool>();

        public const float cDefaultHexRadius = 5.7f;
        public const float cInnerRadiusFactor = 0.8660254f;
        /// <summary>
        /// Tag of the player-start entity's tags naming what each player starts with
        /// ("StartEntity:B_HOMELAND").
        /// </summary>
        public static string cStartEntityTagRoot = "StartEntity:";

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
            Vector3 vertex = GetHexVertex(meshPlacementDir, Instance != null ? Instance.GetHexVertexRadius() : cDefaultHexRadius);
            if (distFromCenter > 0f)
            {
                vertex = vertex.normalized * distFromCenter;
            }
            return locPos + vertex;
        }

        public static int GetDeltaDirection(ATileCoord fromCoord, ATileCoord toCoord)
        {
            ACubeTileCoord from = new ACubeTileCoord(fromCoord);
            int width = Instance != null ? Instance.Width : 0;
            for (int dir = 0; dir < cCubeNeighbourOffsets.Length; ++dir)
            {
                ATileCoord adj = (from + cCubeNeighbourOffsets[dir]).ConvertToTileCoord();
                if (width > 0)
                {
                    adj.X = (short)(((adj.X % width) + width) % width);
                }
                if (adj == toCoord)
                {
                    return dir;
                }
            }
            return -1;
        }

        public ATerrainType GetTerrain(string terrainID)
        {
            if (string.IsNullOrEmpty(terrainID))
            {
                return null;
            }
            ATerrainType terrain;
            if (Terrains.TryGetValue(terrainID, out terrain))
            {
                return terrain;
            }
            ALogger.LogWarning("GetTerrain: no terrain type " + terrainID);
            return null;
        }

        public AEdgeVector3 CreateEdgeVector(ALocation adjLoc, int edgeIndex, float p2 = 0f, bool isClockwiseTraversal = false)
        {
            // The neighbour in direction d lies at (30 - 60 d) degrees (GetWorldPos and the cube offsets), so
            // edge d runs counter-clockwise from the corner at -60 d degrees (vertex (6 - d) % 6) to the one
            // at 60 - 60 d (vertex (7 - d) % 6); a clockwise traversal runs it the other way. p2 scales the
            // vertex radius (0: the full radius).
            float radius = GetHexVertexRadius() * (p2 > 0f ? p2 : 1f);
            Vector3 center = adjLoc.transform.position;
            int dir = ((edgeIndex % 6) + 6) % 6;
            Vector3 start = center + GetHexVertex((6 - dir) % 6, radius);
            Vector3 end = center + GetHexVertex((7 - dir) % 6, radius);
            return isClockwiseTraversal ? new AEdgeVector3(end, start) : new AEdgeVector3(start, end);
        }

        public float GetHexVertexRadius()
        {
            return HexRadius;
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
            // Flat-topped hexes: two radii across the corners, two inner radii across the edges.
            hexWidth = HexRadius * 2f;
            hexLength = GetHexInnerRadius() * 2f;
        }

        public float GetHexInnerRadius()
        {
            return HexRadius * cInnerRadiusFactor;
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
            // Columns are 1.5 radii apart; odd columns sit half a row up (the offset layout of ACubeTileCoord).
            // p1 asks for the position on the terrain surface rather than at height 0.
            float x = tileCoord.X * HexRadius * 1.5f;
            float z = (tileCoord.Y - 0.5f * (tileCoord.X & 1)) * GetHexInnerRadius() * 2f;
            Vector3 pos = new Vector3(x, 0f, z);
            if (p1 && AMeshTerrain.Instance != null && AMeshTerrain.Instance.TerrainChunks.Count > 0)
            {
                pos.y = AMeshTerrain.Instance.GetHeightAt(pos);
            }
            return pos;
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
            // The tiles of the city's region: its own tile and the tiles it controls.
            return (theCity != null) ? theCity.GetAllTiles() : new List<AEntityTile>();
        }

        public static Vector3 GetHexVertex(int i, float vertexRadius, float p2 = 0f)
        {
            // Vertex i of a flat-topped hex, counted from the +x corner; p2 turns the corners by that many degrees.
            float angle = (60f * i + p2) * Mathf.Deg2Rad;
            return new Vector3((float)Math.Cos(angle) * vertexRadius, 0f, (float)Math.Sin(angle) * vertexRadius);
        }

        public ALocation GetLocationFromWorldPos(Vector3 wpos)
        {
            float x;
            float y;
            return GetLocation(GetTileCoordFromWorldPos(wpos, out x, out y));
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
            // The locations of the terrain type joined to p0 through neighbours of that type (p0 itself first
            // when p2 is set; p0 must have the type for anything to be found).
            List<ALocation> results = new List<ALocation>();
            if (p0 == null || p0.TerrainType != p1)
            {
                return results;
            }
            HashSet<ALocation> seen = new HashSet<ALocation> { p0 };
            Queue<ALocation> open = new Queue<ALocation>();
            open.Enqueue(p0);
            while (open.Count > 0)
            {
                ALocation loc = open.Dequeue();
                if (loc != p0 || p2)
                {
                    results.Add(loc);
                }
                foreach (ALocation adj in GetAdjacentLocations(loc.TileCoord))
                {
                    if (adj.TerrainType == p1 && seen.Add(adj))
                    {
                        open.Enqueue(adj);
                    }
                }
            }
            return results;
        }

        public static ATileCoord GetTileCoordInDirection(ATileCoord tileCoord, int dir)
        {
            if (dir < 0 || dir >= cCubeNeighbourOffsets.Length)
            {
                return ATileCoord.MakeInvalid();
            }
            ATileCoord adj = (new ACubeTileCoord(tileCoord) + cCubeNeighbourOffsets[dir]).ConvertToTileCoord();
            int width = Instance != null ? Instance.Width : 0;
            if (width > 0)
            {
                adj.X = (short)(((adj.X % width) + width) % width);
            }
            return adj;
        }

        public static Vector3 GetHexEdgeCenterPos(int edgeDir, float radius = 0f)
        {
            // The middle of the side facing the neighbour in direction edgeDir, between vertices
            // (6 - edgeDir) % 6 and (7 - edgeDir) % 6 (see CreateEdgeVector).
            if (radius <= 0f)
            {
                radius = Instance != null ? Instance.GetHexVertexRadius() : cDefaultHexRadius;
            }
            int dir = ((edgeDir % 6) + 6) % 6;
            return (GetHexVertex((6 - dir) % 6, radius) + GetHexVertex((7 - dir) % 6, radius)) * 0.5f;
        }

        public static List<ATileCoord> GetTileCoordsInArea(ATileCoord centerCoord, int radius)
        {
            // Every coord within radius (the centre first), wrapped horizontally; rows outside the map are left out
            // when a map exists.
            List<ATileCoord> results = new List<ATileCoord>();
            ACubeTileCoord center = new ACubeTileCoord(centerCoord);
            int width = Instance != null ? Instance.Width : 0;
            int height = Instance != null ? Instance.Height : 0;
            HashSet<ATileCoord> seen = new HashSet<ATileCoord>();
            for (int dist = 0; dist <= radius; ++dist)
            {
                for (int dx = -dist; dx <= dist; ++dx)
                {
                    for (int dy = Math.Max(-dist, -dx - dist); dy <= Math.Min(dist, -dx + dist); ++dy)
                    {
                        int dz = -dx - dy;
                        if (Math.Max(Math.Abs(dx), Math.Max(Math.Abs(dy), Math.Abs(dz))) != dist)
                        {
                            continue;
                        }
                        ATileCoord tc = (center + new ACubeTileCoord(dx, dy, dz)).ConvertToTileCoord();
                        if (width > 0)
                        {
                            tc.X = (short)(((tc.X % width) + width) % width);
                            if (tc.Y < 0 || tc.Y >= height)
                            {
                                continue;
                            }
                        }
                        if (seen.Add(tc))
                        {
                            results.Add(tc);
                        }
                    }
                }
            }
            return results;
        }

        public bool IsShortestDisplacementWrapped(ATileCoord tileCoord, ATileCoord p1, out Vector3 shortestDisplacement)
        {
            // The displacement from the first coord to the second, taking the shorter way round the world.
            Vector3 fromPos = GetWorldPos(tileCoord);
            Vector3 toPos = GetWorldPos(p1);
            shortestDisplacement = toPos - fromPos;
            float worldWidth = Width * HexRadius * 1.5f;
            if (worldWidth <= 0f)
            {
                return false;
            }
            if (shortestDisplacement.x > worldWidth * 0.5f)
            {
                shortestDisplacement.x -= worldWidth;
                return true;
            }
            if (shortestDisplacement.x < -worldWidth * 0.5f)
            {
                shortestDisplacement.x += worldWidth;
                return true;
            }
            return false;
        }

        public List<ATileCoord> GenerateStartPositionsRandom()
        {
            // Random valid starts, as far apart as the map allows: the spacing shrinks until every player fits.
            int playerCount = AGame.Instance.GetRealPlayerCount(true);
            List<ATileCoord> candidates = GetValidStartCoords();
            int spacing = Mathf.Max(2, Mathf.FloorToInt(Mathf.Sqrt((float)Width * Height / Mathf.Max(1, playerCount)) * 0.6f));
            for (; spacing >= 1; --spacing)
            {
                List<ATileCoord> pool = new List<ATileCoord>(candidates);
                List<ATileCoord> picked = new List<ATileCoord>();
                while (picked.Count < playerCount && pool.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, pool.Count);
                    ATileCoord tc = pool[index];
                    pool.RemoveAt(index);
                    if (IsFarEnoughFrom(tc, picked, spacing))
                    {
                        picked.Add(tc);
                    }
                }
                if (picked.Count >= playerCount)
                {
                    return picked;
                }
            }
            ALogger.LogWarning("GenerateStartPositionsRandom: not enough valid start locations for " + playerCount + " players");
            return new List<ATileCoord>();
        }

        public List<ATileCoord> GenerateStartPositionSeparated(StartPositionControls positionControls)
        {
            // Players sit around an ellipse about the map centre at evenly spread angles (radii as fractions of
            // half the map, with the knobs' variance), each moved to the nearest valid start not too close to the others.
            int playerCount = AGame.Instance.GetRealPlayerCount(true);
            List<ATileCoord> candidates = GetValidStartCoords();
            List<ATileCoord> results = new List<ATileCoord>();
            if (playerCount <= 0 || candidates.Count == 0)
            {
                ALogger.LogWarning("GenerateStartPositionSeparated: no players or no valid start locations");
                return results;
            }
            float minRadius = positionControls.ByPlayerCountMinRadiusFromCenter;
            float maxRadius = positionControls.ByPlayerCountMaxRadiusFromCenter;
            if (maxRadius <= 0f)
            {
                maxRadius = 0.6f;
            }
            if (minRadius <= 0f || minRadius > maxRadius)
            {
                minRadius = maxRadius;
            }
            // More players push the ring outwards.
            float radiusFrac = (playerCount <= 2) ? minRadius : Mathf.Lerp(minRadius, maxRadius, Mathf.Clamp01((playerCount - 2) / 6f));
            float radiusX = Width * 0.5f * radiusFrac;
            float radiusY = Height * 0.5f * radiusFrac;
            if (!positionControls.ScaleFromCenterRadiusByAspectRatio)
            {
                radiusX = radiusY = Mathf.Min(Width, Height) * 0.5f * radiusFrac;
            }
            float startAngle = UnityEngine.Random.Range(0f, 360f);
            int spacing = Mathf.Max(2, Mathf.FloorToInt(2f * Mathf.PI * Mathf.Min(radiusX, radiusY) / playerCount * 0.5f));
            for (int i = 0; i < playerCount; ++i)
            {
                float angle = startAngle + 360f * i / playerCount;
                angle += UnityEngine.Random.Range(-positionControls.PositionPerpendicularVariance.x, positionControls.PositionPerpendicularVariance.x) * 360f / playerCount;
                float radialScale = 1f + UnityEngine.Random.Range(-positionControls.PositionRadialVariance.x, positionControls.PositionRadialVariance.x);
                float rad = angle * Mathf.Deg2Rad;
                float tx = Width * 0.5f + (float)Math.Cos(rad) * radiusX * radialScale;
                float ty = Height * 0.5f + (float)Math.Sin(rad) * radiusY * radialScale;
                ATileCoord target = new ATileCoord(Mathf.Clamp(Mathf.RoundToInt(tx), 0, Width - 1), Mathf.Clamp(Mathf.RoundToInt(ty), 0, Height - 1));
                ATileCoord best = ATileCoord.MakeInvalid();
                for (int useSpacing = spacing; useSpacing >= 1 && !best.IsValid(); --useSpacing)
                {
                    int bestDist = int.MaxValue;
                    foreach (ATileCoord tc in candidates)
                    {
                        if (!IsFarEnoughFrom(tc, results, useSpacing))
                        {
                            continue;
                        }
                        int dist = tc.TileDistance(target, true);
                        if (dist < bestDist)
                        {
                            bestDist = dist;
                            best = tc;
                        }
                    }
                }
                if (!best.IsValid())
                {
                    ALogger.LogWarning("GenerateStartPositionSeparated: no valid start location for player " + (i + 1));
                    continue;
                }
                results.Add(best);
            }
            return results;
        }

        public List<ATileCoord> GenerateStartPositionHalves()
        {
            // Players alternate between the west and the east half of the map; in each half the starts are spread
            // from north to south, each at the nearest valid start to its target.
            int playerCount = AGame.Instance.GetRealPlayerCount(true);
            List<ATileCoord> candidates = GetValidStartCoords();
            List<ATileCoord> results = new List<ATileCoord>();
            int westCount = (playerCount + 1) / 2;
            int eastCount = playerCount / 2;
            int spacing = Mathf.Max(2, Mathf.Min(Width / 4, Height / Mathf.Max(1, westCount + 1)));
            for (int i = 0; i < playerCount; ++i)
            {
                bool west = (i % 2) == 0;
                int indexInHalf = i / 2;
                int countInHalf = west ? westCount : eastCount;
                int tx = west ? Width / 4 : (Width * 3) / 4;
                int ty = Mathf.RoundToInt(Height * (indexInHalf + 1f) / (countInHalf + 1f));
                ATileCoord target = new ATileCoord(tx, Mathf.Clamp(ty, 0, Height - 1));
                ATileCoord best = ATileCoord.MakeInvalid();
                for (int useSpacing = spacing; useSpacing >= 1 && !best.IsValid(); --useSpacing)
                {
                    int bestDist = int.MaxValue;
                    foreach (ATileCoord tc in candidates)
                    {
                        bool inWest = tc.X < Width / 2;
                        if (inWest != west || !IsFarEnoughFrom(tc, results, useSpacing))
                        {
                            continue;
                        }
                        int dist = tc.TileDistance(target, false);
                        if (dist < bestDist)
                        {
                            bestDist = dist;
                            best = tc;
                        }
                    }
                }
                if (best.IsValid())
                {
                    results.Add(best);
                }
                else
                {
                    ALogger.LogWarning("GenerateStartPositionHalves: no valid start location for player " + (i + 1));
                }
            }
            return results;
        }

        public int CountLocationsInAreaByTerrainTag(ATileCoord testCoord, int avoidDist, string avoidTerrainTag, bool p3)
        {
            // p3: count the centre too.
            int count = 0;
            foreach (ATileCoord tc in GetTileCoordsInArea(testCoord, avoidDist))
            {
                if (!p3 && tc == testCoord)
                {
                    continue;
                }
                ALocation loc = GetLocation(tc);
                if (loc == null)
                {
                    continue;
                }
                ATerrainType tt = loc.GetTerrainType();
                if (tt != null && tt.Tags.Contains(avoidTerrainTag))
                {
                    count++;
                }
            }
            return count;
        }

        public List<ATileCoord> FindTilesInAreaWithMovementType(ATileCoord tileCoord, int radius, MovementType mt, int playerNum)
        {
            // The coords within radius that hold a location the player may move onto with that movement
            // type (MT_None: any location)
            List<ATileCoord> results = new List<ATileCoord>();
            foreach (ATileCoord tc in GetTileCoordsInArea(tileCoord, radius))
            {
                ALocation loc = GetLocation(tc);
                if (loc == null)
                {
                    continue;
                }
                if (mt == MovementType.MT_None || loc.CanMoveToByType(mt, playerNum))
                {
                    results.Add(tc);
                }
            }
            return results;
        }

        public void DoSetup(bool w)
        {
            // Terrain types and generators are read once; a new game also takes its size from the create params
            // and loads their biome set.
            if (Terrains.Count == 0 && TerrainTypesXML != null)
            {
                LoadTerrainTypes();
            }
            ABiomeManager biomeManager = ABiomeManager.Instance;
            if (biomeManager.GeneratorXML != null && biomeManager.MapGenerators.Count == 0)
            {
                biomeManager.LoadGeneratorsFromXML();
            }
            if (!w || MapParams == null)
            {
                return;
            }
            string biomeSetID = string.IsNullOrEmpty(MapParams.BiomeSetID) ? biomeManager.DefaultBiomeSetID : MapParams.BiomeSetID;
            if (!biomeManager.LoadBiomeSet(biomeSetID))
            {
                ALogger.LogWarning("DoSetup: unable to load biome set " + biomeSetID);
            }
            if (MapParams.Width <= 0 || MapParams.Height <= 0)
            {
                ABiomeDataMapSizeInfo sizeInfo = null;
                biomeManager.ResolveMapSizeInfo(biomeManager.CurrentBiomeSetName, MapParams.SizeID, ref sizeInfo);
                MapParams.Width = sizeInfo.Width;
                MapParams.Height = sizeInfo.Height;
            }
            Width = MapParams.Width;
            Height = MapParams.Height;
            // A seed of -1 asks for a random map; the seed drawn is kept in the params.
            if (MapParams.Seed == -1)
            {
                MapParams.Seed = UnityEngine.Random.Range(0, int.MaxValue);
            }
            biomeManager.AssignedStartingPositions.Clear();
        }

        public void CreateNewMap()
        {
            // An existing map is kept unless a new one is forced.
            if (Locations.Count > 0 && !ForceNewMap)
            {
                return;
            }
            ForceNewMap = false;
            DestroyAllLocations();

            ABiomeManager biomeManager = ABiomeManager.Instance;
            // Everything random in the generation comes from the map seed, so the same seed gives the same map.
            UnityEngine.Random.InitState(MapParams.Seed);
            biomeManager.SetNextNoiseSeed(MapParams.Seed);
            biomeManager.AssignedStartingPositions.Clear();

            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    CreateLocation(new ATileCoord(x, y));
                }
            }

            string sizeID = MapParams.SizeID;
            string mapTypeID = MapParams.BiomeSetID;
            foreach (ABiomeData biome in biomeManager.Biomes.Values)
            {
                if (!biome.Skip && biome.AutoPlace)
                {
                    biome.Create(sizeID, mapTypeID);
                }
            }

            biomeManager.GetStartingTilePositions(sizeID);

            int layerInstance = 0;
            foreach (APlayer player in AGame.Instance.Players)
            {
                if (!player.IsReal())
                {
                    continue;
                }
                foreach (ABiomeData biome in biomeManager.Biomes.Values)
                {
                    if (!biome.Skip && biome.AutoPlace)
                    {
                        biome.CreatePerPlayer(player, layerInstance, mapTypeID);
                    }
                }
                layerInstance++;
            }

            PlacePlayerStarts();

            AGame.Instance.OnMapCreated();
        }

        public bool HasTileOfTypeInRadius(ATileCoord tileCoord, string cType, int radius)
        {
            foreach (ATileCoord tc in GetTileCoordsInArea(tileCoord, radius))
            {
                ALocation loc = GetLocation(tc);
                if (loc != null && loc.HasEntityOfType(cType))
                {
                    return true;
                }
            }
            return false;
        }

        public void GetPossibleEdgeMoves(ATileCoord tileCoord, int dir, bool isClockwiseCheck, out ATileCoord tc1, out ATileCoord tc2, out int dir1, out int dir2)
        {
            // At the corner where edge dir ends (the neighbour directions run clockwise, see CreateEdgeVector)
            // a line along the edge goes on along this hex's next edge round (tc1, dir1) or along the edge
            // between the neighbour across edge dir and the next neighbour round (tc2, dir2)
            tc1 = tileCoord;
            tc2 = GetTileCoordInDirection(tileCoord, dir);
            if (isClockwiseCheck)
            {
                dir1 = (dir + 1) % 6;
                dir2 = (dir + 2) % 6;
            }
            else
            {
                dir1 = (dir + 5) % 6;
                dir2 = (dir + 4) % 6;
            }
        }

        public bool EdgeCornerTouchesTag(ATileCoord cornerEdge, int checkTag, string p2)
        {
            // The corner at the counter-clockwise end of edge checkTag is shared with the neighbours in
            // directions checkTag and checkTag - 1: true when the terrain of one of the three has the tag
            ATileCoord[] cornerCoords = new ATileCoord[]
            {
                cornerEdge,
                GetTileCoordInDirection(cornerEdge, checkTag),
                GetTileCoordInDirection(cornerEdge, (checkTag + 5) % 6)
            };
            foreach (ATileCoord tc in cornerCoords)
            {
                ALocation loc = GetLocation(tc);
                ATerrainType tt = (loc != null) ? loc.GetTerrainType() : null;
                if (tt != null && tt.Tags.Contains(p2))
                {
                    return true;
                }
            }
            return false;
        }

        public List<ALocation> GetOtherLocationsOnEdge(ALocation p0, int edgeIndex)
        {
            // An edge is shared by two hexes: the other one is the neighbour across it
            List<ALocation> results = new List<ALocation>();
            ALocation other = (p0 != null) ? GetLocation(GetTileCoordInDirection(p0.TileCoord, edgeIndex)) : null;
            if (other != null)
            {
                results.Add(other);
            }
            return results;
        }

        public void CreateMapTile(string emptySettledTileID, ATileCoord tileCoord, int toPlayer)
        {
            ALocation loc = GetLocation(tileCoord);
            if (loc == null)
            {
                ALogger.LogWarning("CreateMapTile: no location at " + tileCoord);
                return;
            }
            AEntityInfo info = AEntityInfoManager.Instance.Get(emptySettledTileID);
            if (info == null)
            {
                ALogger.LogWarning("CreateMapTile: no entity info " + emptySettledTileID);
                return;
            }
            APlayer player = (toPlayer > 0) ? AGame.Instance.GetPlayer(toPlayer) : null;
            AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, player, loc), emptySettledTileID, loc, toPlayer, false);
        }

        public void GetAllLocationsAtDistance(List<ALocation> list, ATileCoord tileCoord, int i)
        {
            list.Clear();
            foreach (ATileCoord tc in GetTileCoordsInArea(tileCoord, i))
            {
                if (tc.TileDistance(tileCoord, true) != i)
                {
                    continue;
                }
                ALocation loc = GetLocation(tc);
                if (loc != null)
                {
                    list.Add(loc);
                }
            }
        }

        public List<AEntityTile> GetTilesInArea(ATileCoord tileCoord, int maxTilesToCheck)
        {
            // The tiles standing within the given radius.
            List<AEntityTile> results = new List<AEntityTile>();
            foreach (ATileCoord tc in GetTileCoordsInArea(tileCoord, maxTilesToCheck))
            {
                AEntityTile tile = GetTile(tc);
                if (tile != null)
                {
                    results.Add(tile);
                }
            }
            return results;
        }

        public void AddDecorRebuildLocation(ALocation p0, bool doesClearDecor)
        {
            // Decor is not drawn headless; the locations whose decor must be placed again are kept.
            if (p0 != null)
            {
                DecorRebuildLocations[p0] = doesClearDecor || (DecorRebuildLocations.ContainsKey(p0) && DecorRebuildLocations[p0]);
            }
        }

        public ATileCoord GetTileCoordFromWorldPos(Vector3 worldPos, out float x, out float y)
        {
            // Inverse of GetWorldPos: fractional axial coords, rounded to the nearest hex; x and y get the
            // fractional column and row.
            float q = worldPos.x / (HexRadius * 1.5f);
            float zRows = worldPos.z / (GetHexInnerRadius() * 2f);
            ACubeTileCoord cube = ACubeTileCoord.FromAxialRounded(q, zRows - q * 0.5f);
            ATileCoord tc = cube.ConvertToTileCoord();
            x = q;
            y = zRows + 0.5f * (tc.X & 1);
            if (Width > 0)
            {
                tc.X = (short)(((tc.X % Width) + Width) % Width);
            }
            return tc;
        }

        public Vector3 GetWrappedWorldPos(Vector3 position)
        {
            float worldWidth = Width * HexRadius * 1.5f;
            if (worldWidth <= 0f)
            {
                return position;
            }
            position.x = ((position.x % worldWidth) + worldWidth) % worldWidth;
            return position;
        }

        public static ATileCoord GetClosestTileCoord(ATileCoord toCoord, List<ATileCoord> allOurCoords)
        {
            ATileCoord best = ATileCoord.MakeInvalid();
            int bestDist = int.MaxValue;
            foreach (ATileCoord tc in allOurCoords)
            {
                int dist = tc.TileDistance(toCoord, true);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = tc;
                }
            }
            return best;
        }

        public List<ACity> FindAllCitiesInRadius(ATileCoord fromCoord, int maxRange)
        {
            // Every region of every player whose city tile lies within maxRange tiles
            List<ACity> found = new List<ACity>();
            foreach (ACity city in AGame.Instance.GetAllCities())
            {
                ALocation loc = city.GetLocation();
                if (loc != null && loc.TileCoord.TileDistance(fromCoord) <= maxRange)
                {
                    found.Add(city);
                }
            }
            return found;
        }

        public List<ATileCoord> GetTileCoordsByMovementCost(AEntityCharacter pathUnit, ATileCoord stackCoord, APathParams pathParams)
        {
            // The coords the unit can reach from the stack's tile within the path's max cost (the path
            // manager's distance field)
            List<ATileCoord> results = new List<ATileCoord>();
            if (pathUnit == null || !stackCoord.IsValid() || GetLocation(stackCoord) == null)
            {
                return results;
            }
            List<AEntityCharacter> pathingUnits = new List<AEntityCharacter> { pathUnit };
            Dictionary<int, float> field = APathManager.Instance.FindPathingDistanceField(pathingUnits, stackCoord, pathParams);
            foreach (KeyValuePair<int, float> entry in field)
            {
                if (pathParams.MaxCost < 0f || entry.Value <= pathParams.MaxCost)
                {
                    results.Add(ATileCoord.FromHash(entry.Key));
                }
            }
            return results;
        }

        public void ClearMoveRangeOverlay()
        {
            // The range is shown by coloured hex grid edges: every location's grid goes back to its plain colour
            foreach (ALocation loc in Locations.Values)
            {
                if (loc != null)
                {
                    loc.ResetHexGrid();
                }
            }
        }

        /// <summary>
        /// Called when a player's cities change. The map keeps no city list of its own (its city
        /// queries, like FindAllCitiesInRadius, ask the players), so only the minimap needs to
        /// draw the regions again.
        /// </summary>
        public void ResetCityCache()
        {
            if (AMinimapPanel.Instance != null)
            {
                AMinimapPanel.Instance.RequestFullUpdate();
            }
        }

        public ATileCoord FindNearestLocationWithCapacity(ATileCoord useTileCoord, int spawnPlayerNum, int p2, MovementType movementType, int unitLayer, int p5)
        {
            // The nearest coord (the start first, then ring by ring up to p5 tiles) the player may enter
            // diplomatically, holding no other player's units, passable with the movement type and with room
            // for p2 more units on the layer; invalid when none
            for (int dist = 0; dist <= p5; dist++)
            {
                List<ALocation> ring = new List<ALocation>();
                if (dist == 0)
                {
                    ALocation start = GetLocation(useTileCoord);
                    if (start != null)
                    {
                        ring.Add(start);
                    }
                }
                else
                {
                    GetAllLocationsAtDistance(ring, useTileCoord, dist);
                }
                foreach (ALocation loc in ring)
                {
                    if (loc.CanEnterDiplomatically(spawnPlayerNum, true)
                        && !loc.HasAnyUnits(PlayerRelationshipQuery.PRQ_NotMatch, spawnPlayerNum, false, false, PlayerRelationshipQuery.PRQ_Default, false, false)
                        && loc.CanMoveToByType(movementType, spawnPlayerNum)
                        && loc.HasSpaceFor(p2, spawnPlayerNum, unitLayer))
                    {
                        return loc.TileCoord;
                    }
                }
            }
            return ATileCoord.MakeInvalid();
        }

        public List<List<ALocation>> GetContiguousLocationGroups(ALocation location, int p1, bool p2, List<ALocation> p3, string p4, bool p5, List<ATileCoord> controlledLocations)
        {
            // The location's neighbours that are in controlledLocations (all when null), not in p3 and, when
            // p4 is given, whose terrain has the tag p4, grouped into runs that touch round the hex (direction
            // order from p1; a run over the last and the first direction is one group). p2 and p5 set nothing
            // further.
            List<List<ALocation>> groups = new List<List<ALocation>>();
            if (location == null)
            {
                return groups;
            }
            ALocation[] ring = new ALocation[6];
            bool[] included = new bool[6];
            int includedCount = 0;
            for (int i = 0; i < 6; i++)
            {
                int dir = (((p1 + i) % 6) + 6) % 6;
                ALocation adj = GetLocation(GetTileCoordInDirection(location.TileCoord, dir));
                ring[i] = adj;
                if (adj == null || (controlledLocations != null && !controlledLocations.Contains(adj.TileCoord)) || (p3 != null && p3.Contains(adj)))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(p4))
                {
                    ATerrainType tt = adj.GetTerrainType();
                    if (tt == null || !tt.Tags.Contains(p4))
                    {
                        continue;
                    }
                }
                included[i] = true;
                includedCount++;
            }
            if (includedCount == 0)
            {
                return groups;
            }
            if (includedCount == 6)
            {
                groups.Add(new List<ALocation>(ring));
                return groups;
            }
            // Start the walk just after a gap so that no run is split across the end of the ring
            int first = 0;
            while (included[first])
            {
                first++;
            }
            List<ALocation> current = null;
            for (int i = 1; i <= 6; i++)
            {
                int index = (first + i) % 6;
                if (included[index])
                {
                    if (current == null)
                    {
                        current = new List<ALocation>();
                        groups.Add(current);
                    }
                    current.Add(ring[index]);
                }
                else
                {
                    current = null;
                }
            }
            return groups;
        }

        public float GetWaterLevel()
        {
            return WaterLevel;
        }

        public List<AEntityTile> GetAllTilesGlobal()
        {
            List<AEntityTile> results = new List<AEntityTile>();
            foreach (ALocation loc in Locations.Values)
            {
                AEntityTile tile = loc.GetTile();
                if (tile != null)
                {
                    results.Add(tile);
                }
            }
            return results;
        }

        public void GetOnScreenLocations(List<ALocation> locals)
        {
            // The locations the camera shows (their IsOnscreen flag).
            locals.Clear();
            foreach (ALocation loc in Locations.Values)
            {
                if (loc.IsOnscreen)
                {
                    locals.Add(loc);
                }
            }
        }

        public void DestroyAllLocations()
        {
            foreach (ALocation loc in Locations.Values)
            {
                if (loc != null)
                {
                    AGame.Instance.Locations.Remove(loc);
                    AGame.Instance.RemovePhaseUpdater(loc);
                    Destroy(loc.gameObject);
                }
            }
            Locations.Clear();
        }

        public ALocation CreateLocation(ATileCoord tileCoord)
        {
            // A location object under the game's "Locations" root, named by its ID, at the hex's world position.
            ALocation existing = GetLocation(tileCoord);
            if (existing != null)
            {
                return existing;
            }
            string id = string.Format("Location_{0}_{1}", tileCoord.X, tileCoord.Y);
            GameObject locObj = new GameObject(id);
            if (AGame.Instance != null && AGame.Instance.LocationsRoot != null)
            {
                locObj.transform.SetParent(AGame.Instance.LocationsRoot.transform, false);
            }
            locObj.transform.position = GetWorldPos(tileCoord);
            locObj.AddComponent<AGameData>();
            ALocation loc = locObj.AddComponent<ALocation>();
            locObj.AddComponent<ASelectable>();
            loc.ID = id;
            loc.TileCoord = tileCoord;
            loc.TerrainType = DefaultTerrainTypeID;
            loc.UseTerrain = true;
            Locations[tileCoord.GetHashCode()] = loc;
            return loc;
        }
            protected void LoadTerrainTypes()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<ATerrainType>));
            List<ATerrainType> terrains;
            using (Stream stream = AGame.GenerateStreamFromString(TerrainTypesXML.text))
            {
                terrains = serializer.Deserialize(stream) as List<ATerrainType>;
            }
            Terrains.Clear();
            foreach (ATerrainType terrain in terrains)
            {
                terrain.Init();
                Terrains[terrain.ID] = terrain;
            }
        }

        /// <summary>
        /// Where a player may start: land that is not a mountain, with no neighbour whose terrain
        /// forbids a start beside it, and away from the top and bottom rows.
        /// </summary>
        protected List<ATileCoord> GetValidStartCoords()
        {
            List<ATileCoord> results = new List<ATileCoord>();
            List<ALocation> adjacent = new List<ALocation>();
            for (int y = 2; y < Height - 2; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    ALocation loc = GetLocation(new ATileCoord(x, y));
                    ATerrainType tt = (loc != null) ? loc.GetTerrainType() : null;
                    if (tt == null || !tt.Tags.Contains(ATerrainType.cTerrainTagLand) || tt.Tags.Contains(ATerrainType.cTerrainTagMountain)
                        || tt.Tags.Contains(ATerrainType.cTerrainTagInvalidPlayerStartAdjacent))
                    {
                        continue;
                    }
                    bool valid = true;
                    foreach (ALocation adj in GetAdjacentLocations(loc.TileCoord, adjacent))
                    {
                        ATerrainType adjType = adj.GetTerrainType();
                        if (adjType != null && adjType.Tags.Contains(ATerrainType.cTerrainTagInvalidPlayerStartAdjacent))
                        {
                            valid = false;
                            break;
                        }
                    }
                    if (valid)
                    {
                        results.Add(loc.TileCoord);
                    }
                }
            }
            return results;
        }

        protected static bool IsFarEnoughFrom(ATileCoord tc, List<ATileCoord> others, int minDistance)
        {
            foreach (ATileCoord other in others)
            {
                if (tc.TileDistance(other, true) < minDistance)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gives every real player at its start position what the player-start entity names
        /// (its "StartEntity:" tags: the homeland city and the starting units).
        /// </summary>
        protected void PlacePlayerStarts()
        {
            AEntityInfo startInfo = AEntityInfoManager.Instance.Get(APlayer.cCreepyFakeStartingDataEntity);
            if (startInfo == null)
            {
                ALogger.LogWarning("PlacePlayerStarts: no entity info " + APlayer.cCreepyFakeStartingDataEntity);
                return;
            }
            foreach (APlayer player in AGame.Instance.Players)
            {
                if (!player.IsReal() || !ABiomeManager.Instance.AssignedStartingPositions.ContainsKey(player.PlayerNum))
                {
                    continue;
                }
                ALocation loc = GetLocation(ABiomeManager.Instance.GetAssignedStartingLocation(player.PlayerNum));
                if (loc == null)
                {
                    continue;
                }
                foreach (string tag in startInfo.Tags)
                {
                    if (!tag.StartsWith(cStartEntityTagRoot))
                    {
                        continue;
                    }
                    string typeID = tag.Substring(cStartEntityTagRoot.Length);
                    AEntityInfo info = AEntityInfoManager.Instance.Get(typeID);
                    if (info == null)
                    {
                        ALogger.LogWarning("PlacePlayerStarts: no entity info " + typeID);
                        continue;
                    }
                    AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, player, loc), typeID, loc, player.PlayerNum, false);
                }
            }
        }

    }
}
