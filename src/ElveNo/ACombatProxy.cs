/*
 * A combat proxy's type, owner number and identifiers, plus a list of float values stored under
 * string keys that GetData searches.
 */
using System.Collections.Generic;

namespace ElveNo
{
    public class ACombatProxy
    {
        public ACombatProxyType ProxyType;
        public List<ACombatProxyDataEntry> Data = new List<ACombatProxyDataEntry>();
        public int PlayerNum;

        public string EntityTypeInfo;
        public string ID;

        /// <summary>
        /// The value stored under key, or defaultVal when there is none.
        /// </summary>
        public float GetData(string key, float defaultVal)
        {
            // Linear scan using ordinal string equality, and the first match wins, so a later
            // duplicate key is never returned. Example: entries (speed, 2) then (speed, 5) give 2
            // for "speed".
            foreach (ACombatProxyDataEntry entry in Data)
            {
                if (entry.Key == key)
                {
                    return entry.Val;
                }
            }
            return defaultVal;
        }
    }
}
