/*
 * Builds a weighted band of tiles along a straight line between two anchor positions offset from
 * the centre tile. The line is sampled in cube coordinates, and each sample is wrapped onto the
 * map. Tiles within half the width of a sample are weighted by their distance from it, and where
 * samples overlap, a tile keeps its highest weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map generator read from XML that places a line of tiles from one anchor to another, Width
    /// tiles wide; the weight falls from 1 on the line to 0.5 at its sides.
    /// </summary>
    public class AMapGenLineXML : IMapGenerator
    {
        public string ID;
        public AMapGenAnchor Anchor = new AMapGenAnchor();
        public AMapGenAnchor EndAnchor = new AMapGenAnchor();
        public int Width = 1;
        public string RequiredTerrainTag;

        public Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile)
        {
            AMapController map = AMapController.Instance;
            Dictionary<ATileCoord, float> field = new Dictionary<ATileCoord, float>();
            ATileCoord from = ABiomeManager.Instance.GetOffsetTileCoord(centerTile, Anchor);
            ATileCoord to = ABiomeManager.Instance.GetOffsetTileCoord(centerTile, EndAnchor);
            ACubeTileCoord a = new ACubeTileCoord(from);
            ACubeTileCoord b = new ACubeTileCoord(to);
            // This is the cube distance between the ends, kept at least 1 so t below never divides
            // by zero; ends on the same tile give two samples of that tile.
            int steps = Mathf.Max(1, (Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y) + Math.Abs(a.Z - b.Z)) / 2);
            // A Width of 1 or 2 gives 0 (the line alone), and a Width of 5 gives 2.
            int halfWidth = Mathf.Max(0, (Width - 1) / 2);
            for (int i = 0; i <= steps; ++i)
            {
                float t = (float)i / steps;
                ACubeTileCoord onLine = ACubeTileCoord.FromRoundedCubeCoords(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, a.Z + (b.Z - a.Z) * t);
                ATileCoord lineCoord = AMapGenNoise.WrapCoord(onLine.ConvertToTileCoord());
                if (!lineCoord.IsValid())
                {
                    continue;
                }
                foreach (ATileCoord tc in AMapController.GetTileCoordsInArea(lineCoord, halfWidth))
                {
                    ALocation loc = map.GetLocation(tc);
                    if (loc == null || !AMapGenNoise.HasTerrainTag(loc, RequiredTerrainTag))
                    {
                        continue;
                    }
                    // With halfWidth 2, a tile at distance 1 gets 0.75 and one at distance 2 gets
                    // 0.5.
                    float weight = (halfWidth > 0) ? 1f - 0.5f * tc.TileDistance(lineCoord, true) / halfWidth : 1f;
                    float old;
                    if (!field.TryGetValue(tc, out old) || old < weight)
                    {
                        field[tc] = weight;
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
