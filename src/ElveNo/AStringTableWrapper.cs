/*
 * Maps a GameStrings XML root's Entry elements onto an entry array.
 */
using UnityEngine;

using System.Xml.Serialization;

namespace ElveNo
{
    [XmlRoot("GameStrings")]
    public class AStringTableWrapper
    {
        [XmlElement("Entry")]
        public AStringTableEntry[] Entries;
    }
}
