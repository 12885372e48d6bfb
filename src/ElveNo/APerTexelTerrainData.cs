using System;
using System.Collections.Concurrent;
 
using UnityEngine;

namespace ElveNo
{
    // You can see in this codebase the notion of "overflow" - this means that we are extending transition layers to the _other_ side of the transition.
    public class APerTexelTerrainData
    {
        // .. keeping all the memory allocations here from ensuing allocations is a micro optimization.
        // When profiling this code we are doing an aboundance of memory allocations inside the loop so that's bad. We are also using probably
        // the worst standard container to help cache or performance profiles (concurrent_queue or dictionaries dominating our alloc)
        // for checking a boolean. So we can acheive a reasonable gains here by hand rolling a small masking array we keep allocated through the whole generate
        // then just doing cpu cache friendly flat array searches instead. 
        private int NumTerrainTextureLayers;
        private bool[] UsedLayers;
        
        private bool IsForHeights;
        private bool IsForTextures;
        public  bool IsInOverflow;
        public  bool IsTexelInTransition;
        public  ALocation FromLocation;

        private const int NumAdjacentDirs = 6;
        /// <summary>
        /// One entry per hex direction, 0 to 5. The entries are built once and reused, being reset
        /// for every location and every texel.
        /// </summary>
        private AAdjacentData[] AdjacentData;  // all info related to a terrain's adjacent location.
        
        // Wrapped chunks direction (0 for no wrap, 1 or -1 for each side)
        private int WrapDirection = 0; 

        #region Constructor

        public APerTexelTerrainData()
        {
            AdjacentData = new AAdjacentData[NumAdjacentDirs];
            // .. all data within here gets reset every texel, so we allocate it once at the start and reuse it.
            for (int i = 0; i < NumAdjacentDirs; i++)
            {
                AdjacentData[i] = new AAdjacentData();
            }
        }

        /// <summary>
        /// Sized lazily, from the TextureLayerMap count of the first biome only. This assumes every
        /// biome has the same number of layers. It also requires at least one biome to exist, or
        /// enumer.Current is invalid.
        /// </summary>
        private void CreateUsedLayers()
        {
            if (UsedLayers != null)
            {
                return;
            }

            var enumer = ABiomeManager.Instance.Biomes.GetEnumerator();
            enumer.MoveNext();
            
            NumTerrainTextureLayers = enumer.Current.Value.TextureLayerMap.Count;
            UsedLayers = new bool[NumTerrainTextureLayers];
        }

        #endregion // Constructor

        #region Getters

        public AAdjacentData[] GetAdjacentDataArray()
        {
            return AdjacentData;
        }
        
        public float GetDirectionWeight(int direction)
        {
            return AdjacentData[direction].DirWeight;
        }
        
        #endregion // Getters

        #region Blending Helpers: height, fog weight, and texture weight

        /// <summary>
        /// Averages the terrain height suggested by each used direction on the current overflow
        /// side, weighted by DirWeight. For example, heights 2 and 4 with weights 1 and 0.5 give (2
        /// + 2) / 1.5, about 2.67.
        /// </summary>
        public float GetHeight(TerrainCoord terrainCoord)
        {
            Vector3 terrainCoordPos = terrainCoord.ConvertToWorldPosition();

            ATerrainType terrainType = FromLocation.GetTerrainType();

            float totalHeight       = 0.0f;
            float totalWeight       = 0.0f;

            int             closestAdjDir  = -1;
            AAdjacentData closestAdjData = null;

            for (int i = 0; i < NumAdjacentDirs; i++)
            {
                AAdjacentData adjData = AdjacentData[i];

                if (   adjData != null  
                       && adjData.IsUsed
                       && IsInOverflow == adjData.IsOverflowEdge)
                {
                    float height = terrainType.GetTerrainHeight(IsTexelInTransition, i, adjData, terrainCoordPos, FromLocation);

                    totalWeight += adjData.DirWeight;
                    totalHeight += height * adjData.DirWeight;

                    if (closestAdjData == null)
                    {
                        closestAdjDir  = i;
                        closestAdjData = adjData;
                    }
                    else
                    {
                        if (closestAdjData.DirWeight < adjData.DirWeight)
                        {
                            closestAdjDir  = i;
                            closestAdjData = adjData;
                        }
                    }
                }
            }

            // Every matching direction had zero weight. The height falls back to the first of
            // those directions, since ties keep the earlier one. If no direction matched at all,
            // the result is 0.
            if (totalWeight == 0.0f && closestAdjData != null)
            {
                return terrainType.GetTerrainHeight(IsTexelInTransition, closestAdjDir, closestAdjData, terrainCoordPos, FromLocation);
            }
            else if (totalWeight == 0.0f)
            {
                return 0.0f;
            }

            return (totalHeight / totalWeight);
        }
        
        /// <summary>
        /// Returns NaN when no direction matches, because the sum divides 0 by 0.
        /// </summary>
        public float GetBlendWeight()
        {
            float blendWeight = 0.0f;
            float totalWeight = 0.0f;

            for (int i = 0; i < NumAdjacentDirs; i++)
            {
                AAdjacentData adjData = AdjacentData[i];

                if (   adjData.IsOverflowEdge == IsInOverflow
                    && adjData              != null
                    && adjData.IsUsed)
                {
                    totalWeight += adjData.DirWeight;
                    blendWeight += (adjData.DistanceWeight * adjData.DirWeight);
                }
            }

            return (blendWeight / totalWeight);
        }

        /// <summary>
        /// Unlike the other blends, this one ignores the overflow side. Neighbours with no
        /// transition contribute half of their base texture weight.
        /// </summary>
        public float GetTransitionLayerWeight(Vector3 worldPos, int layerIndex, int variationIndex)
        {
            float textureWeight = 0.0f;
            float totalWeight = 0.0f;

            for (int i = 0; i < NumAdjacentDirs; i++)
            {
                AAdjacentData adjData = AdjacentData[i];

                if (adjData != null && adjData.IsUsed)
                {
                    float layerWeight = 0.0f;
                    ATerrainTransition transition = adjData.AdjTransition;
                    
                    if (transition != null)
                    {
                        layerWeight = transition.GetTransitionExtendedWeight(
                            layerIndex,
                            variationIndex,
                            adjData.AdjLoc,
                            worldPos);
                    }
                    else
                    {
                        ALocation location = adjData.AdjLoc;
                        ATerrainType terrainType = location.GetTerrainType();
                        layerWeight = terrainType.GetBaseTextureWeight(layerIndex, location.TerrainVariation, worldPos);
                        layerWeight *= 0.5f;
                    }

                    layerWeight *= adjData.DistanceWeight;
                    totalWeight += adjData.DirWeight;
                    textureWeight += (layerWeight * adjData.DirWeight);
                }
            }

            // NaN when no direction is used.
            return (textureWeight / totalWeight);
        }

        /// <summary>
        /// When the transition's inverted flag and the sign of AdjDist place the texel on this
        /// hex's side, the texel samples this hex's own base texture. Otherwise it samples the
        /// neighbour's texture.
        /// </summary>
        public float GetOverflowLayerWeight(Vector3 worldPos, int layerIndex)
        {
            float textureWeight = 0.0f;
            float totalWeight = 0.0f;

            for (int i = 0; i < NumAdjacentDirs; i++)
            {
                AAdjacentData adjData = AdjacentData[i];

                if (   adjData     != null
                    && adjData.IsUsed
                    && adjData.IsOverflowEdge)
                {
                    bool    isWeightAdjacent  = true;
                    
                    if (adjData.AdjTransition != null)
                        {
                        ATerrainTransition transition = adjData.AdjTransition;
                        
                        if (!transition.IsInverted() && adjData.AdjDist > 0.0f)
                        {
                            isWeightAdjacent  = false;
                        }
                        else if (transition.IsInverted() && adjData.AdjDist < 0.0f)
                        {
                            isWeightAdjacent  = false;
                        }
                    }

                    float layerWeight = 0.0f;
                    if (isWeightAdjacent)
                    {
                        ALocation location = adjData.AdjLoc;
                        ATerrainType terrainType = location.GetTerrainType();
                        layerWeight = terrainType.GetBaseTextureWeight(layerIndex, location.TerrainVariation, worldPos);
                    }
                    else
                    {
                        ATerrainType terrainType = FromLocation.GetTerrainType();
                        layerWeight = terrainType.GetBaseTextureWeight(layerIndex, FromLocation.TerrainVariation, worldPos);
                    }

                    totalWeight += adjData.DirWeight;
                    textureWeight += (layerWeight * adjData.DirWeight);
                }
            }

            return (textureWeight / totalWeight);
        }
                
        #endregion // Blending Helpers

        #region LayerCheckers

        /// <summary>
        /// Only valid after UpdateUsedTextureLayers has run for the current location.
        /// </summary>
        public bool IsLayerUsed(int layerIndex) { return UsedLayers[layerIndex]; }
        
        /// <summary>
        /// Stops at the first direction that uses the layer. A transition that extends or allows
        /// overflow also counts the neighbour's own layers.
        /// </summary>
        private bool DoTransitionsUseLayer(int layerIndex)
        {
            bool usesLayer = false;

            foreach (AAdjacentData adjData in AdjacentData)
            {
                if (adjData != null)
                {
                    ALocation adjLoc = adjData.AdjLoc;
                    if (adjLoc == null)
                    {
                        continue;
                    }

                    ATerrainTransition transition = adjData.AdjTransition;
                    
                    if (transition == null)
                    {
                        usesLayer = adjLoc.GetTerrainType().UsesLayer(layerIndex, adjLoc.TerrainVariation);
                    }
                    else
                    {
                        usesLayer = transition.UsesLayer(layerIndex, FromLocation.TerrainVariation);
                        
                        if (transition.ExtendTransition || transition.AllowOverflow)
                        {
                            if (!usesLayer)
                            {
                                usesLayer = adjLoc.GetTerrainType().UsesLayer(layerIndex, adjLoc.TerrainVariation);
                            }
                        }
                    }

                    if (usesLayer)
                    {
                        break;
                    }
                }
            }

            return usesLayer;
        }
        
        #endregion // LayerCheckers
        
        // This is call per-texel to set up data for each adjacent direction.
        public void UpdateAdjacentLocationData(ALocation fromLocation, bool isForHeights, bool isForTextures, int chunkIndex)
        {
            CreateUsedLayers();
            
            UpdateAdjacentLocations(fromLocation);
            UpdateAdjacentTransitions(isForHeights, isForTextures);
            UpdateUsedTextureLayers();
            UpdateIsWrappedChunk(chunkIndex);
        }

        public void UpdateAdjacentLocations(ALocation fromLocation)
        {
            FromLocation = fromLocation;
            
            for (int i = 0; i < NumAdjacentDirs; ++i)
            {
                AAdjacentData adjacentData = AdjacentData[i];
                adjacentData.Reset();
                
                // Find Adjacent data
                adjacentData.AdjLoc = FromLocation.GetAdjacentLocation(i);
            }
        }

        public void UpdateAdjacentTransitions(bool isForHeights, bool isForTextures)
        {
            IsForHeights = isForHeights;
            IsForTextures = isForTextures;
            
            ATerrainType fromTerrainType = FromLocation.GetTerrainType();

            for (int i = 0; i < NumAdjacentDirs; ++i)
            {
                AAdjacentData adjacentData = AdjacentData[i];

                // Each direction is an adjacent position.
                if (adjacentData.AdjLoc != null)
                {
                    ATerrainType adjTerrainType = adjacentData.AdjLoc.GetTerrainType();

                    adjacentData.AdjTransition = fromTerrainType.GetTransitionTo(
                        adjTerrainType.ID,
                        IsForHeights,
                        IsForTextures);
                }
            }
        }

        public void UpdateUsedTextureLayers()
        {
            int variationIndex = FromLocation.TerrainVariation;
            ATerrainType terrainType = FromLocation.GetTerrainType();

            // Fills one entry per texture layer, NumTerrainTextureLayers in all.
            for (int i = 0; i < NumTerrainTextureLayers; ++i)
            {
                bool isLayerUsed = false;

                // Determine if layer is used somewhere in this position.
                if (terrainType.UsesLayer(i, variationIndex))
                {
                    isLayerUsed = true;
                }
                // Determine if any adjacent transitions use this layer.
                else if (DoTransitionsUseLayer(i))
                {
                    isLayerUsed = true;
                }

                UsedLayers[i] = isLayerUsed;
            }
        }

        /// <summary>
        /// Decides whether this texel's chunk lies on the opposite map edge from the location. If
        /// so, texel positions are shifted by the wrap delta. The sign is 1 when the location is in
        /// the west column and the chunk is in the east column, and -1 for the reverse.
        /// </summary>
        public void UpdateIsWrappedChunk(int chunkIndex)
        {
            Vector3 posFromLocation = FromLocation.transform.position;
            int fromChunkIndex = AMeshTerrain.Instance.GetTerrainChunkIndex(posFromLocation, false, false);

            // Equal to chunk object from location is on, so not wrapped.
            if (chunkIndex == fromChunkIndex)
            {
                WrapDirection = 0;
                return;
            }
            
            var furthestWestTiles = AMeshTerrain.Instance.GetFurthestColumnChunks(true);
            var furthestEastTiles = AMeshTerrain.Instance.GetFurthestColumnChunks(false);
            
            if (furthestWestTiles.Contains(fromChunkIndex) && furthestEastTiles.Contains(chunkIndex))
            {
                WrapDirection = 1;
                return;
            }
            
            if (furthestEastTiles.Contains(fromChunkIndex) && furthestWestTiles.Contains(chunkIndex))
            {
                WrapDirection = -1;
                return;
            }
            
            WrapDirection = 0;
        }

        /// <summary>
        /// A texel is in overflow if it lies within the transition length of any edge whose
        /// transition allows overflow.
        /// </summary>
        public bool IsTexelInOverflow(Vector3 texelPosition)
        {
            for (int i = 0; i < NumAdjacentDirs; ++i)
            {
                ATerrainTransition transition = AdjacentData[i].AdjTransition;
                if (transition == null)             { continue; }
                if (!transition.AllowOverflow) { continue; }

                float fracAlongEdge;
                float distTransition = AMeshTerrain.Instance.FindDistanceToHexBlendEdge(
                    texelPosition,
                    FromLocation,
                    i,       // apply rotation - using shared normals now. this makes the north-south transitions simpler.
                    transition,
                    out fracAlongEdge,
                    true,
                    true);

                if (distTransition < transition.GetTransitionLengthOnHex())
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Per-texel setup. Texel state is cleared first, then each direction gets a weight, a
        /// distance and a distance weight, in that order, because each step reads flags set by the
        /// step before.
        /// </summary>
        public void UpdateTerrainCoordAdjacentData(TerrainCoord tc)
        {
            // Calculate terrain coordinate data.
            
            Vector3 hexCenterPos = AMapController.Instance.GetWorldPos(FromLocation.TileCoord, true);
            Vector3 terrainCoordPos = AMeshTerrain.Instance.GetWorldPosFromTerrainCoord(tc, false);
            if (WrapDirection != 0)
            {
                terrainCoordPos += AMeshTerrain.Instance.GetWrapDelta() * WrapDirection;
            }
            
            Vector3 dirStep = terrainCoordPos - hexCenterPos;
            dirStep.y = 0.0f;           // don't care about y.
            Vector3 dirNorm = dirStep.normalized;

            IsTexelInTransition = false;
            IsInOverflow = IsTexelInOverflow(terrainCoordPos);

            // clear out our reused structure so state doesn't bleed in badly.
            foreach (var i in AdjacentData)
            {
                i.ResetTexelData();
            }

            for (int adjDir = 0; adjDir < NumAdjacentDirs; ++adjDir)
            {
                AAdjacentData adjacentData = AdjacentData[adjDir];
                if (adjacentData == null) { continue; }

                UpdateDirectionWeight(adjacentData, adjDir, dirNorm);
                UpdateAdjacentDistance(adjacentData, adjDir, terrainCoordPos);
                UpdateDistanceWeight(adjacentData);
            }

            ValidateDirectionWeights();
        }
        
        // Copies this direction's distance data onto the other directions that share the same overflow edge.
        private void UpdateDuplicateDistance(AAdjacentData adjData, int adjDir)
        {
            adjData.IsDistanceUpdated = true;

            if (!IsInOverflow || !adjData.IsOverflowEdge)
            {
                return;
            }

            // In overflow, so duplicate data as opposed to searching.
            
            AEdgeTransition edgeTrasitions = FromLocation.GetOrCreateCachedEdgeTransitionValues(adjDir, true);

            foreach (ALocation relatedLocation in edgeTrasitions.EdgeLocations)
            {
                int deltaDir = AMapController.GetDeltaDirection(
                    FromLocation.TileCoord,
                    relatedLocation.TileCoord);

                // Assumes each edge location is adjacent to FromLocation, so that deltaDir is a
                // valid index from 0 to 5.
                AAdjacentData duplicateData = AdjacentData[deltaDir];

                if (duplicateData.AdjTransition != null 
                    && duplicateData.AdjTransition.AllowOverflow)
                {
                    duplicateData.AdjDist = adjData.AdjDist;
                    duplicateData.LinearFrac = adjData.LinearFrac;
                    duplicateData.IsOverflowEdge = adjData.IsOverflowEdge;
                    duplicateData.IsDistanceUpdated = true;
                }
            }
        }

        // Determine how much this direction matters in relation to the terrain coordinate.
        public void UpdateDirectionWeight(AAdjacentData adjData, int adjDir, Vector3 normalizedDirFromCenter)
        {
            // In overflow, a direction that is not one of its transition's edge locations gets no
            // weight. It returns before the radial test, so IsUsed stays false.
            if (adjData.AdjLoc != null && IsInOverflow && adjData.AdjTransition != null)
            {
                AEdgeTransition edgeTransitions = FromLocation.GetOrCreateCachedEdgeTransitionValues(adjDir, true);
                if (!edgeTransitions.EdgeLocations.Contains(adjData.AdjLoc))
                {
                    // we don't get dotted with this directions, if it's not an edge in it's transistion.
                    // this mattered when you're going from peat back to dirt - in the inner hex you end up with terrain
                    // still weighted to look like peat very strongoly from the adjacent dirs that graded in.
                    return;
                }

                if (edgeTransitions.IsWeightedEdge)
                {
                    adjData.IsUsed = true;
                }
            }
            
            // Radial calculation
            float dotProduct = Vector3.Dot(AMeshTerrain.AdjacentDirectionTable[adjDir], normalizedDirFromCenter);
            // The thresholds are cos 30° ≈ 0.866 and cos 60° = 0.5. Within 30° of the direction
            // the weight is full, and it ramps to zero at 60°. For example, a dot of 0.683 maps to
            // a weight of about 0.5.
            if (dotProduct >= 0.866f)
            {
                adjData.DirWeight = 1.0f;
                adjData.IsUsed = true;
            }
            else if (dotProduct >= 0.5f)
            {
                adjData.DirWeight = AMath.RangeMap(0.5f, 0.866f, 0, 1.0f, dotProduct);
                adjData.IsUsed = true;
            }
        }

        /// <summary>
        /// If no overflow edge ended up with any weight, every overflow edge is forced to weight 1
        /// so the overflow blend never divides by zero.
        /// </summary>
        public void ValidateDirectionWeights()
        {
            // sometimes we get no weighting on any overflow direction even though the texel is in the overflow.
            // if so, we just fake it such that the directions you ARE in the overflow on are also ones that get weighed.
            if (!IsInOverflow) { return; }
    
            for (int i = 0; i < NumAdjacentDirs; ++i)
            {
                AAdjacentData adjacentData = AdjacentData[i];
                if (adjacentData.DirWeight > 0.0f && adjacentData.IsOverflowEdge) { return; }
            }

            for (int i = 0; i < NumAdjacentDirs; ++i)
            {
                AAdjacentData adjacentData = AdjacentData[i];
                if (adjacentData.IsOverflowEdge)
                {
                    adjacentData.DirWeight = 1.0f;
                }
            }
        }

        // Determine distance from position to adjacent location.
        public void UpdateAdjacentDistance(AAdjacentData adjData, int adjDir, Vector3 terrainCoordPos)
        {
            // remember this checks 6 times a texel and IsUsed is initially false
            // but we just turned it on for adjacent directions during UpdateDirectionWeight
            if (!adjData.IsUsed || adjData.IsDistanceUpdated)
            {
                return;
            }

            ATerrainTransition transition = adjData.AdjTransition;

            // this call provides a single "distance" value per edges and a 0 distance at the center in the subdelaunay blend.
            float fracAlongEdge;
            
            // Get rotated edge distance.
            adjData.AdjDist = AMeshTerrain.Instance.FindDistanceToHexBlendEdge(
                terrainCoordPos,
                FromLocation,
                adjDir,       // apply rotation - using shared normals now. this makes the north-south transitions simpler.
                transition,
                out fracAlongEdge,
                true,
                true);
            adjData.LinearFrac = fracAlongEdge;

            // Marking the edge as overflow here changes which side's filters apply in every later
            // blend.
            if (transition != null && transition.AllowOverflow)
            {
                if (adjData.AdjDist < transition.GetTransitionLengthOnHex())
                {
                    adjData.IsOverflowEdge = true;
                }
            }

            UpdateDuplicateDistance(adjData, adjDir);
        }

        // Determine weight distance.
        public void UpdateDistanceWeight(AAdjacentData adjData)
        {
            // Only directions on the same overflow side as the texel get a distance weight. The
            // others keep 0.
            if (!adjData.IsUsed || adjData.IsOverflowEdge != IsInOverflow)
            {
                return;
            }
            
            // remember we call this for each texel adjacency condition.
            // this is a pretty good percnetage of the backing heightmap pixel count
            // and a humngo pixel count is gigantic so yeah that's a lot of iterations (kinda inherently)
            float distanceWeight = FromLocation.GetTerrainType().GetDistanceWeightForTransition(
                    adjData.AdjTransition,
                    adjData.AdjDist,
                    1.0f);

            // A weight strictly between 0 and 1 means the texel lies inside some blend band.
            if (distanceWeight > 0 && distanceWeight < 1)
            {
                IsTexelInTransition = true;
            }

            if (IsForTextures)
            {
                // remap to a curve that peaks at 0.5 and falls to 0 at both ends
                float z = (1.0f - 2.0f * distanceWeight);
                distanceWeight = 1.0f - z * z; 
            }

            adjData.DistanceWeight = distanceWeight;
        }
    }
}
