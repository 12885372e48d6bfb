// Stand-in for DOTween's TweenExtensions (Complete, Kill, IsComplete, IsInitialized).
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        public static void Complete(this Tween t)
        {
            if (t != null)
            {
                t.CompleteNow();
            }
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
            {
                t.KillNow(complete);
            }
        }

        public static bool IsComplete(this Tween t)
        {
            return t != null && t.IsCompleted;
        }

        // A headless tween is set up (and finished) as soon as it is created.
        public static bool IsInitialized(this Tween t)
        {
            return t != null && !t.IsKilled;
        }
    }
}
