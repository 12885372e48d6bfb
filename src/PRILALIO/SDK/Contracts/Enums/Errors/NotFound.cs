/*
 * Not-found error codes for data lookups; values start at 1 and skip 2, so NoModVersion through
 * NoResource take 4 to 8.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
    // Data service errors
    public enum NotFound
    {
        NoDocument = 1,
        NoMod = 3,
        NoModVersion,
        NoModPlayset,
        NoProfile,
        NoAchievement,
        NoResource
    }
}
