/*
 * Enumerates dialog placements (normal, left or right), with DPOS_Normal as the default.
 */
namespace ElveNo
{
    public enum DialogPosition
    {
        DPOS_Normal,
        DPOS_Left,
        DPOS_Right
    }
}
