using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map generator read from XML that places tiles chosen by terrain.
    /// </summary>
    public class AMapGenTerrainSelectorXML : IMapGenerator
    {
        public string ID;

        public Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile)
        {
            throw new NotImplementedException("unwritten: AMapGenTerrainSelectorXML.GetPlacementField");
        }

        public GameObject GetGameObject()
        {
            return null;
        }
    }
}
