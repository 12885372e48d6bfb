using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Map generator read from XML that places a custom placement field.
    /// </summary>
    public class AMapGenCustomXML : IMapGenerator
    {
        public string ID;

        public Dictionary<ATileCoord, float> GetPlacementField(ABiomeLayer biomeLayer, ATileCoord centerTile)
        {
            throw new NotImplementedException("unwritten: AMapGenCustomXML.GetPlacementField");
        }

        public GameObject GetGameObject()
        {
            return null;
        }
    }
}
