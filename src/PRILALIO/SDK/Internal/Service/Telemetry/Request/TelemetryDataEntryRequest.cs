#region

using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Request
{
    /// <summary>
    ///     Data entry for the send telemetry request
    /// </summary>
    [Preserve]
    internal class TelemetryDataEntryRequest
    {
        /// <summary>
        ///     Time, in seconds since the Unix epoch, at which the event took place in game.
        ///     If the time is not known, simply give the time at which the event was uploaded.
        /// </summary>
        [Preserve]
        public string timestamp = null;

        /// <summary>
        ///     The name of the event.
        /// </summary>
        [Preserve]
        public string @event = null;

        /// <summary>
        ///     The key/values pairs for this event data.
        /// </summary>
        [Preserve]
        public List<Tuple<string, string>> key_values = null;
    }
}
