namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    /// <summary>
    /// Search sort keys. DisplayName is zero and the default.
    /// </summary>
    public enum SortMethod
    {
        /// <summary>
        /// The direction of these sort keys is set separately by SearchOrder.
        /// </summary>
        DisplayName,
        Created,
        Updated,
        Rating,
        Popularity,
        /// <summary>
        /// Order in descending order by the activation priority order, a.k.a. _LOADORDER
        /// </summary>
        ActivationOrder
    }
}
