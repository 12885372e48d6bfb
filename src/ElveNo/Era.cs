/*
 * Eras with explicit, gapped values 0, 1, 3, 6 and 8; casting 2, 4, 5 or 7 gives values that no
 * member names.
 */
namespace ElveNo
{
    public enum Era
    {
        Stone = 0,
        Ancient = 1,
        Middle = 3,
        Modern = 6,
        Future = 8
    }
}
