#region

using PRILALIO.SDK.Contracts.Attributes;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Request
{
    /// <summary>
    ///     The telemetry pseudonymization request
    /// </summary>
    [Preserve]
    internal class TelemetryPseudonymizationRequest
    {
        /// <summary>
        ///     The idType of the <b>thirdPartyId"</b> field
        /// </summary>
        [Preserve]
        public string idType;

        /// <summary>
        ///     Third party player identifier. <br />
        ///     i.e: "facebookId-187329472"
        /// </summary>
        [Preserve]
        public string thirdPartyId;
    }
}
