namespace ElveNo
{
    /// <summary>
    /// Whether an entity can be built, and what blocks it.
    /// </summary>
    public enum ACanBuildResult
    {
        CBR_CanBuild,
        CBR_Locked,
        CBR_RegionLevel,
        CBR_LockedAndRegionLevel,
    }
}
