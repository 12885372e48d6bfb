using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map generator read from XML that places clusters of tiles around the centre.
    /// </summary>
    public class AMapGenClusterXML : IMapGenerator
    {
        public string ID;
        /// <summary>
        /// Where the cluster's middle lies from the centre tile (with random variance).
        /// </summary>
        public AMapGenAnchor Anchor = new AMapGenAnchor();
        public int MinRadius;
        public int MaxRadius;
        /// <summary>
        /// How much the weight drops from the middle (1) to the rim: the rim gets 1 - Falloff.
        /// </summary>
        public float Falloff;
        /// <summary>
        /// The middle must be on terrain with this tag (none: anywhere on the map).
        /// </summary>
        public string RequiredTerrainTag;

        protected const int cMaxAnchorTries = 100;

        public Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile)
        {
            AMapController map = AMapController.Instance;
            Dictionary<ATileCoord, float> field = new Dictionary<ATileCoord, float>();

            ATileCoord middle = ATileCoord.MakeInvalid();
            for (int tries = 0; tries < cMaxAnchorTries; ++tries)
            {
                ATileCoord tc = AMapGenNoise.WrapCoord(ABiomeManager.Instance.GetOffsetTileCoord(centerTile, Anchor));
                ALocation loc = tc.IsValid() ? map.GetLocation(tc) : null;
                if (loc != null && AMapGenNoise.HasTerrainTag(loc, RequiredTerrainTag))
                {
                    middle = tc;
                    break;
                }
            }
            if (!middle.IsValid())
            {
                return field;
            }

            int radius = UnityEngine.Random.Range(MinRadius, Mathf.Max(MinRadius, MaxRadius) + 1);
            foreach (ATileCoord tc in AMapController.GetTileCoordsInArea(middle, radius))
            {
                float dist = tc.TileDistance(middle, true);
                field[tc] = (radius > 0) ? 1f - Falloff * dist / radius : 1f;
            }
            return field;
        }

        public GameObject GetGameObject()
        {
            return null;
        }
    }
}
