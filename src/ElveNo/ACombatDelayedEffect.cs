using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Helper to track and spawn combat effects across time.
    /// </summary>
    public class ACombatDelayedEffect {
        public ACombatUnitDisplay Target;
        public GameObject UsePrefab;
        /// <summary>
        /// Duration and SpawnTime are in whatever time units the code that spawns these effects
        /// uses.
        /// </summary>
        public float Duration;
        public float SpawnTime;
        public bool Flip;
    }
}
