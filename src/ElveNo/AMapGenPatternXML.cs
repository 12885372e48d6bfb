/*
 * Marks concentric rings around an anchor position offset from the centre tile, giving each ring
 * tile a weight of 1. A tile within Radius of the wrapped middle is kept when its distance is a
 * multiple of the step and it carries the required tag. An invalid middle gives an empty field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map generator read from XML that places a regular pattern around the centre: rings of
    /// tiles every Spacing tiles out to Radius.
    /// </summary>
    public class AMapGenPatternXML : IMapGenerator
    {
        public string ID;
        public AMapGenAnchor Anchor = new AMapGenAnchor();
        public int Radius;
        public int Spacing = 1;
        public string RequiredTerrainTag;

        public Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile)
        {
            AMapController map = AMapController.Instance;
            Dictionary<ATileCoord, float> field = new Dictionary<ATileCoord, float>();
            ATileCoord middle = AMapGenNoise.WrapCoord(ABiomeManager.Instance.GetOffsetTileCoord(centerTile, Anchor));
            if (!middle.IsValid())
            {
                return field;
            }
            // A Spacing of 0 or less counts as 1, which keeps every tile; with Spacing 3, the
            // centre and the rings at 3, 6 and so on are kept.
            int step = Mathf.Max(1, Spacing);
            foreach (ATileCoord tc in AMapController.GetTileCoordsInArea(middle, Radius))
            {
                ALocation loc = map.GetLocation(tc);
                if (loc != null && tc.TileDistance(middle, true) % step == 0 && AMapGenNoise.HasTerrainTag(loc, RequiredTerrainTag))
                {
                    field[tc] = 1f;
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
