/*
 * Response body whose data is an untyped string-keyed dictionary, so every value must be cast
 * before use.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    class RegisterUserDataResponse : HTTPBodyBase
    {
        [Preserve]
        public Dictionary<string, object> data { get; set; }
    }
}
