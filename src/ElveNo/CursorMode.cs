/*
 * Enumerates cursor modes, from normal to ability, culture and improvement targeting.
 */
namespace ElveNo
{
    public enum CursorMode
    {
        CM_Normal,
        CM_AbilityTarget,
        CM_CultureTarget,
        CM_Debug,
        CM_BuildImprovement,
        CM_DialogMinimized
    }
}
