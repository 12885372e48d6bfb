using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map generator read from XML that shapes land and water over the whole map from a noise
    /// field: high values are land, low values water; the outermost tiles are always water.
    /// </summary>
    public class AMapGenLandmassXML : IMapGenerator
    {
        public string ID;
        public ANoiseGenSettings Noise = new ANoiseGenSettings();
        /// <summary>
        /// Rows and columns along the map's edges that get weight 0 (water).
        /// </summary>
        public int EdgeWaterTiles;

        public Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile)
        {
            AMapController map = AMapController.Instance;
            FastNoise noise = AMapGenNoise.CreateNoise(Noise, biomeLayer);
            Dictionary<ATileCoord, float> field = new Dictionary<ATileCoord, float>();
            for (int y = 0; y < map.Height; ++y)
            {
                for (int x = 0; x < map.Width; ++x)
                {
                    ATileCoord tc = new ATileCoord(x, y);
                    bool isEdge = x < EdgeWaterTiles || y < EdgeWaterTiles || x >= map.Width - EdgeWaterTiles || y >= map.Height - EdgeWaterTiles;
                    field[tc] = isEdge ? 0f : AMapGenNoise.Sample(noise, Noise, tc, map.Width, map.Height);
                }
            }
            return field;
        }

        public GameObject GetGameObject()
        {
            return null;
        }
    }
}
