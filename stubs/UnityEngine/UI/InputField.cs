// Stand-in for UnityEngine.UI's legacy InputField (headless): text and content type are stored; onValueChanged fires on change.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public ContentType contentType { get; set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (m_Text == newText)
                {
                    return;
                }
                m_Text = newText;
                onValueChanged.Invoke(m_Text);
            }
        }

        // Focused while it is the event system's selected object (there is no keyboard headless).
        public bool isFocused
        {
            get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; }
        }
    }
}
