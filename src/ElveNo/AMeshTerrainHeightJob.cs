/*
 * Builds per-texel blend data for one terrain chunk around a hex location in parallel, then turns
 * that data into heights. The constructor allocates the native arrays and reads the chunk sizes.
 * Execute runs once per texel: it decides whether the texel belongs to the center location or to a
 * neighbor that needs sculpting, then fills the texel's six direction records through
 * AMeshTerrainJobHelper. After the job completes, GetHeight averages the per-edge heights, and
 * Dispose releases the TempJob arrays.
 */
using ElveNo;
using Ceras;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace ElveNo {
    public struct AMeshTerrainHeightJob : IJobParallelFor {
        public int HeightMapResolution;
        public int ChunkIndex;
        public Vector3 TerrainChunkPos;
        public Vector2Int StartTerrainCoord;
        /// <summary>
        /// Only the y component is used here, as the row length that splits a flat texel index:
        /// index 23 with a y dimension of 10 gives x 2 and y 3, before StartTerrainCoord is added.
        /// </summary>
        public Vector2Int HeightArrayDims;
        public float PartialWidth;
        public Vector2 TerrainTexelDims;

        // these are large, mostly static arrays we pass into jobs each run loop
        [NativeDisableParallelForRestriction]
        public NativeArray<ANativeLocation> NativeLocations; // all adj locations per dir loc, created in 1 pass.  directionIndex * (6 adj + 1 axial), then 6 adjs after for the center location, 6 adjs after for the first dir loc, etc
        public NativeArray<ATexelJobData> TexelData; // one per texel coordinate x and y on the grid
        /// <summary>
        /// Each Execute writes slots texelIndex*6 through texelIndex*6+5, which lie outside its own
        /// index. No two texels share slots.
        /// </summary>
        [NativeDisableParallelForRestriction]
        public NativeArray<ATexelAdjacentJobData> AdjacentData; // 6 directions per texel coordinate

        public bool IsForHeights;
        public bool IsForTextures;
        public bool IsRevealed;
        public int WrapDirection;

        /// <summary>
        /// Allocates the three TempJob arrays and builds the location table before scheduling, so
        /// every constructed job needs a matching Dispose.
        /// </summary>
        public AMeshTerrainHeightJob(int texelCount, ALocation atLoc, Vector2Int startTerrainCoords, Vector2Int heightArrayDims, int chunkIndex, bool isRevealed) {
            IsForHeights = true;
            IsForTextures = false;
            IsRevealed = isRevealed;
            ChunkIndex = chunkIndex;
            StartTerrainCoord = startTerrainCoords;
            HeightArrayDims = heightArrayDims;
            AMeshTerrainJobHelper.CreateNativeArrays(texelCount, atLoc, out TexelData, out AdjacentData, out NativeLocations);
            AMeshTerrainJobHelper.GetTerrainChunkData(IsForHeights, ChunkIndex, atLoc, out WrapDirection, out TerrainChunkPos, out HeightMapResolution, out PartialWidth, out TerrainTexelDims);
        }

        /// <summary>
        /// ATexelJobData is read by value, so every path writes its copy back. The in-location path
        /// does so inside UpdateTexelAdjacentData at texelData.Index, which is why Index is set
        /// first.
        /// </summary>
        public void Execute(int texelIndex) {
            AMeshTerrain contr = AMeshTerrain.Instance;
            ATexelJobData texelData = TexelData[texelIndex];
            texelData.Index = texelIndex;
            // Hidden texels skip all geometry work when blackmap terrain is forced flat, and
            // GetHeight then returns the fixed blackmap height for them.
            if (!IsRevealed && contr.ForceBlackmapTerrainFlat) {
                texelData.UseBlackmap = true;
                TexelData[texelIndex] = texelData;
                return;
            }
            Vector3 texelCoordPos = AMeshTerrainJobHelper.GetTerrainCoordPosition(IsForHeights, texelIndex, ChunkIndex, HeightArrayDims.y, StartTerrainCoord, TerrainChunkPos, HeightMapResolution);
            ANativeLocation atNativeLoc;
            int locToSculptDir;
            bool isInLoc = AMeshTerrainJobHelper.IsTexelInLocation(IsForHeights, PartialWidth, TerrainTexelDims.x, TerrainChunkPos, texelCoordPos, ref NativeLocations, out atNativeLoc, out locToSculptDir);
            if (!isInLoc) {
                texelData.ShouldUpdateTexel = false;
                TexelData[texelIndex] = texelData;
                return;
            }
            AMeshTerrainJobHelper.UpdateTexelAdjacentData(ref texelData, texelCoordPos, atNativeLoc, locToSculptDir, WrapDirection, IsForHeights, ref NativeLocations, ref TexelData, ref AdjacentData);
        }

        /// <summary>
        /// The three arrays are allocated together, so checking NativeLocations alone guards
        /// against disposing twice or disposing a default-constructed job.
        /// </summary>
        public void Dispose() {
            if(!NativeLocations.IsCreated) {
                return;
            }
            NativeLocations.Dispose();
            TexelData.Dispose();
            AdjacentData.Dispose();
        }

        public bool IsInLocation(int index) {
            return TexelData[index].ShouldUpdateTexel;
        }

        /// <summary>
        /// Reads results after the job has completed. Only used directions whose overflow flag
        /// matches the texel's are counted. For example, weights 1 and 0.5 with heights 2 and 4
        /// give (2 + 2) / 1.5 ≈ 2.67.
        /// </summary>
        public float GetHeight(int texelIndex) {
            ATexelJobData texelData = TexelData[texelIndex];
            if (texelData.UseBlackmap) {
                return AMeshTerrain.Instance.cBlackmapTerrainHeight;
            }
            ATileCoord atLocTileCoord = AMeshTerrainJobHelper.GetNativeLocationTileCoord(ref NativeLocations, texelData.LocToSculptDirection);
            ALocation atLoc = AMapController.Instance.GetLocation(atLocTileCoord);
            float totalHeight = 0;
            float totalWeight = 0;
            int weightedDir = -1;
            float weightedDirWeight = -1;
            for (int i = 0; i < 6; ++i) {
                int adjDataIndex = texelIndex*6 + i;
                ATexelAdjacentJobData adjData = AdjacentData[adjDataIndex];
                if (!adjData.IsUsed || texelData.IsInOverflow != adjData.IsOverflowEdge) {
                    continue;
                }
                    
                float adjHeight = GetHeightForEdge(atLoc, texelData, adjData, texelData.LocToSculptDirection, i);
                totalWeight += adjData.AdjWeight;
                totalHeight += adjHeight*adjData.AdjWeight;
                if (weightedDir == -1) {
                    weightedDir = i;
                    weightedDirWeight = adjData.AdjWeight;
                }
                else if (weightedDirWeight < adjData.AdjWeight) {
                    weightedDir = i;
                    weightedDirWeight = adjData.AdjWeight;
                }
            }
                
            // A direction can be marked used while carrying zero weight, such as a weighted edge
            // in overflow. In that case the heaviest one, where the first wins ties, supplies the
            // height alone. With no used direction at all, the height is 0.
            if (totalWeight == 0 && weightedDir != -1) {
                ATexelAdjacentJobData adjData = AMeshTerrainJobHelper.GetTexelAdjacentJobData(ref AdjacentData, texelIndex, weightedDir);
                return GetHeightForEdge(atLoc, texelData, adjData, texelData.LocToSculptDirection, weightedDir);
            }
            if (totalWeight == 0) {
                return 0;
            }
            return totalHeight/totalWeight;
        }

        public float GetHeightForEdge(ALocation fromLocation, ATexelJobData texelData, ATexelAdjacentJobData adjData, int locToSculptDir, int adjDir) {
            Vector3 texelCoordPos = texelData.WorldPosition;
            ATileCoord adjLocTileCoord = AMeshTerrainJobHelper.GetNativeLocationTileCoord(ref NativeLocations, locToSculptDir, adjDir);
            ALocation adjLoc = AMapController.Instance.GetLocation(adjLocTileCoord);
            float fromHeight = ATerrainType.GetTerrainHeightForLocation(fromLocation, adjLoc, texelCoordPos, adjData.AdjDistance, adjDir);
            if ((!texelData.IsTexelInTransition && !adjData.IsOverflowEdge) || adjLoc == null) {
                return fromHeight;
            }
            // The neighbor's own height is taken looking back the opposite way at zero distance:
            // (adjDir + 3) % 6 turns direction 1 into 4.
            float adjHeight = ATerrainType.GetTerrainHeightForLocation(adjLoc, fromLocation, texelCoordPos, 0, (adjDir + 3) % 6);
            if (!texelData.IsTexelInTransition && adjData.IsOverflowEdge) {
                return adjHeight;
            }
            ATerrainTransition adjTransition = AMeshTerrainJobHelper.GetAdjacentTransition(IsForHeights, ref NativeLocations, fromLocation, locToSculptDir, adjDir);
            if (adjTransition == null && !adjData.IsOverflowEdge) {
                return fromHeight;
            }
            if (adjTransition == null && adjData.IsOverflowEdge) {
                return adjHeight;
            }
            // Inverted transitions flip the blend: with a weight of 0.25 from 10 toward 20, the
            // result is 17.5 instead of 12.5.
            float blendWeight = adjData.BlendWeight;
            if (adjTransition.IsInverted()) {
                blendWeight = 1-blendWeight;
            }
            return Mathf.Lerp(fromHeight, adjHeight, blendWeight);
        }

    }
}
