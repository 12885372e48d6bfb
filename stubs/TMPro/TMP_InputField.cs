// Stand-in for TextMesh Pro's TMP_InputField (headless): text, limits and content type are stored, the text shown in its text component; its UnityEvents are real.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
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

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = "";
        private int m_CharacterLimit;

        public TMP_Text textComponent;

        public SubmitEvent onEndEdit = new SubmitEvent();

        public SubmitEvent onSubmit = new SubmitEvent();

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public OnValidateInput onValidateInput { get; set; }

        /// <summary>
        /// Only stored here; the library's setter also sets line type, keyboard and character
        /// validation, and this stub never filters text by it or by onValidateInput.
        /// </summary>
        public ContentType contentType { get; set; }

        public bool onFocusSelectAll { get; set; } = true;

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = value < 0 ? 0 : value;
                text = m_Text;
            }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
                {
                    newText = newText.Substring(0, m_CharacterLimit);
                }
                if (m_Text == newText)
                {
                    return;
                }
                m_Text = newText;
                // The engine's input field shows its text in the text component it holds
                if (textComponent != null)
                {
                    textComponent.text = m_Text;
                }
                onValueChanged.Invoke(m_Text);
            }
        }

        public void ActivateInputField()
        {
            Select();
        }
    }
}
