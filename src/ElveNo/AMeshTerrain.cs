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
            throw new NotImplementedException("unwritten: AMeshTerrain.FindDistanceToHexBlendEdge");
        }

        public Vector3 GetWorldPosFromTerrainCoord(TerrainCoord coord, bool forAlphamap)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetWorldPosFromTerrainCoord");
        }

        public Vector3 GetWorldPosFromTerrainCoord(TerrainCoord coord, Vector3 chunkPos, int resolutionX, int resolutionY, bool forAlphamap)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetWorldPosFromTerrainCoord");
        }

        public Vector2 GetNoiseFractionFromWorldPos(Vector3 worldPos)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetNoiseFractionFromWorldPos");
        }

        public bool IsTerrainCoordUnderWrap(TerrainCoord coord)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.IsTerrainCoordUnderWrap");
        }

        public bool IsTerrainCoordUnderWrap(Vector3 localPos, float partialWidth, float texelDimX)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.IsTerrainCoordUnderWrap");
        }

        public bool IsTerrainCoordInLocation(TerrainCoord coord, ALocation loc)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.IsTerrainCoordInLocation");
        }

        public bool IsTerrainCoordInLocation(Vector3 worldPos, ALocation loc, out float minDist, out float maxDist)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.IsTerrainCoordInLocation");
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
            throw new NotImplementedException("unwritten: AMeshTerrain.GetTerrainTextureCoordsAlt");
        }

        public Vector3 GetWrapDelta()
        {
            return new Vector3(WorldSize.x, 0f, 0f);
        }

        public List<int> GetFurthestColumnChunks(bool p0)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetFurthestColumnChunks");
        }

        public bool AddTerrainMapsToMaterial(Material mat)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.AddTerrainMapsToMaterial");
        }

        public List<int> GetTerrainOverlapChunksForBounds(Bounds bounds)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetTerrainOverlapChunksForBounds");
        }

        public List<TerrainCoord> GetTerrainCoordsInWorldBounds(int chunkIndex, int resolution, Bounds bounds, ALocation locToFlatten)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetTerrainCoordsInWorldBounds");
        }

        public void SetHeights(int chunkIndex, TerrainData terrainData, int startTerrainCoordX, int startTerrainCoordZ, float[,] heights)
        {
            terrainData.SetHeights(startTerrainCoordX, startTerrainCoordZ, heights);
            TerrainChunks[chunkIndex].IsHeightMapNewThisFrame = true;
        }

        public void SmoothHeightField(float[,] originalHeights, byte[,] smoothed, int columns, int rows, int p4)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.SmoothHeightField");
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
            throw new NotImplementedException("unwritten: AMeshTerrain.IsLocationWrappedOnChunk");
        }

        public Vector3 GetTerrainChunkPos(int chunkIndex)
        {
            int col = chunkIndex % ChunkColumns;
            int row = chunkIndex / ChunkColumns;
            return new Vector3(col * TerrainChunkDimensions.x, 0f, row * TerrainChunkDimensions.y - ChunkOriginOffsetZ());
        }

        public ALocation DoesAdjacentTerrainCoordNeedSculpt(ALocation loc, float terrainCoordPosMin, float terrainCoordPosMax, float p3, bool p4)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.DoesAdjacentTerrainCoordNeedSculpt");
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
            throw new NotImplementedException("unwritten: AMeshTerrain.GetNormalAt");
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
