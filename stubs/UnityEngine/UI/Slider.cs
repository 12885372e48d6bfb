// Stand-in for UnityEngine.UI's Slider (headless): the value is stored within its range; onValueChanged fires on change.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_Value;

        /// <summary>
        /// A plain field here, so changing the range does not re-clamp value, unlike Unity's
        /// Slider.
        /// </summary>
        public float minValue = 0f;

        public float maxValue = 1f;

        public SliderEvent onValueChanged = new SliderEvent();

        public virtual float value
        {
            get { return m_Value; }
            set
            {
                float newValue = Mathf.Clamp(value, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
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
