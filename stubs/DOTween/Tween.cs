// Stand-in for DOTween's Tween (headless: a tween reaches its end value at once and is then complete).
namespace DG.Tweening
{
    public abstract class Tween
    {
        private TweenCallback m_OnComplete;
        private bool m_Completed;
        private bool m_Killed;

        internal bool IsCompleted
        {
            get { return m_Completed; }
        }

        internal bool IsKilled
        {
            get { return m_Killed; }
        }

        internal Ease Ease { get; set; }

        // Applies the end value.
        internal abstract void ApplyEnd();

        /// <summary>Jumps to the end and fires the completion callback, unless already complete or killed.</summary>
        internal void CompleteNow()
        {
            if (m_Completed || m_Killed)
            {
                return;
            }
            ApplyEnd();
            m_Completed = true;
            TweenCallback callback = m_OnComplete;
            m_OnComplete = null;
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>Sets the completion callback; on a tween that has already completed it runs at once.</summary>
        internal void SetOnComplete(TweenCallback action)
        {
            m_OnComplete = null;
            if (action == null || m_Killed)
            {
                return;
            }
            if (m_Completed)
            {
                action();
                return;
            }
            m_OnComplete = action;
        }

        internal void KillNow(bool complete)
        {
            if (m_Killed)
            {
                return;
            }
            if (complete)
            {
                CompleteNow();
            }
            m_Killed = true;
            m_OnComplete = null;
        }
    }
}
