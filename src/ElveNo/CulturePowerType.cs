/*
 * Enumerates culture power categories, including CPT_All. CPT_None is the default.
 */
namespace ElveNo
{
    public enum CulturePowerType
    {
        CPT_None,
        CPT_All,
        CPT_Culture,
        CPT_Regional,
        CPT_Direct
    }
}
