namespace PRILALIO.SDK.Contracts.Service.Mods.Enums
{
    /// <summary>
    /// Members number from zero in order, so Subscribed is the default value.
    /// </summary>
    public enum LocalType
    {
        /// <summary>
        /// Default type of mod which all remote mods are by default
        /// </summary>
        Subscribed,
        /// <summary>
        /// Work in Progress mod that's managed by a PDS instance, uploads usually
        /// from a specific folder
        /// </summary>
        WorkInProgress,
        /// <summary>
        /// Represents an unmanaged mod. This is a local mod that's not present in the
        /// platform / managed by PDS.
        /// </summary>
        Unmanaged
    }
}
