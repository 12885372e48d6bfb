// Stand-in for UnityEngine.UI's layout groups (LayoutGroup, HorizontalOrVerticalLayoutGroup, VerticalLayoutGroup); headless, no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public virtual void CalculateLayoutInputHorizontal()
        {
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }
}
