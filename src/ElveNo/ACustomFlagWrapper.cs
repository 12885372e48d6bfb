using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Wrapper class used to encode the return list of flag configuration meta-info XML files.  All flags in this
    /// list are currently intended to be used on the actual country's UI or on a diplomatic screen.
    /// 
    /// Construction is driven by custom serialization - Note - Requires "/SYSTEM_CUSTOMNATION/AssetFiles/flags/{NationID}/{FlagID}/{FlagName}.meta"
    /// </summary>
    public class ACustomFlagWrapper
    {
        /// <summary>
        /// Array of flag names that will appear near the Flags array object when serialized.
        /// </summary>
        [XmlArrayItem("Flag")]
        public List<string> FlagNames;
    }
}
