using System;

namespace ElveNo
{
    /// <summary>
    /// One step in the history of a crisis: its charge changing, starting or ending.
    /// </summary>
    [Serializable]
    public class ACrisisHistoryEntry
    {
        public ACrisisHistoryEntryType EntryType;
        public int TurnCount;
        public float ChargeDelta;
        public string CrisisName;
        public string Source;
    }
}
