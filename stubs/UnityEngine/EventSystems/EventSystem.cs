// Stand-in for UnityEngine.EventSystems' EventSystem (headless): the current instance and the selected object; no raycasting.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private GameObject m_CurrentSelected;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        /// <summary>
        /// This only stores the object, unlike Unity, which also sends deselect and select events
        /// to the old and new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        protected virtual void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        protected virtual void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }
}
