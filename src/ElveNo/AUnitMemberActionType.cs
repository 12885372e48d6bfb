/*
 * Enumerates unit member actions, including idle, move, attack, die, open and close. UMA_None is
 * the default.
 */
namespace ElveNo
{
    public enum AUnitMemberActionType
    {
        UMA_None,
        UMA_Idle,
        UMA_Move,
        UMA_Rotate,
        UMA_Rest,
        UMA_Guard,
        UMA_Attack,
        UMA_Die,
        UMA_TakeDamage,
        UMA_HealDamage,
        UMA_Open,
        UMA_Close
    }
}
