// Stand-in for DOTween's ShortcutExtensions on Transform (headless: moves end at once; shakes and punches end where they began).
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Tweener.StartNow(() => target.position = Snap(endValue, snapping));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Tweener.StartNow(() => target.localPosition = Snap(endValue, snapping));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Tweener.StartNow(() =>
            {
                Vector3 position = target.localPosition;
                position.x = snapping ? (float)System.Math.Round(endValue) : endValue;
                target.localPosition = position;
            });
        }

        // A shake comes back to where it started, so its end leaves the position as it is.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return Tweener.StartNow(null);
        }

        // A punch comes back to where it started, so its end leaves the position as it is.
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f, bool snapping = false)
        {
            return Tweener.StartNow(null);
        }

        // Headless tweens end as they start, so none is left running to kill.
        public static int DOKill(this Component target, bool complete = false)
        {
            return 0;
        }

        private static Vector3 Snap(Vector3 value, bool snapping)
        {
            if (!snapping)
            {
                return value;
            }
            return new Vector3((float)System.Math.Round(value.x), (float)System.Math.Round(value.y), (float)System.Math.Round(value.z));
        }
    }
}
