/*
 * Enumerates card target kinds, such as location, entity tag, deck, player and region. NONE is the
 * default.
 */
namespace ElveNo
{
    public enum CardTargetType
    {
        NONE,
        LOC,
        ENTTAG,
        ENTTAGATLOC,
        ENTTAGREGION,
        ENTTYPE,
        GAME,
        ENT,
        DECK,
        SUBMODULE,
        TILESLOT,
        PLAYER,
        REGION,
    }
}
