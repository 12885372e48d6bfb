using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Returning false makes the caller run the same effect again on the next frame, so the effect
    /// must be safe to re-enter. The out flag must always be set, and it says whether undo history
    /// should be cleared.
    /// </summary>
    public delegate bool CardEffectDelegate(AEntity effectExecutor, ACard fromCard, int choiceIndex, int effectIndex, int challengeResult, UnityEngine.GameObject externalTarget, APlayer activePlayer, out bool clearUndoBuffer); //returns true if the card's current effect's execution is considered complete; false if it needs to be re-called next frame
}
