/*
 * Enumerates entity factions. EF_Player, not EF_None, is the zero default.
 */
namespace ElveNo
{
    public enum EntityFaction
    {
        EF_Player,
        EF_Enemy,
        EF_None,
    }
}
