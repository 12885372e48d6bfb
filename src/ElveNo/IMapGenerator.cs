/*
 * Produces a float placement field, keyed by ATileCoord, for a biome layer around a centre tile.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
    public interface IMapGenerator {
        Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile);
        GameObject GetGameObject();
    }
}
