/*
 * Enumerates tooltip lock modes: a timed lock or a keyed lock.
 */
namespace ElveNo
{
    public enum ATooltipMode
    {
        ATM_TimedLock,
        ATM_KeyedLock
    }
}
