// Stand-in for UnityEngine.UI's ScrollRect (headless): the content transform is stored; nothing scrolls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
    }
}
