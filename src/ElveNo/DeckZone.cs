namespace ElveNo
{
    /// <summary>
    /// Which deck a card is in.
    /// </summary>
    public enum DeckZone
    {
        DZ_AnyNormal,   // A non-definition deck.
        DZ_Current,     // The Current Deck.
        DZ_History,     // The History Deck.
        DZ_Definition,  // A Definition Deck.
    }
}
