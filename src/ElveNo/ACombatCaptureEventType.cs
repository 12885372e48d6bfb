namespace ElveNo
{
    /// <summary>
    /// Kind of event recorded in a combat capture for replay.
    /// </summary>
    public enum ACombatCaptureEventType
    {
        CCE_None,
        CCE_Attack,
        CCE_Damage,
        CCE_Death,
        CCE_Message,
    }
}
