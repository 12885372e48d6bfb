namespace ElveNo
{
    /// <summary>
    /// Kind of an age that a research age-advance card leads to.
    /// </summary>
    public enum AAgeType
    {
        AgeType_Default,
        AgeType_Variant,
        AgeType_Crisis,
        AgeType_Victory,
    }
}
