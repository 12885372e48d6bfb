/*
 * Holds one list per generator kind, filled by XmlSerializer; ABiomeManager.LoadGeneratorsFromXML
 * walks the six lists in a fixed order and indexes each entry by ID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    // Container for all generator types defined in XML
    public class AMapGeneratorContainer
    {
        public List<AMapGenClusterXML> MapGenClusters;
        public List<AMapGenPatternXML> MapGenPatterns;
        public List<AMapGenTerrainSelectorXML> MapGenTerrainSelectors;
        public List<AMapGenLandmassXML> MapGenLandmasses;
        public List<AMapGenLineXML> MapGenLines;
        public List<AMapGenCustomXML> MapGenCustoms;
    }

}
