namespace PRILALIO.SDK.Contracts.Enums.Errors
{
    /// <summary>
    /// Mods service specific errors
    /// </summary>
    public enum Mods
    {
        /// <summary>
        /// Some users are running _mod files with required PDS handling. A prompt should be shown before continuing.
        /// </summary>
        PromptNeeded,

        /// <summary>
        /// There's already a sync operation ongoing in the mods service.
        /// </summary>
        SyncOngoing,

        /// <summary>
        /// One of the mod operations requested is already busy and can't be completed.
        /// </summary>
        OperationsOngoing,

        /// <summary>
        /// An error occured during an operation and it cannot be completed (IE 423 error on mod operation).
        /// </summary>
        UnableToComplete,

        /// <summary>
        /// There was an issue with local mod management.
        /// </summary>
        LocalError
    }
}
