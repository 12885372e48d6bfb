using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Decal projected on the terrain.
    /// </summary>
    public class ATerrainDecal : MonoBehaviour
    {
        public void Reset()
        {
            // The decal lies on the terrain again after it was sculpted
            Vector3 pos = transform.position;
            if (AMeshTerrain.Instance != null && AMeshTerrain.Instance.TerrainChunks.Count > 0)
            {
                pos.y = AMeshTerrain.Instance.GetHeightAt(pos);
                transform.position = pos;
            }
        }
    }
}
