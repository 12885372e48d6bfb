/*
 * Forwards an animation event's object reference parameter to a serialized UnityEvent, so an
 * animation clip can drive projectile spawning wired up in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ElveNo
{
    [System.Serializable]
    public class SpawnProjectileEvent : UnityEvent<Object> { };

    public class ASpawnProjectileReceiver : MonoBehaviour
    {
        public SpawnProjectileEvent SpawnProjectileReceiver;

        private void SpawnProjectile(AnimationEvent projectileEvent)
        {
            SpawnProjectileReceiver.Invoke(projectileEvent.objectReferenceParameter);
        }
    }
}
