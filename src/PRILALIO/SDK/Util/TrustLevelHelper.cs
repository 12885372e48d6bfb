/*
 * Translates between trust level names and TrustLevel values through one table. Some names differ
 * from the enum, such as "LimitedWrite" for Refresh and "Maximum" for Full.
 */
namespace PRILALIO.SDK.Util
{
    using PRILALIO.SDK.Contracts.Enums;
    using System.Collections.Generic;

    public static class TrustLevelHelper
    {
        private static Dictionary<string, TrustLevel> levelKVs = new Dictionary<string, TrustLevel>
            { { "Undefined", TrustLevel.Undefined }, { "LimitedWrite", TrustLevel.Refresh }, { "ThirdParty", TrustLevel.ThirdParty }, { "Maximum", TrustLevel.Full } };

        /// <summary>
        /// Lookup is exact and case-sensitive; null or an unknown name such as "maximum" gives
        /// Undefined.
        /// </summary>
        public static TrustLevel GetTrustLevel(string level)
        {
            if (level == null)
            {
                return TrustLevel.Undefined;
            }
            if (levelKVs.ContainsKey(level))
            {
                return levelKVs[level];
            }
            return TrustLevel.Undefined;
        }

        /// <summary>
        /// Scans the table for the name of the given level and, if none matches, returns the name
        /// stored for Undefined.
        /// </summary>
        public static string GetTrustLevel(this TrustLevel level)
        {
            var str = "Undefined";
            foreach (var kv in levelKVs)
            {
                if (level == kv.Value)
                {
                    return kv.Key;
                }
                else if (kv.Value == TrustLevel.Undefined)
                {
                    str = kv.Key;
                }
            }
            return str;
        }
    }
}
