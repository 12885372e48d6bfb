/*
 * Describes ideal army stack compositions as a maximum unit count plus a list of unit tags, read
 * from XML where each tag is a UnitTag element. A separate info record pairs a stack with a score,
 * the tags it still needs and its spare units.
 */
using System.Collections.Generic;

namespace ElveNo
{
    public class AStackCompositionInfo
    {
        public AArmyStack Stack;
        public float BestScore;
        public List<string> NeededUnitsTags = new List<string>();
        public List<AEntityCharacter> SpareUnits = new List<AEntityCharacter>();
    }

    public class AStackComposition
    {
        public int MaxUnits;

        [System.Xml.Serialization.XmlArray]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "UnitTag")]
        public List<string> UnitTags = new List<string>();

        public AStackComposition()
        {

        }

        /// <summary>
        /// The tags are copied into this object's own list, so later edits to either list do not
        /// affect the other.
        /// </summary>
        public AStackComposition(AStackComposition copyFrom)
        {
            MaxUnits = copyFrom.MaxUnits;
            UnitTags.Clear();
            UnitTags.AddRange(copyFrom.UnitTags);
        }
    }


}
