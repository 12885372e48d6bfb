namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    /// <summary>
    /// Ascending is zero and the default.
    /// </summary>
    public enum SearchOrder
    {
        /// <summary>
        /// Sort order from low to high, i.e. A to Z when sorting by name
        /// </summary>
        Ascending,
        /// <summary>
        /// Sort order from high to low, i.e. Z to A when sorting by name
        /// </summary>
        Descending
    }
}
