using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Methods for carrying out an action as a worker at a workplace
    /// </summary>
    public abstract class AWorkedSocket : MonoBehaviour {
        /// <summary>
        /// Holds the last requested state.
        /// </summary>
        bool IsEnabled;

        public void Awake() {
            // The component is looked up on Awake, so it is in place before any Enable or Disable
            // call.
            SetComponent();
        }

        public abstract void SetComponent();
        public abstract void Enable();
        public abstract void Disable();

        public void SetEnabled(bool isEnabled) {
            IsEnabled = isEnabled;
            if (IsEnabled) {
                Enable();
            }
            else {
                Disable();
            }
        }

        /// <summary>
        /// Make a socket on the gameobject, which is responsible for managing activating some recreated component when a ACitizen is
        /// a worker at that socket
        /// </summary>
        /// <param name="workableObject"></param>
        /// <param name="type"></param>
        public static AWorkedSocket CreateWorkedSocket(GameObject workableObject, WorkedSocketType type) {
            // Adds a new component every time it is called; unsupported types log a warning and
            // return null.
            switch (type) {
                case WorkedSocketType.Particle:
                    return workableObject.AddComponent<AWorkedSocketParticle>();
                case WorkedSocketType.Animation:
                    return workableObject.AddComponent<AWorkedSocketAnimator>();
                default:
                    Debug.LogWarningFormat("Could not create component for unsupported WorkedSocketType {0} on {1}", type, workableObject.name);
                    break;
            }
            return null;
        }
    }

}
