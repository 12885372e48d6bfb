// Stand-in for UnityEngine's Sprite (headless): a blank image holding only its rectangle.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Rect rect { get; set; }
    }
}
