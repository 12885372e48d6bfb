using System;
using UnityEngine;
using System.Xml.Serialization;

namespace ElveNo
{
    /// <summary>
    /// Container class that stores the total "Value" of a game statistic. We use this
    /// value to balance out game economies/stats by running simulations in the editor.
    /// </summary>
    [Serializable()]
    public class AGameValueEntry
    {
        /// <summary>
        /// XML child elements take these field names under each GameValue element.
        /// </summary>
        public string Name;
        public float Base;
        public float Variance;

        /// <summary>
        /// Whether this value should be cast to an integer AFTER adding variance.
        /// </summary>
        public bool IsInt; 
    }

    /// <summary>
    /// Container for our XML serializer to make a root node with data. We use a different node since stats is a list of items in XML,
    /// not a node itself.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("GameValues")]
    public class AGameValuesWrapper
    {
        /// <summary>
        /// The list of stats to serialize and deserialize.
        /// </summary>
        [XmlElement("GameValue")]
        public AGameValueEntry[] Entries;
    }
}
