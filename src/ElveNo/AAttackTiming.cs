using System;
using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Designer timing for one attack pass across the combat viewer slots.
    /// </summary>
    [Serializable]
    public class AAttackTiming {
        public bool ForceOtherCVSlotsVisible;
        // Duration should advance to (approximately)
        public float TotalSeconds = 1.0f;
        // Vary the start by this much
        public float VaryStartSeconds = 0.15f;
        // Percentage of time to advance from one end of combat slots to the other.
        public float TravelAcrossPct = 0.75f;
        // Time for each member to travel in & out.
        public float ApproachPct = 0.33f;
        /// <summary>
        /// Blend times are in seconds, while the percentage fields are fractions of TotalSeconds.
        /// </summary>
        public float AttackBlendSeconds = 0.2f;
        /// <summary>
        /// With the defaults, approach, attack and return are 0.33, 0.37 and 0.3, which sum to 1.0
        /// of the total time.
        /// </summary>
        public float AttackPct = 0.37f;
        public float ReturnBlendSeconds = 0.2f;
        public float ReturnPct = 0.3f;
        public bool FullTurnRetreat = true;
        public bool OpenGatesOnAttack = true;
    }
}
