using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Runtime name table: hands out names, preferring those used least so far.
    /// </summary>
    public class AEntityNameTable
    {
        public string ID;
        public NameTableType TableType;
        public List<string> Names = new List<string>();
        public List<int> UsageCounts = new List<int>();

        public void Init(string id, NameTableType tableType, List<string> names)
        {
            ID = id;
            TableType = tableType;
            Names = new List<string>(names ?? new List<string>());
            UsageCounts = new List<int>();
            for (int i = 0; i < Names.Count; i++)
            {
                UsageCounts.Add(0);
            }
        }

        /// <summary>
        /// Picks at random among the least used names and counts the use; null for an empty table.
        /// </summary>
        public string ChooseName(Random rand)
        {
            if (Names.Count == 0)
            {
                return null;
            }
            int minUse = int.MaxValue;
            for (int i = 0; i < UsageCounts.Count; i++)
            {
                minUse = Math.Min(minUse, UsageCounts[i]);
            }
            List<int> candidates = new List<int>();
            for (int i = 0; i < UsageCounts.Count; i++)
            {
                if (UsageCounts[i] == minUse)
                {
                    candidates.Add(i);
                }
            }
            int pick = candidates[rand.Next(candidates.Count)];
            UsageCounts[pick]++;
            return Names[pick];
        }
    }
}
