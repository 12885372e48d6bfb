/*
 * Holds named float amounts where each key appears once, adding deltas to an existing entry and
 * clamping the result at zero. Within this class, new entries are only created by GetOrCreate.
 * Copy rebuilds a set by replaying each entry as an adjustment onto an empty set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    [System.Serializable]
    public class AResourceSetEntry
    {
        public string Key;
        public float Val;
    }

    [System.Serializable]
    public class AResourceSet
    {
        public List<AResourceSetEntry> Entries = new List<AResourceSetEntry>();

        public AResourceSet Copy()
        {
            AResourceSet retVal = new AResourceSet();
            foreach(AResourceSetEntry e in Entries)
            {
                retVal.AdjustBy(e);
            }

            return retVal;
        }

        /// <summary>
        /// Creates the key's entry at 0 if needed, adds the delta, and clamps below at 0. For
        /// example, 2 adjusted by -5 becomes 0, not -3.
        /// </summary>
        public void AdjustBy(AResourceSetEntry e)
        {
            AResourceSetEntry curEntry = GetOrCreate(e.Key);
            curEntry.Val += e.Val;
            if(curEntry.Val < 0)
            {
                curEntry.Val = 0;
            }
        }

        public void AdjustBy(string resKey, float delta)
        {
            AResourceSetEntry newEntry = new AResourceSetEntry();
            newEntry.Key = resKey;
            newEntry.Val = delta;
            AdjustBy(newEntry);
        }

        public AResourceSetEntry GetOrCreate(string resKey)
        {
            // See if entry already exists
            foreach (AResourceSetEntry entry in Entries)
            {
                // String Equals is ordinal and case-sensitive, so keys that differ only in case
                // get separate entries.
                if (entry.Key.Equals(resKey))
                {
                    return entry;
                }
            }

                 
            AResourceSetEntry newEntry = new AResourceSetEntry();
            newEntry.Key = resKey;
            newEntry.Val = 0.0f;
            Entries.Add(newEntry);
            return newEntry;
        }


        public float GetTotal()
        {
            float retVal = 0.0f;
            foreach(AResourceSetEntry e in Entries)
            {
                retVal += e.Val;
            }
            return retVal;
        }


        /// <summary>
        /// Only existing keys are touched, and keys that gd has no float for stay unchanged.
        /// AdjustBy finds the existing entry, so Entries is not appended to during this foreach.
        /// </summary>
        public void AdjustFromGameData(AGameData gd, float adjFactor = 1.0f)
        {
            foreach(AResourceSetEntry e in Entries)
            {
                float adjVal = 0.0f;
                if(gd.CheckForFloatValue(e.Key, out adjVal))
                {
                    AdjustBy(e.Key, adjVal * adjFactor);
                }
            }
        }

    }
}
