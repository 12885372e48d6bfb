namespace ElveNo
{
    /// <summary>
    /// Kinds of events sent through AEventBroadcaster.
    /// </summary>
    public enum AEventType
    {
        AEV_GameDataChange,
    }
}
