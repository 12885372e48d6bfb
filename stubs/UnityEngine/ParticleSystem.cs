// Stand-in for UnityEngine's ParticleSystem (headless): no particles; play state only.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public enum ParticleSystemSubEmitterProperties
    {
        InheritNothing = 0,
    }
}
