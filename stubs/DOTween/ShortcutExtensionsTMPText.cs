// Stand-in for DOTween's TextMesh Pro module (TMP_Text.DOFade; headless: the alpha is set at once).
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensionsTMPText
    {
        public static Tweener DOFade(this TMP_Text target, float endValue, float duration)
        {
            return Tweener.StartNow(() =>
            {
                Color color = target.color;
                color.a = endValue;
                target.color = color;
            });
        }
    }
}
