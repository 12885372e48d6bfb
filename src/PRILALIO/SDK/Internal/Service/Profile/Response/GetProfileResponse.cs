using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Profile.Response
{
    /// <summary>
    /// Describes the get profile event response returned by the server.
    /// </summary>
    [Preserve]
    internal class GetProfileResponse : HTTPBodyBase
    {
        [Preserve]
        public string guid { get; set; }

        [Preserve]
        public string franchise { get; set; }

        [Preserve]
        public string username { get; set; }

        /// <summary>
        /// Ban status arrives as a string, not a bool, so it must be parsed before it can fill the
        /// boolean IsBanned in the result.
        /// </summary>
        [Preserve]
        public string isBanned { get; set; }

        /// <summary>
        /// Also sent as a string and needs parsing for the boolean Developer flag.
        /// </summary>
        [Preserve]
        public string developer { get; set; }
    }
}
