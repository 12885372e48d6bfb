// Stand-in for UnityEngine.UI's LayoutRebuilder (headless: there is no layout pass, so nothing is queued).
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
