namespace ElveNo
{
    /// <summary>
    /// Which deck items the debug panel lists.
    /// </summary>
    public enum DebugDeckPanelShowType
    {
        DDPST_Current,   // Only show items in the Current Deck.
        DDPST_History,    // Only show items in the History Deck.
        DDPST_Definition, // Only show deck definitons.
    }
}
