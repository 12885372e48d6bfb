/*
 * Enumerates vassal conversion kinds: settler, outpost, conquest, envoy and released.
 */
namespace ElveNo
{
    public enum AVassalConversionType
    {
        VCT_None,
        VCT_Settler,
        VCT_Outpost,
        VCT_Conquest,
        VCT_Envoy,
        VCT_Released
    }
}
