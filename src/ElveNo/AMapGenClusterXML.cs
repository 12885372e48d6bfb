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

        public Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile)
        {
            throw new NotImplementedException("unwritten: AMapGenClusterXML.GetPlacementField");
        }

        public GameObject GetGameObject()
        {
            return null;
        }
    }
}
