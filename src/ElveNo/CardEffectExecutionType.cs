/*
 * Enumerates how a card's effects execute: all of them, by choice, passively, or the first valid
 * one.
 */
namespace ElveNo
{
    public enum CardEffectExecutionType {
        CX_All,
        CX_Choice,
        CX_Passive,
        CX_FirstValid
    }
}
