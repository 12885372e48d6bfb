using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Runs each frame until it returns true; the action stays queued until then.
    /// </summary>
    public delegate bool CultureEffectDelegate(ACulturePower p, APlayer plr, UnityEngine.GameObject targetObj); //returns true if the action is complete and can be removed from the action queue
}
