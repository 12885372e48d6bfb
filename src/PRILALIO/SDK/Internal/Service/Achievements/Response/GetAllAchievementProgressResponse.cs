/*
 * Response body carrying many achievements' progress in a string-keyed dictionary, which stays
 * null unless the body sets it.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    class GetAllAchievementProgressResponse : HTTPBodyBase
    {
        [Preserve]
        public Dictionary<string, AchievementResponse> achievements { get; set; }
    }
}
