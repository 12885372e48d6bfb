/*
 * Enumerates slot position hints ordered front to back, with values 0 to 4.
 */
namespace ElveNo
{
    public enum ASlotHint
    {
        ASH_VeryFront,
        ASH_Forward,
        ASH_Middle,
        ASH_Rearward,
        ASH_VeryBack
    }
}
