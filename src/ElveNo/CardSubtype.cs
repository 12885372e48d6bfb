/*
 * Enumerates card subtypes, including CST_All alongside status, ability, tech and event.
 */
namespace ElveNo
{
    public enum CardSubtype
    {
        CST_None,
        CST_All,
        CST_Status,
        CST_Ability,
        CST_Tech,
        CST_Event
    }
}
