using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map generator read from XML that gives every location with the required terrain tag a
    /// noise weight, so the layer's entries pick its terrain by range.
    /// </summary>
    public class AMapGenTerrainSelectorXML : IMapGenerator
    {
        public string ID;
        public ANoiseGenSettings Noise = new ANoiseGenSettings();
        public string RequiredTerrainTag;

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
                    ALocation loc = map.GetLocation(tc);
                    if (loc != null && AMapGenNoise.HasTerrainTag(loc, RequiredTerrainTag))
                    {
                        field[tc] = AMapGenNoise.Sample(noise, Noise, tc, map.Width, map.Height);
                    }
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
