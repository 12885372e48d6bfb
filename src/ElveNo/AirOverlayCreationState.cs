/*
 * Enumerates air overlay creation states. Selection, not None, is the default.
 */
namespace ElveNo
{
    public enum AirOverlayCreationState
    {
        Selection, Filter, None
    }
}
