// Stand-in for DOTween's DOTween entry class (headless).
namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            Sequence sequence = new Sequence();
            sequence.CompleteNow();
            return sequence;
        }
    }
}
