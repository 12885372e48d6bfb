namespace ElveNo
{
    /// <summary>
    /// Action of an advanced start configuration.
    /// </summary>
    public enum AAdvancedStartActionType
    {
        ASA_None,
        ASA_ApplyRegionConfig,
    }
}
