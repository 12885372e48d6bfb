// Stand-in for UnityEngine.UI's LayoutElement (headless): the sizes are stored.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
    }
}
