/*
 * Enumerates game data modifier kinds: first set, base multiply, add, multiply and final set.
 */
namespace ElveNo
{
    public enum GameDataModifierType
    {
        GDMT_None,
        GDMT_FirstSet,
        GDMT_BaseMultiply,
        GDMT_Add,
        GDMT_Multiply,
        GDMT_FinalSet
    }
}
