#region

using PRILALIO.SDK.Contracts.Attributes;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Request
{
    /// <summary>
    ///     Telemetry event data object
    /// </summary>
    [Preserve]
    internal class TelemetryEventRequest
    {
        /// <summary>
        ///     The name of the event.
        /// </summary>
        [Preserve]
        public string event_name = null;

        /// <summary>
        ///     The payload information.
        /// </summary>
        [Preserve]
        public object event_payload = null;

        /// <summary>
        ///     Version of the event schema given by the studio or our telemetry specs.
        /// </summary>
        [Preserve]
        public string event_schema_version = null;
    }
}
