// Stand-in for UnityEngine.UI's Graphic and MaskableGraphic (headless): colour and material are stored; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material { get; set; }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
