using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Combat unit record whose fields are stored in the order set by ACombatProxyFormatter.
    /// </summary>
    public class ACombatProxy
    {
        public ACombatProxyType ProxyType;
        /// <summary>
        /// Starts as an empty list, so a fresh proxy has no data entries rather than null.
        /// </summary>
        public List<ACombatProxyDataEntry> Data = new List<ACombatProxyDataEntry>();
        public int PlayerNum;

        public string EntityTypeInfo;
        public string ID;
    }
}
