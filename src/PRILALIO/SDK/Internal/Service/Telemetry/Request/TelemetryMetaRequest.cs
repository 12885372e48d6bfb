#region

using PRILALIO.SDK.Contracts.Attributes;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Request
{
    /// <summary>
    ///     Main request object
    /// </summary>
    [Preserve]
    internal class TelemetryMetaRequest
    {
        /// <summary>
        ///     The identifier for the player account that a player is using.
        /// </summary>
        [Preserve]
        public string paradox_account_id;

        /// <summary>
        ///     Game Universe
        /// </summary>
        [Preserve]
        public string universe;

        /// <summary>
        ///     The user id
        ///     This can be a c2p or steam user id.
        /// </summary>
        [Preserve]
        public string user_id;

        /// <summary>
        ///     Every time a user starts a game session, an application session id is generated.
        ///     This app session Id should tracked items like launcher start, game start/quit, and launcher quit.
        /// </summary>
        [Preserve]
        public string application_session_id;

        /// <summary>
        ///     The currently used game version in vX.X.X.X format.
        /// </summary>
        [Preserve]
        public string application_version;

        /// <summary>
        ///     The platform on which the game is running.
        /// </summary>
        [Preserve]
        public string platform_type;
    }
}
