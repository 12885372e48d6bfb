using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Container class to fill up when we need to defer armies for calculating realtime combat--
    /// on this application we defer for each skirmish, and resolve the entire battle so we can see
    /// how it played out for each skirmish.
    /// </summary>
    public class APendingCombatInfo
    {
        /// <summary>
        /// The location we're attacking.
        /// </summary>
        public ALocation TargetLocation;

        /// <summary>
        /// Which location the main attack came from.
        /// </summary>
        public ALocation AttackFromLocation;

        /// <summary>
        /// The army that was passed to CheckPendingCombats.
        /// </summary>
        public List<AEntityCharacter> CombatArmy = new List<AEntityCharacter>();

        /// <summary>
        /// Whether to advance to the target location after the combat is resolved.
        /// </summary>
        public bool AttackerAdvanceAfterCombat;

        /// <summary>
        /// Whether this combat is an air attack.
        /// </summary>
        public bool IsAirAttack;
    }
}
