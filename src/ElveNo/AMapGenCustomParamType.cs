/*
 * Enumerates custom map generation parameters, with MGC_None as the zero default.
 */
namespace ElveNo
{
    public enum AMapGenCustomParamType
    {
        MGC_None,
        MGC_HasRiver,
        MGC_AdjacentTerrainType,
        MGC_NoTouching
    }
}
