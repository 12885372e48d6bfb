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
            throw new NotImplementedException("unwritten: AMeshTerrain.GetHeightAt");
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
            throw new NotImplementedException("unwritten: AMeshTerrain.SetTerrainSize");
        }

        public void GetTerrainTextureCoordsAlt(TerrainData terrainData, int chunkIndex, ALocation atLoc, bool p3, out int startTerrainCoordX, out int endTerrainCoordX, out int startTerrainCoordZ, out int endTerrainCoordZ)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetTerrainTextureCoordsAlt");
        }

        public Vector3 GetWrapDelta()
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetWrapDelta");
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
            throw new NotImplementedException("unwritten: AMeshTerrain.SetHeights");
        }

        public void SmoothHeightField(float[,] originalHeights, byte[,] smoothed, int columns, int rows, int p4)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.SmoothHeightField");
        }

        public void SetHeightsDelayLOD(int chunkIndex, TerrainData terrainData, int startTerrainCoordX, int startTerrainCoordZ, float[,] originalHeights)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.SetHeightsDelayLOD");
        }

        public void SetAlphamaps(int chunkIndex, TerrainData terrainData, int startTerrainCoordX, int startTerrainCoordZ, float[,,] originalAlphas)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.SetAlphamaps");
        }

        public void IsLocationWrappedOnChunk(int chunkIndex, ALocation fromLoc, out int wrapDirection)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.IsLocationWrappedOnChunk");
        }

        public Vector3 GetTerrainChunkPos(int chunkIndex)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetTerrainChunkPos");
        }

        public ALocation DoesAdjacentTerrainCoordNeedSculpt(ALocation loc, float terrainCoordPosMin, float terrainCoordPosMax, float p3, bool p4)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.DoesAdjacentTerrainCoordNeedSculpt");
        }

        public int GetTerrainChunkIndex(Vector3 posFromLocation, bool p1, bool p2)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetTerrainChunkIndex");
        }

        public Vector3 GetNormalAt(Vector3 position)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.GetNormalAt");
        }

        public void Reset()
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.Reset");
        }

        public List<float[,]> CaptureHeights()
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.CaptureHeights");
        }

        public List<ATerrainAlphaMapState> CaptureAlphaMaps()
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.CaptureAlphaMaps");
        }

        public void ApplyHeights(List<float[,]> chunkHeights)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.ApplyHeights");
        }

        public void ApplyAlphaMaps(List<ATerrainAlphaMapState> chunkAlphaMapData)
        {
            throw new NotImplementedException("unwritten: AMeshTerrain.ApplyAlphaMaps");
        }
    }
}
