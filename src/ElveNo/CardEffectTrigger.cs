/*
 * Enumerates what triggers a card effect, from disabling to a random roll.
 */
namespace ElveNo
{
    public enum CardEffectTrigger
    {
        CT_None,
        CT_Disable,
        CT_ExpeditionResult,
        CT_ChallengeResult,
        CT_Random
    }
}
