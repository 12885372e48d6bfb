/*
 * Enumerates the outcomes of a can-play check. CPR_CanPlay is zero, and every other member names a
 * reason the card cannot be played.
 */
namespace ElveNo
{
    public enum CanPlayResult
    {
        CPR_CanPlay,
        CPR_NoActionPoints,
        CPR_NoUsesLeft,
        CPR_NoValidChoices,
        CPR_CannotAfford,
        CPR_InvalidEntity,
        CPR_AutoExecuteOnly,
        CPR_InfluenceSuppressed,
        CPR_ExecutorRequired,
        CPR_Cooldown,
        CPR_PlayLimit,
    }
}
