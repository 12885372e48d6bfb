using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// The running log of game events. Event IDs rise by one per entry, so an undo can cut the
    /// log back to the ID it had before the undone action.
    /// </summary>
    [Serializable]
    public class AGameResultLog
    {
        public List<AGameResultLogEntry> LogEntries = new List<AGameResultLogEntry>();
        /// <summary>
        /// The oldest entries are dropped once the log holds more than this many.
        /// </summary>
        public int MaxLogSize = 1000;
        public int NextEventID;
        public string GameID;

        public void AddEntry(ResultLogEntryType entryType, int playerNum, int targetPlayer, string payload1, string payload2, string payload3)
        {
            AGameResultLogEntry entry = new AGameResultLogEntry();
            entry.EntryType = entryType;
            entry.EventID = NextEventID++;
            entry.PlayerNum = playerNum;
            entry.TargetPlayer = targetPlayer;
            entry.Turn = (AGame.Instance != null) ? AGame.Instance.TurnCount : 0;
            entry.VisiblePlayers = -1;
            entry.Payload1 = payload1;
            entry.Payload2 = payload2;
            entry.Payload3 = payload3;

            if (LogEntries == null)
            {
                LogEntries = new List<AGameResultLogEntry>();
            }
            LogEntries.Add(entry);

            if (MaxLogSize > 0 && LogEntries.Count > MaxLogSize)
            {
                LogEntries.RemoveRange(0, LogEntries.Count - MaxLogSize);
            }
        }

        /// <summary>
        /// Removes every entry whose event ID is the given one or later.
        /// </summary>
        public void RemoveEntriesAtAndBeyond(int eventID)
        {
            if (LogEntries == null)
            {
                return;
            }
            LogEntries.RemoveAll(e => e.EventID >= eventID);
        }
    }
}
