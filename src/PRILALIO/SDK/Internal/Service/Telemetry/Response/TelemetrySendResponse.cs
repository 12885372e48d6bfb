#region

using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Response
{
    /// <summary>
    ///     Result object for the telemetry send response
    /// </summary>
    [Preserve]
    internal class TelemetrySendResponse : HTTPBodyBase
    {
        /// <summary>
        ///     The number of event in the payload request that were succefully accepted.
        /// </summary>
        [Preserve]
        public int accepted;

        /// <summary>
        ///     The list of rejected events.
        /// </summary>
        [Preserve]
        public TelemetryRejectedResponse[] rejected;
    }
}
