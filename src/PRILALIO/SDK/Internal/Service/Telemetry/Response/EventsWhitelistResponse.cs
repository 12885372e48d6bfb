#region

using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Response
{
    /// <summary>
    ///     Result object for the events whitelist response
    /// </summary>
    [Preserve]
    internal class EventsWhitelistResponse : HTTPBodyBase
    {
        /// <summary>
        ///     The list of events names that are whitelisted
        /// </summary>
        [Preserve]
        public string[] events { get; set; }
    }
}
