/*
 * Enumerates vsync settings with explicit values, from Off = 0 to Quarter = 4.
 */
namespace ElveNo
{
    public enum AOptionVSync
    {
        Off = 0,
        Full = 1,
        Half = 2,
        Third = 3,
        Quarter = 4
    }
}
