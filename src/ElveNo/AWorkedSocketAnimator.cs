using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Component for managing an animator that should be enabled/disabled when a worker is in a socket
    /// </summary>
    public class AWorkedSocketAnimator : AWorkedSocket {
        Animator AnimatorComponent;

        #region Set/Enable/Disable
        public override void SetComponent() {
            // Searches children as well, and a missing animator only gives a warning; Enable and
            // Disable then do nothing.
            AnimatorComponent = GetComponentInChildren<Animator>();
            if (AnimatorComponent == null) {
                Debug.LogWarningFormat("Failed to find animator component on {0}", gameObject.name);
            }
        }

        public override void Enable() {
            if (AnimatorComponent == null) {
                return;
            }
            AnimatorComponent.enabled = true;
        }

        public override void Disable() {
            if (AnimatorComponent == null) {
                return;
            }
            AnimatorComponent.enabled = false;
        }
        #endregion
    }
}
