// Stand-in for DOTween's audio module (AudioSource.DOFade; headless: the volume is set at once).
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            if (endValue < 0f)
            {
                endValue = 0f;
            }
            else if (endValue > 1f)
            {
                endValue = 1f;
            }
            return Tweener.StartNow(() => target.volume = endValue);
        }
    }
}
