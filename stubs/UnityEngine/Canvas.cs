// Stand-in for UnityEngine's Canvas (headless): sorting and scale as data; no layout or drawing.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }

        public float scaleFactor { get; set; } = 1f;

        public static void ForceUpdateCanvases()
        {
        }
    }
}
