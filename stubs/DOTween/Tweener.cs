// Stand-in for DOTween's Tweener (a single-value tween; headless it sets its end value at once).
using System;

namespace DG.Tweening
{
    public sealed class Tweener : Tween
    {
        private readonly Action m_SetEndValue;

        internal Tweener(Action setEndValue)
        {
            m_SetEndValue = setEndValue;
        }

        internal override void ApplyEnd()
        {
            if (m_SetEndValue != null)
            {
                m_SetEndValue();
            }
        }

        // A tween starts at once, so it reaches its end value at creation.
        internal static Tweener StartNow(Action setEndValue)
        {
            Tweener tweener = new Tweener(setEndValue);
            tweener.CompleteNow();
            return tweener;
        }
    }
}
