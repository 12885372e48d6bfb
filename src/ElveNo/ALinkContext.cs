/*
 * Enumerates contexts a link is shown in. ALC_None is last, so it is not the default.
 */
namespace ElveNo
{
    public enum ALinkContext
    {
        ALC_WorldTooltip,
        ALC_UIDarkBG,
        ALC_UILightBG,
        ALC_None
    }
}
