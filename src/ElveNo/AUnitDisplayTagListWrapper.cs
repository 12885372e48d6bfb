/*
 * Maps an XML document rooted at UnitDisplayTags into two string lists, primary and secondary,
 * each read from Tag elements.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ElveNo
{
    [XmlRoot("UnitDisplayTags")]
    public class AUnitDisplayTagListWrapper
    {
        [XmlArrayItem(ElementName = "Tag")]
        public List<string> PrimaryTags;

        [XmlArrayItem(ElementName = "Tag")]
        public List<string> SecondaryTags;
    } //end class


} //end namepsace
