using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Debug export of generated maps to PNG files.
    /// </summary>
    public static class AMapToPNGHelper
    {
        public static void ExportMapToPNG(ABiomeData biome, ABiomeLayer layer = null, List<ATileCoord> pngTiles = null)
        {
            throw new NotImplementedException("unwritten: AMapToPNGHelper.ExportMapToPNG");
        }

        public static void ExportWorldMapToPNG(string biomeID, string stageName)
        {
            throw new NotImplementedException("unwritten: AMapToPNGHelper.ExportWorldMapToPNG");
        }
    }
}
