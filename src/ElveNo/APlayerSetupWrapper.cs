namespace ElveNo
{
    /// <summary>
    /// A nation setup offered in the new-game settings and the player row that has claimed it.
    /// </summary>
    public class APlayerSetupWrapper
    {
        public APlayerSetupState NationSetup;
        public int IndexAcrossAllPlayerSetups;
        /// <summary>
        /// The row using this nation, or null when it is free.
        /// </summary>
        public APlayerConfigEntry CurrentPlayerUsing;
    }
}
