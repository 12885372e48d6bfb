/*
 * Enumerates event result effect kinds: none, game data base, or game data buff.
 */
namespace ElveNo
{
    public enum AResultEffectType
    {
        RET_None,
        RET_GameDataBase,
        RET_GameDataBuff,
    }
}
