// Stand-in for DOTween's UI module (RectTransform.DOSizeDelta; headless: ends at once).
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        /// <summary>
        /// duration is never read; DOTween would interpolate sizeDelta over that many seconds.
        /// </summary>
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Tweener.StartNow(() =>
            {
                target.sizeDelta = snapping
                    ? new Vector2((float)System.Math.Round(endValue.x), (float)System.Math.Round(endValue.y))
                    : endValue;
            });
        }
    }
}
