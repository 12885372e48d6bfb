/*
 * Plain data holder pairing a power target evaluation with a target GameObject, three flags and an
 * integer.
 */
using UnityEngine;

namespace ElveNo {
    public class APlayerAIDelayedCulturePower {
        public ACulturePowerTargetEval PowerData;
        public GameObject TargetGO;

        public bool ValidateTarget;
        public bool DelayedSpending;
        public int PowerRand;
        public bool RequireObservation;
    }
}
