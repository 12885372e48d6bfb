/*
 * Supplies the index arithmetic and per-texel steps behind the terrain height job. Neighborhood
 * data lives in a flat table of seven blocks of seven locations, filled on the calling thread by
 * SetAdjacentTileCoords, while per-texel adjacency uses six slots per texel. For each texel,
 * UpdateTexelAdjacentData first decides overflow. Then, for every direction, it computes a
 * direction weight, a blend-edge distance and a distance weight in that order, each step gated by
 * flags the previous one set. Finally, ValidateDirectionWeights patches overflow texels left
 * without weight.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace ElveNo {
    public static class AMeshTerrainJobHelper {
        /// <summary>
        /// Slot for direction adjDir of one texel; texel 5, direction 2 is entry 32.
        /// </summary>
        public static ATexelAdjacentJobData GetTexelAdjacentJobData(
            ref NativeArray<ATexelAdjacentJobData> adjDataArray, int texelIndex, int adjDir) {
            int dataIndex = texelIndex * 6;
            return adjDataArray[dataIndex + adjDir];
        }

        public static void SetTexelAdjacentJobData(
            ref NativeArray<ATexelAdjacentJobData> adjDataArray, ATexelAdjacentJobData adjData, int texelIndex, int adjDir) {
            int dataIndex = texelIndex * 6 + adjDir;
            adjDataArray[dataIndex] = adjData;
        }

        /// <summary>
        /// The default adjDir of -1 returns the block's own location rather than a neighbor. For
        /// example, dirIndex 0 with adjDir 5 gives 7 + 6 = 13, and dirIndex -1 with adjDir -1 gives
        /// 0, the center.
        /// </summary>
        public static ANativeLocation GetNativeLocation(ref NativeArray<ANativeLocation> nativeLocations, int dirIndex, int adjDir = -1) {
            int arrayIndex = (dirIndex + 1) * 7;
            int adjArrayOffset = adjDir + 1;
            return nativeLocations[arrayIndex + adjArrayOffset];
        }

        public static ATileCoord GetNativeLocationTileCoord(ref NativeArray<ANativeLocation> nativeLocations, int dirIndex, int adjDir = -1) {
            ANativeLocation nativeLoc = GetNativeLocation(ref nativeLocations, dirIndex, adjDir);
            return nativeLoc.TileCoord;
        }

        public static Vector3 GetNativeLocationPosition(ref NativeArray<ANativeLocation> nativeLocations, int dirIndex, int adjDir = -1) {
            ANativeLocation nativeLoc = GetNativeLocation(ref nativeLocations, dirIndex, adjDir);
            return nativeLoc.WorldPosition;
        }

        /// <summary>
        /// Copies a block's six neighbors into a managed array, skipping the block's own location
        /// at its first entry.
        /// </summary>
        public static ANativeLocation[] GetAdjacentNativeLocations(ref NativeArray<ANativeLocation> nativeLocations, int dirIndex) {
            int arrayIndex = (dirIndex + 1) * 7;
            NativeSlice<ANativeLocation> slicedLocations = new NativeSlice<ANativeLocation>(nativeLocations, arrayIndex + 1, 6);
            return slicedLocations.ToArray();
        }

        /// <summary>
        /// A missing location still fills its slot, with an invalid coordinate and a
        /// negative-infinity position, so every index of the table is written.
        /// </summary>
        public static ALocation AddAdjacentData(int index, ATileCoord tileCoord, ref NativeArray<ANativeLocation> nativeLocs) {
            ALocation loc = AMapController.Instance.GetLocation(tileCoord);
            if (loc == null) {
                nativeLocs[index] = new ANativeLocation(ATileCoord.MakeInvalid(), Vector3.negativeInfinity);
                return null;
            }
            nativeLocs[index] = new ANativeLocation(tileCoord, loc.transform.position);
            return loc;
        }

        /// <summary>
        /// Both texel arrays start zeroed because NativeArray clears memory by default. The
        /// per-direction steps rely on this, since AdjWeight, IsUsed and IsDistanceUpdated are only
        /// ever assigned conditionally.
        /// </summary>
        public static void CreateNativeArrays(int texelCount, ALocation fromLoc, out NativeArray<ATexelJobData> texelData, out NativeArray<ATexelAdjacentJobData> adjData, out NativeArray<ANativeLocation> nativeLocs) {
            texelData = new NativeArray<ATexelJobData>(texelCount, Allocator.TempJob);
            adjData = new NativeArray<ATexelAdjacentJobData>(texelCount * 6, Allocator.TempJob);
            SetAdjacentTileCoords(fromLoc, out nativeLocs);
        }

        /// <summary>
        /// Texel size is the chunk size divided by resolution minus one, since N samples span N - 1
        /// intervals. A 1000-unit chunk at resolution 513 gives about 1.95 units per texel.
        /// </summary>
        public static void GetTerrainChunkData(bool isForHeights, int chunkIndex, ALocation fromLoc, out int wrapDirection, out Vector3 terrainChunkPos, out int textureResolution, out float partialWidth, out Vector2 terrainTexelDims) {
            AMeshTerrain.Instance.IsLocationWrappedOnChunk(chunkIndex, fromLoc, out wrapDirection);
            terrainChunkPos = AMeshTerrain.Instance.GetTerrainChunkPos(chunkIndex);
            TerrainData terrainData = AMeshTerrain.Instance.GetTerrainData(chunkIndex);
            partialWidth = AMeshTerrain.Instance.TerrainChunks[chunkIndex].PartialWidth;
            if (isForHeights) {
                textureResolution = terrainData.heightmapResolution;
            } else {
                textureResolution = terrainData.alphamapResolution;
            }
            terrainTexelDims = AMeshTerrain.Instance.TerrainChunkDimensions / new Vector2(textureResolution - 1, textureResolution - 1);
        }

        /// <summary>
        /// The table holds 7 + 6 * 7 = 49 entries: block 0 for the center and its ring, then one
        /// block per direction. List position i is stored as direction i, so this numbering must
        /// match what GetDeltaDirection returns for the lookups in IsTexelInLocation.
        /// </summary>
        public static void SetAdjacentTileCoords(ALocation atLoc, out NativeArray<ANativeLocation> nativeLocs) {
            nativeLocs = new NativeArray<ANativeLocation>(7 + 6 * 7, Allocator.TempJob);
            SetAdjacentDataForTileCoord(-1, atLoc.TileCoord, ref nativeLocs);
            List<ATileCoord> adjLocs = AMapController.GetAdjacentCoords(atLoc.TileCoord);
            for (int i = 0; i < 6; ++i) {
                ATileCoord adjTileCoord = adjLocs[i];
                SetAdjacentDataForTileCoord(i, adjTileCoord, ref nativeLocs);                
            }
            
        }

        /// <summary>
        /// Only block heads get their edge transition caches and contour variation prepared here,
        /// before the job runs. The neighbors of neighbors are just recorded.
        /// </summary>
        public static void SetAdjacentDataForTileCoord(int adjIndex, ATileCoord tileCoord, ref NativeArray<ANativeLocation> nativeLocs) {
            int arrayIndex = (adjIndex + 1) * 7;
            ALocation loc = AddAdjacentData(arrayIndex, tileCoord, ref nativeLocs);
            if (loc != null) {
                loc.CreateCachedEdgeTransitionValues();
                loc.UpdateCachedEdgeTransitionMatrices();
                loc.SetContourVariation();
            }
            List<ATileCoord> adjLocs = AMapController.GetAdjacentCoords(tileCoord);
            for (int j = 1; j <= 6; ++j) {
                int dataIndex = arrayIndex + j;
                ATileCoord adjTileCoord = adjLocs[j - 1];
                AddAdjacentData(dataIndex, adjTileCoord, ref nativeLocs);
            }
        }

        /// <summary>
        /// The flat index splits with y varying fastest: index 23 with arrayYDim 10 gives x 2 and y
        /// 3.
        /// </summary>
        public static void GetTexelArrayXY(int texelIndex, int arrayYDim, out int x, out int y) {
            x = texelIndex / arrayYDim;
            y = texelIndex - x * arrayYDim;
        }

        public static void GetChunkArrayXY(int texelIndex, int arrayYDim, Vector2Int startTerrainCoord, out int x, out int y) {
            GetTexelArrayXY(texelIndex, arrayYDim, out x, out y);
            x = x + startTerrainCoord.x;
            y = y + startTerrainCoord.y;
        }

        public static Vector3 GetTerrainCoordPosition(bool isForHeights, int texelIndex, int chunkIndex, int arrayYDim, Vector2Int startTerrainCoord, Vector3 terrainChunkPos, int textureResolution) {
            int x, y;
            GetChunkArrayXY(texelIndex, arrayYDim, startTerrainCoord, out x, out y);
            TerrainCoord terCoord = new TerrainCoord(x, y, chunkIndex, !isForHeights);
            return AMeshTerrain.Instance.GetWorldPosFromTerrainCoord(terCoord, terrainChunkPos, textureResolution, textureResolution, !isForHeights);
        }

        /// <summary>
        /// Texels under the chunk's wrapped part are rejected first. A texel inside the center
        /// location returns true with the center block. Only for heights can a texel outside the
        /// center be claimed by the neighbor that DoesAdjacentTerrainCoordNeedSculpt returns; the
        /// delta direction then switches nativeLoc to that neighbor's block.
        /// </summary>
        public static bool IsTexelInLocation(bool isForHeights, float chunkPartialWidth, float texelDimX, Vector3 terrainChunkPos, Vector3 terrainCoordPos, ref NativeArray<ANativeLocation> nativeLocations, out ANativeLocation nativeLoc, out int locToSculptDir) {
            locToSculptDir = -1;
            ANativeLocation atLoc = GetNativeLocation(ref nativeLocations, locToSculptDir);
            nativeLoc = atLoc;
            if (AMeshTerrain.Instance.IsTerrainCoordUnderWrap(terrainCoordPos - terrainChunkPos, chunkPartialWidth, texelDimX)) {
                return false;
            }
            ALocation loc = AMapController.Instance.GetLocation(atLoc.TileCoord);
            float terrainCoordPosMin;
            float terrainCoordPosMax;
            bool isInLoc = AMeshTerrain.Instance.IsTerrainCoordInLocation(terrainCoordPos, loc, out terrainCoordPosMin, out terrainCoordPosMax);
            if (!isForHeights || isInLoc) {
                return isInLoc;
            }
            ALocation adjLoc = AMeshTerrain.Instance.DoesAdjacentTerrainCoordNeedSculpt(loc, terrainCoordPosMin, terrainCoordPosMax, 0.135f, true);
            if (adjLoc == null) {
                return false;
            }
            locToSculptDir = AMapController.GetDeltaDirection(loc.TileCoord, adjLoc.TileCoord);
            nativeLoc = GetNativeLocation(ref nativeLocations, locToSculptDir);
            return true;
        }

        /// <summary>
        /// Returns null for a missing neighbor. Otherwise it returns the transition from the source
        /// terrain type to the neighbor's type, with the height and alphamap flags set opposite to
        /// each other.
        /// </summary>
        public static ATerrainTransition GetAdjacentTransition(bool isForHeights, ALocation fromLocation, ALocation adjLoc) {
            if (adjLoc == null) {
                return null;
            }
            ATerrainType fromType = fromLocation.GetTerrainType();
            ATerrainType toType = adjLoc.GetTerrainType();
            return fromType.GetTransitionTo(toType.ID, isForHeights, !isForHeights);
        }

        public static ATerrainTransition GetAdjacentTransition(bool isForHeights, ref NativeArray<ANativeLocation> nativeLocations, ALocation fromLocation, int locToSculptDir, int adjDir) {
            ATerrainType fromType = fromLocation.GetTerrainType();
            ATileCoord adjLocTileCoord = GetNativeLocationTileCoord(ref nativeLocations, locToSculptDir, adjDir);
            ALocation adjLoc = AMapController.Instance.GetLocation(adjLocTileCoord);
            if (adjLoc == null) {
                return null;
            }
            ATerrainType toType = adjLoc.GetTerrainType();
            return fromType.GetTransitionTo(toType.ID, isForHeights, !isForHeights);
        }

        /// <summary>
        /// Returns true as soon as one direction has a transition that allows overflow and the
        /// texel lies closer to that blend edge than the transition's length on the hex.
        /// </summary>
        public static bool IsTexelInOverflow(bool isForHeights, ref NativeArray<ANativeLocation> nativeLocations, ALocation fromLocation, Vector3 texelPosition, int locToSculptDir) {
            for (int i = 0; i < 6; ++i) {
                ATerrainTransition transition = GetAdjacentTransition(isForHeights, ref nativeLocations, fromLocation, locToSculptDir, i);
                if (transition != null && transition.AllowOverflow) {
                    float heightFrac;
                    float distance = AMeshTerrain.Instance.FindDistanceToHexBlendEdge(texelPosition, fromLocation, i, transition, out heightFrac, false, true);
                    if (distance < transition.GetTransitionLengthOnHex()) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the texel's base fields, then its six adjacency slots, and writes the texel back
        /// at Index only at the end. Flags set on the ref copy during the adjacency pass, such as
        /// IsTexelInTransition, reach the array only through that final write.
        /// </summary>
        public static void UpdateTexelAdjacentData(ref ATexelJobData texelData, Vector3 texelCoordPos, ANativeLocation atNativeLoc, int locToSculptDir, int wrapDirection, bool isForHeights, ref NativeArray<ANativeLocation> nativeLocations, ref NativeArray<ATexelJobData> texelDatas, ref NativeArray<ATexelAdjacentJobData> adjDatas) {
            texelData.ShouldUpdateTexel = true;
            texelData.UseBlackmap = false;
            texelData.LocToSculptDirection = locToSculptDir;
            texelData.WorldPosition = texelCoordPos;
            texelData.WrappedPosition = texelCoordPos;
            // The wrap delta is multiplied by the direction, so -1 moves the position one wrap
            // back. Overflow and influences use this shifted position, while WorldPosition keeps
            // the original.
            if (wrapDirection != 0) {
                texelData.WrappedPosition += (AMeshTerrain.Instance.GetWrapDelta() * wrapDirection);
            }
            ALocation atLoc = AMapController.Instance.GetLocation(atNativeLoc.TileCoord);
            // Overflow must be known before the adjacency pass, because direction weights,
            // overflow edges and distance weights all branch on it.
            texelData.IsInOverflow = IsTexelInOverflow(isForHeights, ref nativeLocations, atLoc, texelData.WrappedPosition, locToSculptDir);
            UpdateAdjacentLocationInfluences(ref texelData, atLoc, texelData.WrappedPosition, atNativeLoc.WorldPosition, locToSculptDir, isForHeights, ref nativeLocations, ref adjDatas);
            texelDatas[texelData.Index] = texelData;
        }

        public static void ValidateDirectionWeights(ATexelJobData texelData, ref NativeArray<ATexelAdjacentJobData> adjDatas) {
            if (!texelData.IsInOverflow) {
                return;
            }
            for (int i = 0; i < 6; ++i) {
                ATexelAdjacentJobData adjData = GetTexelAdjacentJobData(ref adjDatas, texelData.Index, i);
                // An overflow texel that already has one positively weighted overflow edge is left
                // alone. Otherwise, the second loop gives every overflow edge full weight.
                if (adjData.AdjWeight > 0 && adjData.IsOverflowEdge) {
                    return;
                }
            }
            for (int i = 0; i < 6; ++i) {
                ATexelAdjacentJobData adjData = GetTexelAdjacentJobData(ref adjDatas, texelData.Index, i);
                if (adjData.IsOverflowEdge) {
                    adjData.AdjWeight = 1;
                    SetTexelAdjacentJobData(ref adjDatas, adjData, texelData.Index, i);
                }
            }
        }


        public static void UpdateAdjacentLocationInfluences(ref ATexelJobData texelData, ALocation fromLocation, Vector3 texelCoordPos, Vector3 centerPos, int locToSculptDir, bool isForHeights, ref NativeArray<ANativeLocation> nativeLocations, ref NativeArray<ATexelAdjacentJobData> adjDatas) {
            // Direction is measured in the horizontal plane. A texel exactly at the center yields
            // a zero vector, so every dot product is 0 and no direction gains weight from the
            // angle test.
            Vector3 dirFromCenter = texelCoordPos - centerPos;
            dirFromCenter.y = 0;
            Vector3 normalizedDirFromCenter = dirFromCenter.normalized;
            for (int i = 0; i < 6; ++i) {
                ANativeLocation adjNativeLocation = GetNativeLocation(ref nativeLocations, locToSculptDir, i);
                UpdateAdjacentLocationInfluence(ref texelData, i, fromLocation, adjNativeLocation, normalizedDirFromCenter, texelCoordPos, isForHeights, ref nativeLocations, ref adjDatas);
            }
            
            ValidateDirectionWeights(texelData, ref adjDatas);
            // check if we have an invalid state where we are overflow, but have no weight to use
        }

        public static void UpdateAdjacentLocationInfluence(ref ATexelJobData texelData, int adjDir, ALocation fromLocation, ANativeLocation adjNativeLocation, Vector3 dirFromCenter, Vector3 texelCoordPos, bool isForHeights, ref NativeArray<ANativeLocation> nativeLocations, ref NativeArray<ATexelAdjacentJobData> adjDatas) {
            // Order matters here. The direction step sets IsUsed, which gates the distance step,
            // and that step's IsOverflowEdge in turn gates the distance weight. The slot is read
            // fresh from the array, so values an earlier direction copied into it are seen.
            ATexelAdjacentJobData adjData = GetTexelAdjacentJobData(ref adjDatas, texelData.Index, adjDir);
            ALocation adjLoc = AMapController.Instance.GetLocation(adjNativeLocation.TileCoord);
            UpdateDirectionWeight(ref texelData, ref adjData, fromLocation, adjLoc, adjDir, dirFromCenter, isForHeights);
            UpdateAdjacentDistance(ref texelData, ref adjData, fromLocation, adjLoc, adjDir, texelCoordPos, isForHeights, ref nativeLocations, ref adjDatas);
            UpdateDistanceWeight(ref texelData, ref adjData, fromLocation, adjLoc, isForHeights);
            SetTexelAdjacentJobData(ref adjDatas, adjData, texelData.Index, adjDir);
        }

        public static void UpdateDirectionWeight(ref ATexelJobData texelData, ref ATexelAdjacentJobData adjData, ALocation fromLocation, ALocation adjLoc, int adjDir, Vector3 normalizedDirFromCenter, bool isForHeights) {
            ATerrainTransition transition = GetAdjacentTransition(isForHeights, fromLocation, adjLoc);
            // In overflow, a neighbor missing from the cached edge's location list gets no weight
            // at all. A weighted edge is marked used even if the angle test below then gives it no
            // weight.
            if (texelData.IsInOverflow && transition != null) { // we are in overflow, and using transition overflow logic
                AEdgeTransition toAdjEdgeTransition = fromLocation.GetOrCreateCachedEdgeTransitionValues(adjDir, false);
                if (!toAdjEdgeTransition.EdgeLocations.Contains(adjLoc)) {
                    return;
                }
                if (toAdjEdgeTransition.IsWeightedEdge) {
                    adjData.IsUsed = true;
                }
            }
            // The thresholds 0.866 and 0.5 are the cosines of 30 and 60 degrees. A neighbor within
            // 30 degrees of the texel's direction gets weight 1. One between 30 and 60 degrees
            // gets RangeMap of the dot from the 0.5 to 0.866 range onto 0 to 1. Wider angles leave
            // the slot unchanged.
            float dot = Vector3.Dot(AMeshTerrain.AdjacentDirectionTable[adjDir], normalizedDirFromCenter);
            if (dot >= 0.866f) {
                adjData.AdjWeight = 1;
                adjData.IsUsed = true;
            }
            else if (dot >= 0.5f) {
                adjData.AdjWeight = AMath.RangeMap(0.5f, 0.866f, 0, 1, dot);
                adjData.IsUsed = true;
            }
        }

        public static void UpdateAdjacentDistance(ref ATexelJobData texelData, ref ATexelAdjacentJobData adjData, ALocation fromLocation, ALocation adjLoc, int adjDir, Vector3 terrainCoordPos, bool isForHeights, ref NativeArray<ANativeLocation> nativeLocations, ref NativeArray<ATexelAdjacentJobData> adjDatas) {
            // Skips unused directions and any already filled by another direction's duplicate
            // copy.
            if (!adjData.IsUsed || adjData.IsDistanceUpdated) {
                return;
            }
            float heightFrac;
            ATerrainTransition transition = GetAdjacentTransition(isForHeights, fromLocation, adjLoc);
            adjData.AdjDistance = AMeshTerrain.Instance.FindDistanceToHexBlendEdge(terrainCoordPos, fromLocation, adjDir, transition, out heightFrac, false, true);
            adjData.LinearFrac = heightFrac;
            
            // Applies the same closeness test as IsTexelInOverflow, but for this single edge.
            if (transition != null && transition.AllowOverflow && adjData.AdjDistance < transition.GetTransitionLengthOnHex()) {
                adjData.IsOverflowEdge = true;
            }
            UpdateDuplicateDistance(ref texelData, ref adjData, fromLocation, transition, adjDir, isForHeights, ref nativeLocations, ref adjDatas);
        }

        // we want to do the auto reset after we have the distance, otherwise we can't access the from location
        private static void UpdateDuplicateDistance(ref ATexelJobData texelData, ref ATexelAdjacentJobData adjData, ALocation fromLocation, ATerrainTransition adjTransition, int adjDir, bool isForHeights, ref NativeArray<ANativeLocation> nativeLocations, ref NativeArray<ATexelAdjacentJobData> adjDatas) {
            // The slot is marked done before the early return, so the flag holds even when nothing
            // is copied. For an overflow texel on an overflow edge, every other edge location
            // whose transition also allows overflow receives the same distance, fraction and
            // overflow flag. Those slots are marked done, so their own pass skips recomputing.
            adjData.IsDistanceUpdated = true;
            if (!texelData.IsInOverflow || !adjData.IsOverflowEdge) {
                return;
            }
            foreach (ALocation ol in fromLocation.GetOrCreateCachedEdgeTransitionValues(adjDir, false).EdgeLocations) {
                int olDir = AMapController.GetDeltaDirection(fromLocation.TileCoord, ol.TileCoord);
                ATerrainTransition olTransition = GetAdjacentTransition(isForHeights, ref nativeLocations, fromLocation, texelData.LocToSculptDirection, olDir);
                if (olTransition != null && olTransition.AllowOverflow) {
                    ATexelAdjacentJobData olAdjData = GetTexelAdjacentJobData(ref adjDatas, texelData.Index, olDir);
                    olAdjData.AdjDistance = adjData.AdjDistance;
                    olAdjData.LinearFrac = adjData.LinearFrac;
                    olAdjData.IsOverflowEdge = adjData.IsOverflowEdge;
                    olAdjData.IsDistanceUpdated = true;
                    SetTexelAdjacentJobData(ref adjDatas, olAdjData, texelData.Index, olDir);
                }
            }
        }

        public static void UpdateDistanceWeight(ref ATexelJobData texelData, ref ATexelAdjacentJobData adjData, ALocation fromLocation, ALocation adjLoc, bool isForHeights) {
            // Applies the same filter GetHeight uses. A weight strictly between 0 and 1 toward an
            // existing neighbor marks the texel as in transition, and that flag stays set for the
            // remaining directions.
            if (!adjData.IsUsed || adjData.IsOverflowEdge != texelData.IsInOverflow) {
                return;
            }
            ATerrainType fromType = fromLocation.GetTerrainType();
            ATerrainTransition transition = GetAdjacentTransition(isForHeights, fromLocation, adjLoc);
            float distanceWeight = fromType.GetDistanceWeightForTransition(transition, adjData.AdjDistance, 1.0f);
            if (adjLoc != null && distanceWeight > 0 && distanceWeight < 1) {
                texelData.IsTexelInTransition = true;
            }
            // For textures, the weight is reshaped as 1 - (1 - 2w)^2, which peaks at the midpoint:
            // w of 0.5 gives 1, w of 0.25 or 0.75 gives 0.75, and w of 0 or 1 gives 0.
            if (!isForHeights) {
                float y = 1 - 2f * distanceWeight;
                distanceWeight = 1 - y * y;
            }
            adjData.BlendWeight = distanceWeight;
        }
    }
}
