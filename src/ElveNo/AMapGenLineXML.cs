using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map generator read from XML that places a line of tiles.
    /// </summary>
    public class AMapGenLineXML : IMapGenerator
    {
        public string ID;

        public Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile)
        {
            throw new NotImplementedException("unwritten: AMapGenLineXML.GetPlacementField");
        }

        public GameObject GetGameObject()
        {
            return null;
        }
    }
}
