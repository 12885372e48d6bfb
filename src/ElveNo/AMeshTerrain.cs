using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Owner of the terrain mesh chunks: heights, alphamaps, world wrap and terrain coordinates.
    /// </summary>
    public class AMeshTerrain : MonoBehaviour
    {
        public static AMeshTerrain Instance;
        public static Vector3[] AdjacentDirectionTable = new Vector3[6];

        public float TerrainHeight;
        public bool ForceBlackmapTerrainFlat;
        public List<ATerrainChunk> TerrainChunks = new List<ATerrainChunk>();
        public float TerrainHexInfluenceRadius;
        public bool UseRiverSegments;
        public float cRiverSegmentWorldHeight;
        public int MountainRangeVariations;
        public float cMountainMeshHeight;
        public float cBlackmapTerrainHeight;
        public Vector2 TerrainChunkDimensions;
        public bool ForceBlackmapTerrainUntextured;
        public ATerrainBlendManager TerrainBlendManager;

        /// <summary>
        /// Texels per side of each chunk's height and alpha maps.
        /// </summary>
        public int HeightmapResolution = 33;
        public int AlphamapResolution = 16;
        /// <summary>
        /// World size of the map (x across the columns, y along the rows) and the chunk grid that
        /// covers it, set by SetTerrainSize.
        /// </summary>
        public Vector2 WorldSize;
        public int ChunkColumns;
        public int ChunkRows;

        public const float cDefaultChunkSize = 128f;

        // Odd columns reach half a row below row 0, so the chunk grid starts there.
        protected float ChunkOriginOffsetZ()
        {
            AMapController map = AMapController.Instance;
            float radius = (map != null) ? map.GetHexVertexRadius() : AMapController.cDefaultHexRadius;
            return radius * AMapController.cInnerRadiusFactor;
        }

        public void Awake()
        {
            Instance = this;
            // Direction d points at the neighbour in direction d (and along the normal of the hex side
            // shared with it): (30 - 60 d) degrees in the ground plane
            for (int dir = 0; dir < 6; dir++)
            {
                AdjacentDirectionTable[dir] = GetEdgeNormal(dir);
            }
        }

        /// <summary>
        /// The unit normal of hex side dir, pointing at the neighbour in direction dir.
        /// </summary>
        protected static Vector3 GetEdgeNormal(int dir)
        {
            float angle = (30f - 60f * dir) * Mathf.Deg2Rad;
            return new Vector3((float)Math.Cos(angle), 0f, (float)Math.Sin(angle));
        }

        protected static float GetHexRadius()
        {
            AMapController map = AMapController.Instance;
            return (map != null) ? map.GetHexVertexRadius() : AMapController.cDefaultHexRadius;
        }

        /// <summary>
        /// The ground offset of a position from a location's centre (the short way round the world
        /// when wrapped).
        /// </summary>
        protected Vector3 GetOffsetFromLocation(Vector3 position, ALocation loc, bool wrapped)
        {
            Vector3 offset = position - loc.transform.position;
            offset.y = 0f;
            if (wrapped && WorldSize.x > 0f)
            {
                if (offset.x > WorldSize.x * 0.5f)
                {
                    offset.x -= WorldSize.x;
                }
                else if (offset.x < -WorldSize.x * 0.5f)
                {
                    offset.x += WorldSize.x;
                }
            }
            return offset;
        }

        public TerrainData GetTerrainData(int chunkIndex)
        {
            return TerrainChunks[chunkIndex].Data;
        }

        public float GetHeightAt(Vector4 position)
        {
            return GetHeightAt(new Vector3(position.x, position.y, position.z));
        }

        public float GetHeightAt(Vector3 position)
        {
            // The chunk's height map under the position, sampled bilinearly and scaled to world height.
            if (TerrainChunks.Count == 0)
            {
                return 0f;
            }
            Vector3 wrapped = position;
            Vector3 wrapDelta = GetWrapDelta();
            if (wrapDelta.x > 0f)
            {
                wrapped.x = ((wrapped.x % wrapDelta.x) + wrapDelta.x) % wrapDelta.x;
            }
            int chunkIndex = GetTerrainChunkIndex(wrapped, false, false);
            if (chunkIndex < 0)
            {
                return 0f;
            }
            ATerrainChunk chunk = TerrainChunks[chunkIndex];
            Vector3 chunkPos = GetTerrainChunkPos(chunkIndex);
            int res = chunk.Data.heightmapResolution;
            float fx = Mathf.Clamp01((wrapped.x - chunkPos.x) / chunk.TerrainSizeUnit.x) * (res - 1);
            float fz = Mathf.Clamp01((wrapped.z - chunkPos.z) / chunk.TerrainSizeUnit.z) * (res - 1);
            int x0 = Mathf.Min(Mathf.FloorToInt(fx), res - 2);
            int z0 = Mathf.Min(Mathf.FloorToInt(fz), res - 2);
            float[,] h = chunk.Data.GetHeights(x0, z0, 2, 2);
            float tx = fx - x0;
            float tz = fz - z0;
            float height = Mathf.Lerp(Mathf.Lerp(h[0, 0], h[0, 1], tx), Mathf.Lerp(h[1, 0], h[1, 1], tx), tz);
            return height * TerrainHeight;
        }

        public float FindDistanceToHexBlendEdge(Vector3 texelPosition, ALocation fromLocation, int edgeDir, ATerrainTransition transition, out float fracAlongEdge, bool p5, bool p6)
        {
            // The distance of the texel from the edge's line (the hex side facing direction edgeDir), and
            // how far along that side it lies (0 at the side's counter-clockwise start, 1 at its end). The
            // offset from the location is taken the short way round the world when p6 is set. The side is
            // the plain hex side whatever the transition (p5: no rotation, the normals are shared).
            Vector3 offset = GetOffsetFromLocation(texelPosition, fromLocation, p6);
            float radius = GetHexRadius();
            float inner = radius * AMapController.cInnerRadiusFactor;
            Vector3 normal = GetEdgeNormal(edgeDir);
            int dir = ((edgeDir % 6) + 6) % 6;
            Vector3 start = AMapController.GetHexVertex((6 - dir) % 6, radius);
            Vector3 end = AMapController.GetHexVertex((7 - dir) % 6, radius);
            Vector3 along = (end - start).normalized;
            fracAlongEdge = Mathf.Clamp01(Vector3.Dot(offset - start, along) / radius);
            return Mathf.Abs(inner - Vector3.Dot(offset, normal));
        }

        public Vector3 GetWorldPosFromTerrainCoord(TerrainCoord coord, bool forAlphamap)
        {
            TerrainData data = GetTerrainData(coord.ChunkIndex);
            int res = forAlphamap ? data.alphamapResolution : data.heightmapResolution;
            return GetWorldPosFromTerrainCoord(coord, GetTerrainChunkPos(coord.ChunkIndex), res, res, forAlphamap);
        }

        public Vector3 GetWorldPosFromTerrainCoord(TerrainCoord coord, Vector3 chunkPos, int resolutionX, int resolutionY, bool forAlphamap)
        {
            // Texel x runs along the world x, texel y along the world z; the first and last texels sit on
            // the chunk's sides (the alphamap is laid out like the heightmap)
            float fx = (resolutionX > 1) ? (float)coord.X / (resolutionX - 1) : 0f;
            float fz = (resolutionY > 1) ? (float)coord.Y / (resolutionY - 1) : 0f;
            return new Vector3(chunkPos.x + fx * TerrainChunkDimensions.x, 0f, chunkPos.z + fz * TerrainChunkDimensions.y);
        }

        public Vector2 GetNoiseFractionFromWorldPos(Vector3 worldPos)
        {
            // Where the position lies across the world, 0..1 on each axis (x wrapped round the world)
            if (WorldSize.x <= 0f || WorldSize.y <= 0f)
            {
                return Vector2.zero;
            }
            float x = ((worldPos.x % WorldSize.x) + WorldSize.x) % WorldSize.x;
            float z = worldPos.z + ChunkOriginOffsetZ();
            return new Vector2(x / WorldSize.x, Mathf.Clamp01(z / WorldSize.y));
        }

        public bool IsTerrainCoordUnderWrap(TerrainCoord coord)
        {
            // A texel of the last column past the world's east side (it repeats the west of the world)
            ATerrainChunk chunk = TerrainChunks[coord.ChunkIndex];
            if (chunk.PartialWidth <= 0f)
            {
                return false;
            }
            int res = coord.IsAlpha ? chunk.Data.alphamapResolution : chunk.Data.heightmapResolution;
            float texelDimX = TerrainChunkDimensions.x / Mathf.Max(1, res - 1);
            Vector3 local = GetWorldPosFromTerrainCoord(coord, Vector3.zero, res, res, coord.IsAlpha);
            return IsTerrainCoordUnderWrap(local, chunk.PartialWidth, texelDimX);
        }

        public bool IsTerrainCoordUnderWrap(Vector3 localPos, float partialWidth, float texelDimX)
        {
            // More than half a texel past the part of the chunk inside the world (partialWidth 0: the
            // whole chunk is inside)
            return partialWidth > 0f && localPos.x - partialWidth > texelDimX * 0.5f;
        }

        public bool IsTerrainCoordInLocation(TerrainCoord coord, ALocation loc)
        {
            float hexFrac;
            float nearestEdgeDir;
            return IsTerrainCoordInLocation(GetWorldPosFromTerrainCoord(coord, coord.IsAlpha), loc, out hexFrac, out nearestEdgeDir);
        }

        public bool IsTerrainCoordInLocation(Vector3 worldPos, ALocation loc, out float hexFrac, out float nearestEdgeDir)
        {
            // hexFrac: the point's hex distance from the location's centre as a fraction of the inner
            // radius (1 on the sides); nearestEdgeDir: the side it lies nearest (a direction 0-5)
            hexFrac = float.MaxValue;
            nearestEdgeDir = -1f;
            if (loc == null)
            {
                return false;
            }
            Vector3 offset = GetOffsetFromLocation(worldPos, loc, true);
            float inner = GetHexRadius() * AMapController.cInnerRadiusFactor;
            float best = float.MinValue;
            for (int dir = 0; dir < 6; dir++)
            {
                float d = Vector3.Dot(offset, GetEdgeNormal(dir));
                if (d > best)
                {
                    best = d;
                    nearestEdgeDir = dir;
                }
            }
            hexFrac = best / inner;
            return hexFrac <= 1f + 0.0001f;
        }

        public void SetTerrainSize(int width, int height)
        {
            // Chunks of TerrainChunkDimensions world units covering the map of width x height hexes, each with
            // its own height and alpha maps.
            Reset();
            AMapController map = AMapController.Instance;
            float radius = (map != null) ? map.GetHexVertexRadius() : AMapController.cDefaultHexRadius;
            float inner = radius * AMapController.cInnerRadiusFactor;
            WorldSize = new Vector2(width * radius * 1.5f, (height + 0.5f) * inner * 2f);
            if (TerrainChunkDimensions.x <= 0f || TerrainChunkDimensions.y <= 0f)
            {
                TerrainChunkDimensions = new Vector2(cDefaultChunkSize, cDefaultChunkSize);
            }
            ChunkColumns = Mathf.Max(1, Mathf.CeilToInt(WorldSize.x / TerrainChunkDimensions.x));
            ChunkRows = Mathf.Max(1, Mathf.CeilToInt(WorldSize.y / TerrainChunkDimensions.y));
            for (int row = 0; row < ChunkRows; ++row)
            {
                for (int col = 0; col < ChunkColumns; ++col)
                {
                    ATerrainChunk chunk = new ATerrainChunk();
                    chunk.Data = new TerrainData();
                    chunk.Data.heightmapResolution = HeightmapResolution;
                    chunk.Data.alphamapResolution = AlphamapResolution;
                    chunk.Data.size = new Vector3(TerrainChunkDimensions.x, TerrainHeight, TerrainChunkDimensions.y);
                    chunk.TerrainSizeUnit = new Vector3(TerrainChunkDimensions.x, TerrainHeight, TerrainChunkDimensions.y);
                    // The last column may hang over the world's edge; only its part inside the world is shown.
                    float overhang = (col + 1) * TerrainChunkDimensions.x - WorldSize.x;
                    if (overhang > 0f)
                    {
                        chunk.PartialWidth = TerrainChunkDimensions.x - overhang;
                        chunk.PartialTexelWidth = Mathf.CeilToInt(chunk.PartialWidth / TerrainChunkDimensions.x * (HeightmapResolution - 1)) + 1;
                    }
                    TerrainChunks.Add(chunk);
                }
            }
        }

        public void GetTerrainTextureCoordsAlt(TerrainData terrainData, int chunkIndex, ALocation atLoc, bool p3, out int startTerrainCoordX, out int endTerrainCoordX, out int startTerrainCoordZ, out int endTerrainCoordZ)
        {
            // The texel rectangle of the chunk that covers the location's hex and, for heights, the band
            // just outside it that the location may sculpt; clamped to the chunk
            int res = p3 ? terrainData.alphamapResolution : terrainData.heightmapResolution;
            Vector3 chunkPos = GetTerrainChunkPos(chunkIndex);
            int wrapDirection;
            IsLocationWrappedOnChunk(chunkIndex, atLoc, out wrapDirection);
            Vector3 center = atLoc.transform.position + GetWrapDelta() * wrapDirection;
            float reach = GetHexRadius() * (p3 ? 1f : 1.2f);
            float texelX = TerrainChunkDimensions.x / Mathf.Max(1, res - 1);
            float texelZ = TerrainChunkDimensions.y / Mathf.Max(1, res - 1);
            startTerrainCoordX = Mathf.Clamp(Mathf.FloorToInt((center.x - reach - chunkPos.x) / texelX), 0, res - 1);
            endTerrainCoordX = Mathf.Clamp(Mathf.CeilToInt((center.x + reach - chunkPos.x) / texelX), 0, res - 1);
            startTerrainCoordZ = Mathf.Clamp(Mathf.FloorToInt((center.z - reach - chunkPos.z) / texelZ), 0, res - 1);
            endTerrainCoordZ = Mathf.Clamp(Mathf.CeilToInt((center.z + reach - chunkPos.z) / texelZ), 0, res - 1);
        }

        public Vector3 GetWrapDelta()
        {
            return new Vector3(WorldSize.x, 0f, 0f);
        }

        public List<int> GetFurthestColumnChunks(bool p0)
        {
            // The chunks of the westmost column (p0) or the eastmost one
            List<int> results = new List<int>();
            if (ChunkColumns <= 0)
            {
                return results;
            }
            int col = p0 ? 0 : ChunkColumns - 1;
            for (int row = 0; row < ChunkRows; row++)
            {
                results.Add(row * ChunkColumns + col);
            }
            return results;
        }

        public bool AddTerrainMapsToMaterial(Material mat)
        {
            // The material learns the terrain's layout (world size, chunk grid and size, height); false while
            // there is no terrain yet
            if (mat == null || TerrainChunks.Count == 0)
            {
                return false;
            }
            mat.SetVector("_TerrainWorldSize", new Vector4(WorldSize.x, TerrainHeight, WorldSize.y, 0f));
            mat.SetVector("_TerrainChunkGrid", new Vector4(ChunkColumns, ChunkRows, TerrainChunkDimensions.x, TerrainChunkDimensions.y));
            mat.SetFloat("_TerrainOriginOffsetZ", ChunkOriginOffsetZ());
            return true;
        }

        public List<int> GetTerrainOverlapChunksForBounds(Bounds bounds)
        {
            // Every chunk whose ground rectangle meets the bounds' (x taken round the world)
            List<int> results = new List<int>();
            if (TerrainChunks.Count == 0)
            {
                return results;
            }
            float originZ = ChunkOriginOffsetZ();
            int rowMin = Mathf.Clamp(Mathf.FloorToInt((bounds.min.z + originZ) / TerrainChunkDimensions.y), 0, ChunkRows - 1);
            int rowMax = Mathf.Clamp(Mathf.FloorToInt((bounds.max.z + originZ) / TerrainChunkDimensions.y), 0, ChunkRows - 1);
            int colMin = Mathf.FloorToInt(bounds.min.x / TerrainChunkDimensions.x);
            int colMax = Mathf.FloorToInt(bounds.max.x / TerrainChunkDimensions.x);
            if (colMax - colMin >= ChunkColumns)
            {
                colMin = 0;
                colMax = ChunkColumns - 1;
            }
            for (int row = rowMin; row <= rowMax; row++)
            {
                for (int c = colMin; c <= colMax; c++)
                {
                    int col = ((c % ChunkColumns) + ChunkColumns) % ChunkColumns;
                    int index = row * ChunkColumns + col;
                    if (!results.Contains(index))
                    {
                        results.Add(index);
                    }
                }
            }
            return results;
        }

        public List<TerrainCoord> GetTerrainCoordsInWorldBounds(int chunkIndex, int resolution, Bounds bounds, ALocation locToFlatten)
        {
            // The chunk's texels (of the given resolution) whose ground position lies inside the bounds'
            // ground rectangle; locToFlatten's own texels are told apart later (IsTerrainCoordInLocation)
            List<TerrainCoord> results = new List<TerrainCoord>();
            Vector3 chunkPos = GetTerrainChunkPos(chunkIndex);
            for (int y = 0; y < resolution; y++)
            {
                for (int x = 0; x < resolution; x++)
                {
                    TerrainCoord coord = new TerrainCoord(x, y, chunkIndex);
                    Vector3 pos = GetWorldPosFromTerrainCoord(coord, chunkPos, resolution, resolution, false);
                    if (pos.x >= bounds.min.x && pos.x <= bounds.max.x && pos.z >= bounds.min.z && pos.z <= bounds.max.z)
                    {
                        results.Add(coord);
                    }
                }
            }
            return results;
        }

        public void SetHeights(int chunkIndex, TerrainData terrainData, int startTerrainCoordX, int startTerrainCoordZ, float[,] heights)
        {
            terrainData.SetHeights(startTerrainCoordX, startTerrainCoordZ, heights);
            TerrainChunks[chunkIndex].IsHeightMapNewThisFrame = true;
        }

        public void SmoothHeightField(float[,] originalHeights, byte[,] smoothed, int columns, int rows, int p4)
        {
            // p4 passes of a 3x3 box blur over the texels flagged in smoothed (arrays are [rows, columns]);
            // unflagged texels keep their heights and still feed their neighbours
            int rowCount = Mathf.Min(rows, originalHeights.GetLength(0));
            int colCount = Mathf.Min(columns, originalHeights.GetLength(1));
            for (int pass = 0; pass < p4; pass++)
            {
                float[,] source = (float[,])originalHeights.Clone();
                for (int r = 0; r < rowCount; r++)
                {
                    for (int c = 0; c < colCount; c++)
                    {
                        if (smoothed[r, c] == 0)
                        {
                            continue;
                        }
                        float sum = 0f;
                        int count = 0;
                        for (int dr = -1; dr <= 1; dr++)
                        {
                            for (int dc = -1; dc <= 1; dc++)
                            {
                                int rr = r + dr;
                                int cc = c + dc;
                                if (rr < 0 || rr >= rowCount || cc < 0 || cc >= colCount)
                                {
                                    continue;
                                }
                                sum += source[rr, cc];
                                count++;
                            }
                        }
                        originalHeights[r, c] = sum / count;
                    }
                }
            }
        }

        public void SetHeightsDelayLOD(int chunkIndex, TerrainData terrainData, int startTerrainCoordX, int startTerrainCoordZ, float[,] originalHeights)
        {
            // No level of detail headless: the heights are set at once.
            SetHeights(chunkIndex, terrainData, startTerrainCoordX, startTerrainCoordZ, originalHeights);
        }

        public void SetAlphamaps(int chunkIndex, TerrainData terrainData, int startTerrainCoordX, int startTerrainCoordZ, float[,,] originalAlphas)
        {
            terrainData.SetAlphamaps(startTerrainCoordX, startTerrainCoordZ, originalAlphas);
            TerrainChunks[chunkIndex].IsTextureMapNewThisFrame = true;
        }

        public void IsLocationWrappedOnChunk(int chunkIndex, ALocation fromLoc, out int wrapDirection)
        {
            // As APerTexelTerrainData tells it: a location in the westmost chunk column seen from a chunk of
            // the eastmost one is wrapped by +1, the other way round by -1, otherwise 0
            wrapDirection = 0;
            int fromChunkIndex = GetTerrainChunkIndex(fromLoc.transform.position, false, false);
            if (fromChunkIndex < 0 || chunkIndex == fromChunkIndex || ChunkColumns <= 1)
            {
                return;
            }
            int fromCol = fromChunkIndex % ChunkColumns;
            int col = chunkIndex % ChunkColumns;
            if (fromCol == 0 && col == ChunkColumns - 1)
            {
                wrapDirection = 1;
            }
            else if (fromCol == ChunkColumns - 1 && col == 0)
            {
                wrapDirection = -1;
            }
        }

        public Vector3 GetTerrainChunkPos(int chunkIndex)
        {
            int col = chunkIndex % ChunkColumns;
            int row = chunkIndex / ChunkColumns;
            return new Vector3(col * TerrainChunkDimensions.x, 0f, row * TerrainChunkDimensions.y - ChunkOriginOffsetZ());
        }

        public ALocation DoesAdjacentTerrainCoordNeedSculpt(ALocation loc, float terrainCoordPosMin, float terrainCoordPosMax, float p3, bool p4)
        {
            // A point just outside the location (hex distance up to 1 + p3 inner radii, on the side
            // terrainCoordPosMax names; see IsTerrainCoordInLocation) is sculpted with it when a neighbour is
            // there and, with p4, when the location's height transition toward that neighbour overflows
            if (loc == null || terrainCoordPosMin <= 1f || terrainCoordPosMin > 1f + p3 || terrainCoordPosMax < 0f)
            {
                return null;
            }
            ALocation adjLoc = loc.GetAdjacentLocation(Mathf.RoundToInt(terrainCoordPosMax));
            if (adjLoc == null)
            {
                return null;
            }
            if (p4)
            {
                ATerrainType fromType = loc.GetTerrainType();
                ATerrainType toType = adjLoc.GetTerrainType();
                ATerrainTransition transition = (fromType != null && toType != null) ? fromType.GetTransitionTo(toType.ID, true, false) : null;
                if (transition == null || !transition.AllowOverflow)
                {
                    return null;
                }
            }
            return adjLoc;
        }

        public int GetTerrainChunkIndex(Vector3 posFromLocation, bool p1, bool p2)
        {
            // p1: wrap the position round the world first; p2: clamp positions outside the map to the nearest
            // chunk instead of answering -1.
            if (TerrainChunks.Count == 0)
            {
                return -1;
            }
            float x = posFromLocation.x;
            if (p1 && WorldSize.x > 0f)
            {
                x = ((x % WorldSize.x) + WorldSize.x) % WorldSize.x;
            }
            int col = Mathf.FloorToInt(x / TerrainChunkDimensions.x);
            int row = Mathf.FloorToInt((posFromLocation.z + ChunkOriginOffsetZ()) / TerrainChunkDimensions.y);
            if (col < 0 || col >= ChunkColumns || row < 0 || row >= ChunkRows)
            {
                if (!p2)
                {
                    return -1;
                }
                col = Mathf.Clamp(col, 0, ChunkColumns - 1);
                row = Mathf.Clamp(row, 0, ChunkRows - 1);
            }
            return row * ChunkColumns + col;
        }

        public Vector3 GetNormalAt(Vector3 position)
        {
            // From the height differences one texel either side along x and z
            if (TerrainChunks.Count == 0)
            {
                return Vector3.up;
            }
            float step = TerrainChunkDimensions.x / Mathf.Max(1, HeightmapResolution - 1);
            float dx = GetHeightAt(position + new Vector3(step, 0f, 0f)) - GetHeightAt(position - new Vector3(step, 0f, 0f));
            float dz = GetHeightAt(position + new Vector3(0f, 0f, step)) - GetHeightAt(position - new Vector3(0f, 0f, step));
            return new Vector3(-dx, 2f * step, -dz).normalized;
        }

        public void Reset()
        {
            TerrainChunks.Clear();
            ChunkColumns = 0;
            ChunkRows = 0;
            WorldSize = Vector2.zero;
        }

        public List<float[,]> CaptureHeights()
        {
            List<float[,]> results = new List<float[,]>();
            foreach (ATerrainChunk chunk in TerrainChunks)
            {
                int res = chunk.Data.heightmapResolution;
                results.Add(chunk.Data.GetHeights(0, 0, res, res));
            }
            return results;
        }

        public List<ATerrainAlphaMapState> CaptureAlphaMaps()
        {
            // Only the non-zero weights are kept: flat index (y, x, layer) and value.
            List<ATerrainAlphaMapState> results = new List<ATerrainAlphaMapState>();
            foreach (ATerrainChunk chunk in TerrainChunks)
            {
                ATerrainAlphaMapState state = new ATerrainAlphaMapState();
                int res = chunk.Data.alphamapResolution;
                float[,,] alphas = chunk.Data.GetAlphamaps(0, 0, res, res);
                int layers = alphas.GetLength(2);
                for (int y = 0; y < res; ++y)
                {
                    for (int x = 0; x < res; ++x)
                    {
                        for (int l = 0; l < layers; ++l)
                        {
                            if (alphas[y, x, l] != 0f)
                            {
                                state.ChunkAlphaMapIndex.Add((y * res + x) * layers + l);
                                state.ChunkAlphaMapValue.Add(alphas[y, x, l]);
                            }
                        }
                    }
                }
                results.Add(state);
            }
            return results;
        }

        public void ApplyHeights(List<float[,]> chunkHeights)
        {
            for (int i = 0; i < chunkHeights.Count && i < TerrainChunks.Count; ++i)
            {
                SetHeights(i, TerrainChunks[i].Data, 0, 0, chunkHeights[i]);
            }
        }

        public void ApplyAlphaMaps(List<ATerrainAlphaMapState> chunkAlphaMapData)
        {
            for (int i = 0; i < chunkAlphaMapData.Count && i < TerrainChunks.Count; ++i)
            {
                TerrainData data = TerrainChunks[i].Data;
                int res = data.alphamapResolution;
                int layers = data.GetAlphamaps(0, 0, 1, 1).GetLength(2);
                float[,,] alphas = new float[res, res, layers];
                ATerrainAlphaMapState state = chunkAlphaMapData[i];
                for (int e = 0; e < state.ChunkAlphaMapIndex.Count && e < state.ChunkAlphaMapValue.Count; ++e)
                {
                    int index = state.ChunkAlphaMapIndex[e];
                    int l = index % layers;
                    int x = (index / layers) % res;
                    int y = index / layers / res;
                    if (y < res)
                    {
                        alphas[y, x, l] = state.ChunkAlphaMapValue[e];
                    }
                }
                SetAlphamaps(i, data, 0, 0, alphas);
            }
        }
    }
}
