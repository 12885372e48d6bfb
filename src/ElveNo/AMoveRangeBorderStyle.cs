/*
 * Enumerates border styles for a move range: move, air attack or city attack.
 */
namespace ElveNo
{
    public enum AMoveRangeBorderStyle
    {
        MRB_Move,
        MRB_AirAttack,
        MRB_CityAttack
    }
}
