using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Component for managing a particle system that should be enabled/disabled when a worker is in a socket
    /// </summary>
    public class AWorkedSocketParticle : AWorkedSocket {
        ParticleSystem ParticleComponent;

        #region Set/Enable/Disable
        public override void SetComponent() {
            // Looks only on this game object, not on its children, unlike the animator socket.
            if (TryGetComponent(out ParticleComponent) == false) {
                Debug.LogWarningFormat("Failed to find a ParticleSystem component on {0}", gameObject.name);
                return;
            }
        }

        public override void Enable() {
            if (ParticleComponent == null) {
                return;
            }
            ParticleComponent.Play();
        }

        public override void Disable() {
            if (ParticleComponent == null) {
                return;
            }
            // Stop lets particles already emitted finish instead of clearing them.
            ParticleComponent.Stop();
        }
        #endregion
    }
}
