// Stand-in for DOTween's TweenSettingsExtensions (OnComplete, SetEase, Sequence.Append/AppendInterval).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.SetOnComplete(action);
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t.Ease = ease;
            }
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null)
            {
                s.AppendTween(t);
            }
            return s;
        }

        // Headless time does not pass inside a sequence, so an interval adds nothing.
        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            return s;
        }
    }
}
