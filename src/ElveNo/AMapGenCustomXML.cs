/*
 * Marks every map tile that carries the required terrain tag and meets one selectable condition,
 * giving each a weight of 1. GetPlacementField scans every row and column of the current map and
 * asks PassesCondition about each location that exists and has the tag. Tiles that fail are left
 * out of the dictionary rather than given 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map generator read from XML that gives weight 1 to every location meeting a condition
    /// (AMapGenCustomParamType) with the required terrain tag.
    /// </summary>
    public class AMapGenCustomXML : IMapGenerator
    {
        public string ID;
        public AMapGenCustomParamType ParamType;
        /// <summary>
        /// The terrain type ID the adjacency conditions test.
        /// </summary>
        public string Param;
        public string RequiredTerrainTag;

        public Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile)
        {
            AMapController map = AMapController.Instance;
            Dictionary<ATileCoord, float> field = new Dictionary<ATileCoord, float>();
            for (int y = 0; y < map.Height; ++y)
            {
                for (int x = 0; x < map.Width; ++x)
                {
                    ALocation loc = map.GetLocation(new ATileCoord(x, y));
                    if (loc != null && AMapGenNoise.HasTerrainTag(loc, RequiredTerrainTag) && PassesCondition(loc))
                    {
                        field[loc.TileCoord] = 1f;
                    }
                }
            }
            return field;
        }

        /// <summary>
        /// MGC_NoTouching needs two things: the tile itself is not of type Param, and none of its
        /// neighbours is. A type that matches no case lets every tagged tile pass.
        /// </summary>
        protected bool PassesCondition(ALocation loc)
        {
            switch (ParamType)
            {
                case AMapGenCustomParamType.MGC_HasRiver:
                    return loc.HasAnyRiverEdges();
                case AMapGenCustomParamType.MGC_AdjacentTerrainType:
                    return loc.GetAdjacentLocationsWithTerrainType(Param).Count > 0;
                case AMapGenCustomParamType.MGC_NoTouching:
                    return loc.TerrainType != Param && loc.GetAdjacentLocationsWithTerrainType(Param).Count == 0;
                default:
                    return true;
            }
        }

        public GameObject GetGameObject()
        {
            return null;
        }
    }
}
