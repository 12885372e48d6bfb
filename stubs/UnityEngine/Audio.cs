// Stand-in for UnityEngine's AudioSource and AudioClip (headless): silent; playing state and settings kept as data.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public float spatialBlend { get; set; }

        /// <summary>True between Play and Stop; a looping source stays playing, a one-shot clip ends at once (clips are silent).</summary>
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null && loop;
        }

        public void PlayDelayed(float delay)
        {
            Play();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
