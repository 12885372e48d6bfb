/*
 * Response body wrapping a single achievement's progress on top of the shared HTTP body base.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    class GetAchievementProgressResponse : HTTPBodyBase
    {
        [Preserve]
        public AchievementResponse achievement { get; set; }
    }
}
