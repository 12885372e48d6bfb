/*
 * Enumerates start-position layouts for biome data: random, separated or halves.
 */
namespace ElveNo
{
    public enum BiomeDataStartPositionType
    {
        BDSTART_NONE,

        BDSTART_RANDOM,

        BDSTART_SEPARATED,

        BDSTART_HALVES,
    }
}
