namespace ElveNo
{
    /// <summary>
    /// One player row of the new-game settings: who plays it (human or AI), which nation, colour
    /// and bonus, and the UI row that shows it.
    /// </summary>
    public class APlayerConfigEntry
    {
        public bool IsHuman;
        public bool IsEditable;
        /// <summary>
        /// One-based player number of the row.
        /// </summary>
        public int IndexNum;
        /// <summary>
        /// Position shown in the UI (humans first).
        /// </summary>
        public int Position;
        public string ConfigID;
        public APlayerSetupState NationSetup;
        public string BonusName;
        public string HumanName;
        public int AILevel = -1;
        public int ColorProfileIndex = -1;
        /// <summary>
        /// The lobby's ID of the player in this row (0 when not from a lobby).
        /// </summary>
        public ulong ExternalID;
        public ACustomPlayerEntry CustomPlayerEntry;
    }
}
