// Stand-in for UnityEngine's Behaviour (headless): the enabled flag, with OnEnable/OnDisable on change.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                HeadlessEngine.OnBehaviourEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !m_Destroyed && gameObject != null && gameObject.activeInHierarchy; }
        }
    }
}
