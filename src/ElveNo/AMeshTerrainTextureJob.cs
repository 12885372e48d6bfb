/*
 * Computes per-texel texture layer weights for the alphamap texels around one map location, as a
 * parallel Unity job. The constructor runs on the calling thread: it allocates the native arrays,
 * reads the chunk's placement data and fills each texel's world position. Execute then runs once
 * per texel, decides whether the texel lies in the location and, if so, fills that texel's slice
 * of TextureLayerWeights. Those weights come from the location's terrain type, blended toward the
 * textures of up to six adjacent locations for texels in transition or overflow areas, then
 * rescaled by the inverse of their total. After completion the caller reads results through
 * IsInLocation and SetAlphasForTexel, then must call Dispose to free the TempJob arrays.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace ElveNo
{
  public struct AMeshTerrainTextureJob : IJobParallelFor
  {
    public int AlphamapResolution;
    public int ChunkIndex;
    /// <summary>
    /// Chunk placement, resolution, tile width and texel size are all filled by GetTerrainChunkData
    /// and passed on to the location test and the position calculation.
    /// </summary>
    public Vector3 TerrainChunkPos;
    public Vector2Int StartTerrainCoord;
    public Vector2Int AlphaArrayDims;       // dimension of the alpha array ( subset of alpha map )
    public float PartialWidth;      // Terrain width of one tile
    public Vector2 TerrainTexelDims;

    /// <summary>
    /// The attribute lets Execute read entries other than its own texelIndex; without it the job
    /// safety system restricts each iteration to index texelIndex.
    /// </summary>
    [NativeDisableParallelForRestriction]
    public NativeArray<ANativeLocation> NativeLocations;

    /// <summary>
    /// No attribute here, so an iteration may only touch its own texel's entry.
    /// </summary>
    public NativeArray<ATexelJobData> TexelData;

    [NativeDisableParallelForRestriction]
    public NativeArray<ATexelAdjacentJobData> AdjacentData;

    public bool IsForHeights;
    public bool IsForTextures;
    public bool IsRevealed;
    /// <summary>
    /// Passed through unchanged to UpdateTexelAdjacentData.
    /// </summary>
    public int WrapDirection;

    public int LayerCount;
    [NativeDisableParallelForRestriction]
    public NativeArray<bool> IsLayerUsed;

    /// <summary>
    /// Flat texel-major layout of texelCount * LayerCount floats; the attribute is required because
    /// writes land at texelIndex * LayerCount + layer rather than at texelIndex.
    /// </summary>
    [NativeDisableParallelForRestriction]
    public NativeArray<float> TextureLayerWeights;

    public AMeshTerrainTextureJob( int texelCount, ALocation atLoc, Vector2Int startTerrainCoords, Vector2Int alphaArrayDims, int chunkIndex, bool isRevealed )
    {
      IsForHeights = false;
      IsForTextures = true;
      IsRevealed = isRevealed;
      ChunkIndex = chunkIndex;
      StartTerrainCoord = startTerrainCoords;
      AlphaArrayDims = alphaArrayDims;

      // Order matters: TexelData must exist before SetTerrainCoordPositions writes into it, and
      // GetTerrainChunkData supplies the chunk position and resolution that call consumes.
      AMeshTerrainJobHelper.CreateNativeArrays(texelCount, atLoc, out TexelData, out AdjacentData, out NativeLocations);
      AMeshTerrainJobHelper.GetTerrainChunkData(IsForHeights, ChunkIndex, atLoc, out WrapDirection, out TerrainChunkPos, out AlphamapResolution, out PartialWidth, out TerrainTexelDims);
      SetTerrainCoordPositions(ref TexelData, texelCount, IsForHeights, ChunkIndex, alphaArrayDims.y, StartTerrainCoord, TerrainChunkPos, AlphamapResolution);
      CreateTextureLayers(texelCount, out LayerCount, out IsLayerUsed, out TextureLayerWeights);
    }

    public void Execute(int texelIndex)
    {
      AMeshTerrain mt = AMeshTerrain.Instance;
      ATexelJobData texelData = TexelData[texelIndex];
      // Stored so the adjacency helpers can find this texel's six entries in AdjacentData.
      texelData.Index = texelIndex;

      // Hidden terrain with the flat blackmap option skips all weighting and only flags the texel.
      if (!IsRevealed && mt.ForceBlackmapTerrainFlat)
      {
        // set texel data to use black map
        texelData.UseBlackmap = true;
        TexelData[texelIndex] = texelData;
        return;
      }

      Vector3 terrainCoordPos = texelData.WorldPosition;
      if (AMeshTerrainJobHelper.IsTexelInLocation(IsForHeights, PartialWidth, TerrainTexelDims.x, TerrainChunkPos, terrainCoordPos, ref NativeLocations, out ANativeLocation nativeLoc, out int wrappedOffset))
      {
        AMeshTerrainJobHelper.UpdateTexelAdjacentData(ref texelData, terrainCoordPos, nativeLoc, wrappedOffset, WrapDirection, IsForHeights, ref NativeLocations, ref TexelData, ref AdjacentData);
        SetTerrainLayerWeightsForTexel(ref texelData, texelIndex, nativeLoc);
      }
      else
      {
        // The flag is written back so IsInLocation makes the caller leave this texel's original
        // alpha alone.
        texelData.ShouldUpdateTexel = false;
        TexelData[texelIndex] = texelData;
      }
    }
    public void Dispose()
    {
      // NativeLocations serves as the sign that the constructor's allocations exist; all five
      // arrays are released together.
      if (!NativeLocations.IsCreated)
      {
        return;
      }
      NativeLocations.Dispose();
      TexelData.Dispose();
      AdjacentData.Dispose();
      IsLayerUsed.Dispose();
      TextureLayerWeights.Dispose();
    }
    public bool IsInLocation(int texelIndex)
    {
      return TexelData[texelIndex].ShouldUpdateTexel;
    }
    public void SetAlphasForTexel(int texelIndex, int alphaRangeY, ref float[,,] alphas)
    {
      // alphaRangeY is the row count of the alpha sub-array, used to split the flat index into
      // array coordinates.
      AMeshTerrainJobHelper.GetTexelArrayXY(texelIndex, alphaRangeY, out int texelArrayX, out int texelArrayY);

      for (int layerIndex = 0; layerIndex < LayerCount; ++layerIndex)
      {
        // Get the result from this thread.
        float weight = GetTerrainLayerWeight(texelIndex, layerIndex);
        // The alphamap array is indexed y first, then x, then layer, which matches what
        // TerrainData.GetAlphamaps returns.
        alphas[texelArrayY, texelArrayX, layerIndex] = weight;
      }
    }

    public static int GetLayerCount()
    {
      // The layer count is taken from whichever biome the enumerator yields first.
      var enumer = ABiomeManager.Instance.Biomes.GetEnumerator();
      enumer.MoveNext();
      int count = enumer.Current.Value.TextureLayerMap.Count;
      return count;
    }
    public static void CreateIsLayerUsed(int layerCount, out NativeArray<bool> isLayerUsed)
    {
      // Allocated with TempJob, so it has to be freed by Dispose once the job is done.
      isLayerUsed = new NativeArray<bool>(layerCount, Allocator.TempJob, NativeArrayOptions.ClearMemory);
      for (int i = 0; i < isLayerUsed.Length; ++i)
      {
        // Every layer starts out marked as used, so inclusion then depends only on visibility.
        isLayerUsed[i] = true;
      }
    }

    public static void CreateTextureLayers(int texelCount, out int layerCount, out NativeArray<bool> isLayerUsed, out NativeArray<float> textureLayerWeights)
    {
      layerCount = GetLayerCount();
      textureLayerWeights = new NativeArray<float>(texelCount * layerCount, Allocator.TempJob, NativeArrayOptions.ClearMemory);
      CreateIsLayerUsed(layerCount, out isLayerUsed);
    }

    public static void SetTerrainCoordPositions(ref NativeArray<ATexelJobData> texelDatas, int texelCount, bool isForHeights, int chunkIndex, int alphaArrayYDim, Vector2Int startTerrainCoord, Vector3 terrainChunkPos, int alphamapResolution)
    {
      // Runs on the calling thread before scheduling, so Execute can read WorldPosition without
      // computing it.
      for (int texelIndex = 0; texelIndex < texelCount; ++texelIndex)
      {
        ATexelJobData d = texelDatas[texelIndex];
        d.WorldPosition = AMeshTerrainJobHelper.GetTerrainCoordPosition(isForHeights, texelIndex, chunkIndex, alphaArrayYDim, startTerrainCoord, terrainChunkPos, alphamapResolution);
        texelDatas[texelIndex] = d;
      }
    }

    public void SetTerrainLayerWeight(int texelIndex, int terrainLayerIndex, float weight)
    {
      // With LayerCount 4, texel 3 layer 2 is stored at 3 * 4 + 2 = 14.
      int arrayindex = texelIndex * LayerCount + terrainLayerIndex;
      TextureLayerWeights[arrayindex] = weight;
    }

    public float GetTerrainLayerWeight(int texelIndex, int terrainLayerIndex)
    {
      int arrayIndex = texelIndex * LayerCount + terrainLayerIndex;
      return TextureLayerWeights[arrayIndex];
    }

    public bool IsTerrainLayerIncluded(int terrainLayerIndex)
    {
      // (re)visualized location
      bool isVisualized = IsRevealed || !AMeshTerrain.Instance.ForceBlackmapTerrainUntextured;
      // When the location is not revealed and ForceBlackmapTerrainUntextured is set, every layer
      // is excluded, so the texel ends with all weights zero.
      bool terrainLayerUsed = IsLayerUsed[terrainLayerIndex];
      return isVisualized && terrainLayerUsed;
    }

    public float GetBaseLayerWeight(ref ATexelJobData texelData, ALocation fromLoc, Vector3 terrainCoordPos, int terrainLayerIndex)
    {
      // A texel inside the tile uses its own terrain type; an overflow texel is averaged from
      // neighbouring locations instead.
      if (!texelData.IsInOverflow)
      { // texel is in location
        ATerrainType t = fromLoc.GetTerrainType();
        int variationIndex = fromLoc.TerrainVariation;
        return t.GetBaseTextureWeight(terrainLayerIndex, variationIndex, terrainCoordPos);
      }
      return GetOverflowLayerWeight(ref texelData, fromLoc, terrainCoordPos, terrainLayerIndex);     
    }

    // Texture for TerrainCoordPos ( Texel is in Location )
    public float GetLayerWeight(ref ATexelJobData texelData, ALocation fromLoc, Vector3 terrainCoordPos, int terrainLayerIndex)
    {
      float baseWeight = GetBaseLayerWeight(ref texelData, fromLoc, terrainCoordPos, terrainLayerIndex);

      // Texels outside any transition keep the plain base weight.
      if (!texelData.IsTexelInTransition)
      {
        return baseWeight;
      }
 
      float transitionBlend = GetBlendWeight(ref texelData);
      float transitionWeight = GetTransitionLayerWeight(ref texelData, fromLoc, terrainCoordPos, terrainLayerIndex, fromLoc.TerrainVariation);

      float finalWeight;
      //if the base layer is zero, that means this type is missing from the variation
      //( therefore, that means use the base layer from the other variation,
      //even if we are 100% in the other variation we will still get a blend here because of the first branch )
      if (baseWeight == 0.0f)
      {
        finalWeight = transitionWeight;
      }
      else if ((terrainLayerIndex == 0) || (baseWeight == transitionWeight))
      {
        finalWeight = baseWeight;
      }
      else
      {
        // With base 0.6, transition 0.2 and blend 0.25, the result is 0.6 + (0.2 - 0.6) * 0.25 =
        // 0.5.
        finalWeight = Mathf.Lerp(baseWeight, transitionWeight, transitionBlend);
      }

      return finalWeight;
    }

    public bool UseAdjacentTexture(ref ATexelAdjacentJobData adjDirData, ATerrainTransition adjTransition)
    {
      // no blending to EMPTY, always use original type
      if (adjTransition == null)
      {
        // When no transition is defined, the neighbour's own texture is used.
        return true;
      }

      // A non-inverted transition keeps the texel's own texture on the positive side of
      // AdjDistance, and an inverted one keeps it on the negative side; at zero distance the
      // neighbour's texture is used.
      if (!adjTransition.IsInverted() && adjDirData.AdjDistance > 0f)
      {
        return false;
      }

      if (adjTransition.IsInverted() && adjDirData.AdjDistance < 0f)
      {
        return false;
      }

      return true;
    }

    public float GetTransitionStrength(ref ATexelAdjacentJobData adjDirData, ALocation fromLoc, ALocation adjLoc, Vector3 terrainCoordPos, int terrainLayerIndex)
    {
      ATerrainTransition adjTransition = AMeshTerrainJobHelper.GetAdjacentTransition(IsForHeights, fromLoc, adjLoc);
      if (UseAdjacentTexture(ref adjDirData, adjTransition))
      {
        return adjLoc.GetTerrainType().GetBaseTextureWeight(terrainLayerIndex, adjLoc.TerrainVariation, terrainCoordPos);
      }
      else
      {
        return fromLoc.GetTerrainType().GetBaseTextureWeight(terrainLayerIndex, fromLoc.TerrainVariation, terrainCoordPos);
      }
    }

    public float GetOverflowLayerWeight(ref ATexelJobData texelData, ALocation fromLoc, Vector3 terrainCoordPos, int terrainLayerIndex)
    {
      float totalTransitionStrength = 0f;
      float totalAdjWeight = 0f;

      // Six adjacent directions are checked; only used overflow edges that have a real
      // neighbouring location contribute.
      for (int adjDir = 0; adjDir < 6; ++adjDir)
      {
        ATexelAdjacentJobData adjDirData = AMeshTerrainJobHelper.GetTexelAdjacentJobData(ref AdjacentData, texelData.Index, adjDir);
        if (!adjDirData.IsUsed || !adjDirData.IsOverflowEdge)
        { // texel not in location on this side
          continue;
        }

        ATileCoord adjCoord = AMeshTerrainJobHelper.GetNativeLocationTileCoord(ref NativeLocations, texelData.LocToSculptDirection, adjDir);
        ALocation adjLoc = AMapController.Instance.GetLocation(adjCoord);
        if (adjLoc == null)
        {
          continue;
        }

        float transitionStrength = GetTransitionStrength(ref adjDirData, fromLoc, adjLoc, terrainCoordPos, terrainLayerIndex);

        // adjust weight
        totalAdjWeight += adjDirData.AdjWeight;
        // Weighted average: sides with weights 1 and 3 and strengths 0.2 and 0.6 give (0.2 + 1.8)
        // / 4 = 0.5.
        totalTransitionStrength += transitionStrength * adjDirData.AdjWeight;
      }

      float blendWeight = totalTransitionStrength / totalAdjWeight;
      return blendWeight;
    }

    public float GetBlendWeight(ref ATexelJobData texelData)
    {
      float weightedBlend = 0.0f;
      float totalWeight = 0.0f;

      for (int adjDir = 0; adjDir < 6; ++adjDir)
      {
        ATexelAdjacentJobData adjDirData = AMeshTerrainJobHelper.GetTexelAdjacentJobData(ref AdjacentData, texelData.Index, adjDir);
        // Only sides on the same overflow or non-overflow set as the texel count toward the blend.
        if (adjDirData.IsOverflowEdge != texelData.IsInOverflow)
        { // use the right set on the appropriate side (either overflow or not overflow)
          continue;
        }
        if (!adjDirData.IsUsed)
        { // texel not in location on this side
          continue;
        }
        totalWeight += adjDirData.AdjWeight;
        // Averages BlendWeight across the matching sides, weighted by AdjWeight, giving the Lerp
        // factor used by GetLayerWeight.
        weightedBlend += adjDirData.BlendWeight * adjDirData.AdjWeight;
      }

      return weightedBlend / totalWeight;
    }

    public float GetTransitionLayerWeight(ref ATexelJobData texelData, ALocation fromLoc, Vector3 terrainCoordPos, int layerIndex, int variationIndex)
    {
      float totalTransitionStrength = 0f;
      float totalAdjWeight = 0f;
      for (int adjDir = 0; adjDir < 6; ++adjDir)
      {
        ATexelAdjacentJobData adjDirData = AMeshTerrainJobHelper.GetTexelAdjacentJobData(ref AdjacentData, texelData.Index, adjDir);
        if (!adjDirData.IsUsed)
        { // texel not in location on this side
          continue;
        }

        float transitionStrength = GetTransitionLayerStrength(ref texelData, terrainCoordPos, fromLoc, variationIndex, adjDir, layerIndex);
        // Each side's strength is first scaled by how far that side blends, then averaged by
        // AdjWeight.
        transitionStrength *= adjDirData.BlendWeight;

        // adjust weight
        totalAdjWeight += adjDirData.AdjWeight;
        totalTransitionStrength += transitionStrength * adjDirData.AdjWeight;
      }

      float blendWeight = totalTransitionStrength / totalAdjWeight;
      return blendWeight;
    }

    public float GetTransitionLayerStrength(ref ATexelJobData texelData, Vector3 terrainCoordPos, ALocation fromLoc, int variationIndex, int adjDir, int layerIndex)
    {
      ATileCoord adjCoord = AMeshTerrainJobHelper.GetNativeLocationTileCoord(ref NativeLocations, texelData.LocToSculptDirection, adjDir);
      ALocation adjLoc = AMapController.Instance.GetLocation(adjCoord);
      ATerrainTransition adjTransition = AMeshTerrainJobHelper.GetAdjacentTransition(IsForHeights, fromLoc, adjLoc);

      float strength = 0f;
      // With a transition, its extended weight is used; with only a neighbour, half that
      // neighbour's base weight; with neither, zero.
      if (adjTransition != null)
      {
        strength = adjTransition.GetTransitionExtendedWeight(layerIndex, variationIndex, adjLoc, terrainCoordPos);
      }
      else if (adjLoc != null)
      { // a location exists in the adjacent direction, we have a texel that stretches into the neighbor tile
        // use the neighbor TerrainType
        strength = adjLoc.GetTerrainType().GetBaseTextureWeight(layerIndex, adjLoc.TerrainVariation, terrainCoordPos) / 2f;
      }

      return strength;
    }

    public void SetTerrainLayerWeightsForTexel(ref ATexelJobData texelData, int texelIndex, ANativeLocation nativeLoc)
    {
      float totalWeight = 0.0f;
      ALocation loc = AMapController.Instance.GetLocation(nativeLoc.TileCoord);

      for (int terrainLayerIndex = 0; terrainLayerIndex < LayerCount; ++terrainLayerIndex)
      {
        if (!IsTerrainLayerIncluded(terrainLayerIndex))
        { // just set zero weight
          SetTerrainLayerWeight(texelIndex, terrainLayerIndex, 0f);
          continue;
        }

        // Weights are sampled at the wrapped position, not WorldPosition, so texels wrapped across
        // the terrain edge sample the location they map to.
        float weight = GetLayerWeight(ref texelData, loc, texelData.WrappedPosition, terrainLayerIndex);
        SetTerrainLayerWeight(texelIndex, terrainLayerIndex, weight);
        totalWeight += weight;
      }

      // redistribute the weight
      if (totalWeight == 0.0f)
      {
        // All-zero weights are left as they are, because scaling by 1 / 0 is impossible.
        return;
      }

      if (float.IsNaN(totalWeight))
      {
        ALogger.LogWarningFormat("Total Weight is NaN at {0} for texel {1}", loc.TileCoord, texelIndex);
        return;
      }

      // For example, weights 0.3, 0.1 and 0 total 0.4, and a ratio of 2.5 turns them into 0.75,
      // 0.25 and 0.
      float ratio = 1.0f / totalWeight;
      for (int terrainLayerIndex = 0; terrainLayerIndex < LayerCount; ++terrainLayerIndex)
      {
        float weight = GetTerrainLayerWeight(texelIndex, terrainLayerIndex);
        if (weight > 0f)
        {
          weight *= ratio;
          SetTerrainLayerWeight(texelIndex, terrainLayerIndex, weight);
        }
      }
    }
  }
}
