namespace ElveNo
{
    /// <summary>
    /// A player colour offered in the new-game settings and the player row that has claimed it.
    /// </summary>
    public class APlayerColorEntry
    {
        public AColorProfile Profile;
        /// <summary>
        /// Index of this entry in the list of player colours.
        /// </summary>
        public int IndexAcrossAllColors;
        /// <summary>
        /// The row using this colour, or null when it is free.
        /// </summary>
        public APlayerConfigEntry CurrentPlayerUsing;
    }
}
