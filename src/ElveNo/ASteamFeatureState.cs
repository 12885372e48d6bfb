namespace ElveNo
{
    /// <summary>
    /// Listed from the most blocking state to fully enabled.
    /// </summary>
    public enum ASteamFeatureState
    {
        SFS_UnknownFeature, //indicates that the task is unsupported and hence, any state returned is unknown and should be ignored by the caller
        SFS_NoSteamManager, //steam manager is not running; this should correspond to the steam api not being installed at all, as opposed to steamapi not being initialized, which may suggest an issue
        SFS_NoSteamClient, //the steam client is not running; a platform API will have to be restarted if this condition arises
        SFS_NotLoggedIn, //not currently logged in to steam; in this case, even if the task can be accomplished in a non-steam context, it  cannot be accomplished in a steam context
        SFS_NotEnabledInSteam, //the task cannot be accomplished from a steam context unless the submission has setup the feature (e.g. enabled cloud storage)
        SFS_NotEnabledByUser, //steam/features are available, but the task is turned off by the user (e.g. they don't want to use steam cloud storage)
        /// <summary>
        /// Enabled does not mean in use; the caller must still check whether the feature is active.
        /// </summary>
        SFS_FullyEnabled //the task can be accomplished in a steam context, but may or may not be actually in effect
    }
}
