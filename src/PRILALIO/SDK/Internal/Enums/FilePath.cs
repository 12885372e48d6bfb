/*
 * Identifies the SDK's persisted cache files by role, with None as the zero default.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Enums
{
    internal enum FilePath
    {
        None,
        StateCache,
        SessionId,
        SessionData,
        LegalCache,
        PlayerData,
        AchievementsMetadata,
        AchievementsImagedata
    }
}
