/*
 * Request body naming one achievement, whether it is achieved, and its progress count.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Achievements.Request
{
    [Preserve]
    class RegisterUserDataRequest
    {
        [Preserve]
        public string id;

        [Preserve]
        public bool isAchieved;

        [Preserve]
        public int progress;
    }
}
