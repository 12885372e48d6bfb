// Stand-in for DOTween's Ease (easing has no effect headless: tweens end at once).
namespace DG.Tweening
{
    public enum Ease
    {
        Unset,
        Linear
    }
}
