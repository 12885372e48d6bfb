namespace ElveNo
{
    /// <summary>
    /// A tile's work priority (AWorkerManager.cWorkPriority); the lowest value is filled first, so
    /// HOME tiles come before any other.
    /// </summary>
    public enum TilePriority
    {
        HOME = 0
    }
}
