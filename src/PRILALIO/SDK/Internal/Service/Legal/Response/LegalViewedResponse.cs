using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Legal.Response
{
    /// <summary>
    /// Class that represents a response from the legal agent on types
    /// of legal document that the player has viewed in this install.
    /// </summary>
    [Preserve]
    internal class LegalViewedResponse : HTTPBodyBase
    {
        /// <summary>
        /// Viewed.
        /// </summary>
        [Preserve]
        public string[] viewed { get; set; }
    }
}
