// Stand-in for UnityEngine.Video's VideoPlayer and VideoClip (headless): no video; play state kept as data.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }

        public RenderTexture targetTexture { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
        }
    }
}
