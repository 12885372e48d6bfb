/*
 * HTTP body of a pseudonymization reply, adding one pseudonymId string to HTTPBodyBase.
 */
#region

using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Response
{
    [Preserve]
    internal class PseudonymizationResponse : HTTPBodyBase
    {
        [Preserve]
        public string pseudonymId { get; set; }
    }
}
