#region

using PRILALIO.SDK.Contracts.Attributes;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Response
{
    /// <summary>
    /// One entry of the rejected list in a send reply, naming the failing field and its value.
    /// </summary>
    [Preserve]
    internal class TelemetryRejectedResponse
    {
        /// <summary>
        ///     name of the field that contained the error
        /// </summary>
        [Preserve]
        public string field = null;

        /// <summary>
        ///     the incorrect value
        /// </summary>
        [Preserve]
        public string value = null;
    }
}
