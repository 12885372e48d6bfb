#region

using System.Collections.Generic;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Result
{
    /// <summary>
    ///     Result of the events whitelist
    /// </summary>
    [Preserve]
    internal class EventsWhitelistResult : Contracts.Result
    {
        /// <summary>
        ///     The list of event names
        /// </summary>
        [Preserve]
        public List<string> EventNames { get; set; } = new List<string>();
    }
}
