#region

using PRILALIO.SDK.Contracts.Attributes;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Request
{
    /// <summary>
    ///     Main request object
    /// </summary>
    [Preserve]
    internal class TelemetrySendRequest
    {
        /// <summary>
        ///     The source of the ecosystem that is sending possibly platform-dependent events.
        /// </summary>
        [Preserve]
        public string app_ecosystem;

        /// <summary>
        ///     The type of the UserID provided
        ///     Either "steam" or "c2p".
        /// </summary>
        [Preserve]
        public string user_id_type;

        /// <summary>
        ///     The user unique identifier
        /// </summary>
        [Preserve]
        public string user_id;

        /// <summary>
        ///     The identifier for the player account that a player is using.
        /// </summary>
        [Preserve]
        public string paradox_account_id;

        /// <summary>
        ///     The game version in vX.X.X.X format.
        /// </summary>
        [Preserve]
        public string app_version;

        /// <summary>
        ///     The unique checksum given by the integrator of the current game path and file list
        /// </summary>
        [Preserve]
        public string app_checksum;

        /// <summary>
        ///     The app session id the telemetry is tracked in
        /// </summary>
        [Preserve]
        public string app_session_id;

        /// <summary>
        ///     The data sent in this payload
        /// </summary>
        [Preserve]
        public TelemetryEventRequest[] events;
    }
}
