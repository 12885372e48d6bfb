namespace ElveNo
{
    /// <summary>
    /// Listed from friendliest to most hostile, so code may compare relationships by ordinal.
    /// </summary>
    public enum DiplomaticRelationship
    {
        DR_None,                   // We do not have a known relationship with them.
        /// <summary>
        /// The relationship a player has with itself.
        /// </summary>
        DR_Self,
        DR_Alliance,               // Player on this team has formed an alliance with the other player.
        DR_OpenBorders,            // Peace treaty that gives access to units.
        DR_Peace,
        DR_Hostile,
        DR_War,
        
        /// <summary>
        /// Count sentinel, not a real relationship; add new ones above it.
        /// </summary>
        DR_Max
    }
}
