/*
 * Types for XmlSerializer that read an EntityInfoList document of AEntityInfo records and pair
 * each TypeID with its info.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
    [XmlRoot("EntityInfoList")]
    public class AEntityInfoListWrapper
    {
        /// <summary>
        /// Each entry is a repeated EntityInfo element directly under the root, with no wrapping
        /// array element.
        /// </summary>
        [XmlElement("EntityInfo")]
        public AEntityInfo[] Entries;
    }

    [Serializable]
    public class AEntityInfoEntry
    {
        public string TypeID;
        public AEntityInfo Info;
    }




}
