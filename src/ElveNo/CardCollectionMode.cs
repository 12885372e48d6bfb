/*
 * Enumerates card collection modes: none, ability cards or status cards.
 */
namespace ElveNo
{
    public enum CardCollectionMode
    {
        CCLM_None,
        CCLM_Ability,
        CCLM_Status
    }
}
