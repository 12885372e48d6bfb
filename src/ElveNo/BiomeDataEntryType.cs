/*
 * Enumerates biome data entry kinds: terrain, tile, unit and river placement.
 */
namespace ElveNo
{
    public enum BiomeDataEntryType
    {
        BDE_NONE,

        BDE_TERRAIN,

        BDE_TILE,

        BDE_UNIT,

        BDE_PLACERIVERS,
    }
}
