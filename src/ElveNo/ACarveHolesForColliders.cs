using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Cuts holes in the terrain for the colliders below it.
    /// </summary>
    public class ACarveHolesForColliders : MonoBehaviour
    {
        public void CutHolesForColliders()
        {
            // The terrain under the object's colliders is cut down to the bottom of the terrain (height 0),
            // so that the mesh shows through it
            if (AMeshTerrain.Instance == null || AMeshTerrain.Instance.TerrainChunks.Count == 0)
            {
                return;
            }
            foreach (Collider collider in GetComponentsInChildren<Collider>())
            {
                Bounds bounds = collider.bounds;
                foreach (int chunkIndex in AMeshTerrain.Instance.GetTerrainOverlapChunksForBounds(bounds))
                {
                    TerrainData data = AMeshTerrain.Instance.GetTerrainData(chunkIndex);
                    int res = data.heightmapResolution;
                    List<TerrainCoord> coords = AMeshTerrain.Instance.GetTerrainCoordsInWorldBounds(chunkIndex, res, bounds, null);
                    if (coords.Count == 0)
                    {
                        continue;
                    }
                    float[,] heights = data.GetHeights(0, 0, res, res);
                    foreach (TerrainCoord coord in coords)
                    {
                        heights[coord.Y, coord.X] = 0f;
                    }
                    AMeshTerrain.Instance.SetHeights(chunkIndex, data, 0, 0, heights);
                }
            }
        }
    }
}
