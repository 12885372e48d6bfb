namespace ElveNo
{
    /// <summary>
    /// How urgent a game alert is: normal, shown as a popup, or required before the turn can end.
    /// </summary>
    public enum AGameAlertSeverity
    {
        GAS_Normal,
        GAS_Popup,
        GAS_Required,
    }
}
