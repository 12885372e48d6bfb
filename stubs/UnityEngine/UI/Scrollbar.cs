// Stand-in for UnityEngine.UI's Scrollbar (headless): the value is stored in 0..1; onValueChanged fires on change.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float m_Value;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float newValue = Mathf.Clamp01(value);
                if (m_Value == newValue)
                {
                    return;
                }
                m_Value = newValue;
                onValueChanged.Invoke(newValue);
            }
        }
    }
}
