/*
 * One achievement's progress as sent by the server; the achieved and updated values stay as
 * unparsed strings.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Achievements.Response
{
    [Preserve]
    class AchievementResponse
    {
        [Preserve]
        public bool isAchieved { get; set; }

        [Preserve]
        public string achieved { get; set; }

        [Preserve]
        public string updated { get; set; }

        [Preserve]
        public int progress { get; set; }
    }
}
