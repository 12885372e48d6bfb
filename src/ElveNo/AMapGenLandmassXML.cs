using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map generator read from XML that places a landmass.
    /// </summary>
    public class AMapGenLandmassXML : IMapGenerator
    {
        public string ID;

        public Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile)
        {
            throw new NotImplementedException("unwritten: AMapGenLandmassXML.GetPlacementField");
        }

        public GameObject GetGameObject()
        {
            return null;
        }
    }
}
