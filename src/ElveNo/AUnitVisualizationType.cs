/*
 * Enumerates unit display styles (banner, formation or dynamic), with Banner as the default.
 */
namespace ElveNo
{
    public enum AUnitVisualizationType
    {
        Banner,
        Formation,
        Dynamic
    }
}
