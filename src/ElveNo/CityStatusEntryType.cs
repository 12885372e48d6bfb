/*
 * Enumerates city status entry kinds, such as siege, unrest, buffs and nearby enemies.
 */
namespace ElveNo
{
    public enum CityStatusEntryType
    {
        CSET_None,
        CSET_Siege,
        CSET_InjuredDefenders,
        CSET_Unrest,
        CSET_CityAttack,
        CSET_Buff,
        CSET_NearbyEnemies,
        CSET_UnrestDelta1,
        CSET_UnrestDelta2
    }
}
