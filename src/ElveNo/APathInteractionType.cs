/*
 * Enumerates interactions a path can trigger, from starting combat to forcing an army home.
 */
namespace ElveNo
{
    public enum APathInteractionType
    {
        PIT_StartCombat,
        PIT_DestroyRoutedEnemy,
        PIT_DestroyCivilianEnemy,
        PIT_ForceArmyHome
    }
}
