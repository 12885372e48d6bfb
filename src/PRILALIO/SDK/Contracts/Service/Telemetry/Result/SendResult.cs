/*
 * Returns the events rejected on send as field and error pairs; the list starts empty, not null.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
namespace PRILALIO.SDK.Contracts.Service.Telemetry.Result
{
    [Preserve]
    public class SendResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public List<RejectedEvent> RejectedEvents { get; set; }= new List<RejectedEvent>();
    }
}
