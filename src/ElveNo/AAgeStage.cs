namespace ElveNo
{
    /// <summary>
    /// Stage of a crisis age: not started, charging, or active.
    /// </summary>
    public enum AAgeStage
    {
        AS_None,
        AS_ChargingCrisis,
        AS_Active,
    }
}
