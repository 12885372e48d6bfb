/*
 * Enumerates air overlay states. Friendly, not None, is the zero default value.
 */
namespace ElveNo
{
    public enum AirOverlayState
    {
        Friendly, Enemy, Mixed, None
    }
}
