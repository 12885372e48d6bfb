// Stand-in for DOTween's Sequence (headless: appended tweens have already ended, so the sequence is complete at once).
namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        internal Sequence()
        {
        }

        internal override void ApplyEnd()
        {
        }

        internal void AppendTween(Tween tween)
        {
            if (tween != null)
            {
                tween.CompleteNow();
            }
        }
    }
}
