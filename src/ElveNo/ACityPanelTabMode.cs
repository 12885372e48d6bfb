namespace ElveNo
{
    /// <summary>
    /// Tabs of the city panel; CPTM_Invalid means no tab.
    /// </summary>
    public enum ACityPanelTabMode
    {
        CPTM_Invalid,
        CPTM_Build,
        CPTM_Workers,
        CPTM_Towns,
    }
}
