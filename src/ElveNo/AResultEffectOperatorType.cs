/*
 * Enumerates how an event result value is applied: none, add or multiply.
 */
namespace ElveNo
{
    public enum AResultEffectOperatorType
    {
        REOT_None,
        REOT_Add,
        REOT_Multiply,
    }
}
