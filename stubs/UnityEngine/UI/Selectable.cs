// Stand-in for UnityEngine.UI's Selectable (headless): the interactable flag, the target image and selection.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        private bool m_Interactable = true;
        private Image m_Image;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        // Like the editor's default target graphic: the Image on the same object unless one was set.
        public Image image
        {
            get
            {
                if (m_Image == null && gameObject != null)
                {
                    m_Image = GetComponent<Image>();
                }
                return m_Image;
            }
            set { m_Image = value; }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }
    }
}
