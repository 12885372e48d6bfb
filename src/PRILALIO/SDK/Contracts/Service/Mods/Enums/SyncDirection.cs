namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    /// <summary>
    /// Determines the sync direction to perform
    /// </summary>
    public enum SyncDirection
    {
        /// <summary>
        /// Doesn't override sync direction, performs based on what has changed
        /// </summary>
        Default,
        /// <summary>
        /// Pushes local changes up to the platform
        /// </summary>
        Downstream,
        /// <summary>
        /// Pushes platform changes down to local
        /// </summary>
        Upstream
    }
}
