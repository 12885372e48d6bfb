// Stand-in for UnityEngine.UI's legacy Dropdown (headless): options and the selected value are stored; onValueChanged fires on change.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; }
        }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0)
                {
                    return;
                }
                // Unity also refreshes the caption text and image at this point. This stub has no
                // caption, so it only stores the clamped value and fires the event.
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            for (int i = 0; i < options.Count; i++)
            {
                m_Options.Add(new OptionData(options[i]));
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }
    }
}
