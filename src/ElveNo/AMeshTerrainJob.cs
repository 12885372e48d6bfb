using Unity.Jobs;
using UnityEngine;

namespace ElveNo
{
  // When we reveal a location, we set the texture layers and blending texture alphas on texels within that location

  // The west, north, and south edges of the mesh need to use special handling because they are also edges of the terrain mesh, which by virtue of repeating in the 3d engine, connect
  // to the other edge of the terrain mesh.  So, if the wrap around code doesn't kick in ( because we are at the map edge ), then we need to wrap the terrain mesh calcs around behind
  // the camera to do this processing.  That is why those calculations are wiggling around north, west, and south edges.

  public class AMeshTerrainJob
  {
    /// <summary>
    /// Runs the height job synchronously on the main thread, then writes back only texels that lie
    /// inside the location.
    /// </summary>
    public static void SetHeights(int chunkIndex, ALocation atLoc, bool isRevealed)
    {
      TerrainData terrainData = AMeshTerrain.Instance.GetTerrainData(chunkIndex);
      AMeshTerrain.Instance.GetTerrainTextureCoordsAlt(terrainData, chunkIndex, atLoc, false, out int startTerrainCoordX, out int endTerrainCoordX, out int startTerrainCoordZ, out int endTerrainCoordZ);

      ATerrainType terrainType = atLoc.GetTerrainType();
      bool applySmoothing = false;
      if (isRevealed && terrainType.ApplySmoothing)
      {
        applySmoothing = true;
      }

      // End coordinates are inclusive, hence the +1.
      int collumns = endTerrainCoordX - startTerrainCoordX + 1;
      int rows = endTerrainCoordZ - startTerrainCoordZ + 1;

      byte[,] smoothed = new byte[rows, collumns];
      float[,] originalHeights = terrainData.GetHeights(startTerrainCoordX, startTerrainCoordZ, collumns, rows);

      AMeshTerrainHeightJob job = new AMeshTerrainHeightJob(originalHeights.Length, atLoc, new Vector2Int(startTerrainCoordX, startTerrainCoordZ), new Vector2Int(collumns, rows), chunkIndex, isRevealed);
      var jobHandle = job.Schedule(originalHeights.Length, 1);
      jobHandle.Complete();

      for (int texelIndex = 0; texelIndex < job.TexelData.Length; ++texelIndex)
      {
        if (!job.IsInLocation(texelIndex))
        {
          continue;
        }
        // Splits the flat index with rows as the stride, and writes heights as [x, y] on that
        // basis; the split must match the job's GetTexelArrayXY ordering.
        int texelArrayY = texelIndex / rows;
        int texelArrayX = texelIndex - rows * texelArrayY;
        originalHeights[texelArrayX, texelArrayY] = job.GetHeight(texelIndex);
        if (applySmoothing)
        {
          smoothed[texelArrayX, texelArrayY] = 1;
        }
      }

      if (applySmoothing)
      {
        // Only texels flagged in smoothed are smoothed, so terrain outside the location keeps its
        // heights.
        AMeshTerrain.Instance.SmoothHeightField(originalHeights, smoothed, collumns, rows, 1);
      }

      AMeshTerrain.Instance.SetHeightsDelayLOD(chunkIndex, terrainData, startTerrainCoordX, startTerrainCoordZ, originalHeights);
      // Dispose comes after the last read from the job, because GetHeight reads its native arrays.
      job.Dispose();
    }

    public static void SetAlphas(int chunkIndex, ALocation atLoc, bool isRevealed)
    {
      TerrainData terrainData = AMeshTerrain.Instance.GetTerrainData(chunkIndex);
      AMeshTerrain.Instance.GetTerrainTextureCoordsAlt(terrainData, chunkIndex, atLoc, true, out int startTerrainCoordX, out int endTerrainCoordX, out int startTerrainCoordZ, out int endTerrainCoordZ);

      int collumns = endTerrainCoordX - startTerrainCoordX + 1;
      int rows = endTerrainCoordZ - startTerrainCoordZ + 1;
      float[,,] originalAlphas = terrainData.GetAlphamaps(startTerrainCoordX, startTerrainCoordZ, collumns, rows);
      // One parallel job index per alphamap texel in the sub-rectangle.
      int taskCount = collumns * rows;

      AMeshTerrainTextureJob job = new AMeshTerrainTextureJob(taskCount, atLoc, new Vector2Int(startTerrainCoordX, startTerrainCoordZ), new Vector2Int(collumns, rows), chunkIndex, isRevealed);

      // Schedule a bunch of tasks.
      var jobHandle = job.Schedule(taskCount, 1 );

      // Wait for all the tasks to complete.
      jobHandle.Complete();

      // Now write the alphas.
      for (int texelIndex = 0; texelIndex < job.TexelData.Length; ++texelIndex)
      {
        if (!job.IsInLocation(texelIndex))
        { // keep the original alpha at this texel and skip updating it
          continue;
        }
        // rows is passed as the stride for turning the texel index back into array x and y.
        job.SetAlphasForTexel(texelIndex, rows, ref originalAlphas);
      }

      // Set alpha map in terrain data
      AMeshTerrain.Instance.SetAlphamaps(chunkIndex, terrainData, startTerrainCoordX, startTerrainCoordZ, originalAlphas);

      // Cleanup.
      job.Dispose();
    }
  }
}
