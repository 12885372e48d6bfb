using System;

namespace ElveNo
{
    /// <summary>
    /// One event of the game result log: what happened, on which turn, between which players,
    /// with up to three text payloads.
    /// </summary>
    [Serializable]
    public class AGameResultLogEntry
    {
        public ResultLogEntryType EntryType;
        public int EventID;
        public int PlayerNum;
        public int TargetPlayer;
        public int Turn;
        /// <summary>
        /// Which players may see the entry; -1 means every player.
        /// </summary>
        public int VisiblePlayers;
        public string Payload1;
        public string Payload2;
        public string Payload3;
    }
}
