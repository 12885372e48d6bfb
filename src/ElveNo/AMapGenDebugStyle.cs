/*
 * Enumerates map generation debug dump levels, from MGD_None up to stages, layers and noise.
 */
namespace ElveNo
{
    public enum AMapGenDebugStyle
    {
        MGD_None,
        MGD_DumpMajorStages,
        MGD_DumpMajorStagesAndLayers,
        MGD_DumpMajorStagesLayersAndNoise
    }
}
