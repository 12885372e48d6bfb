// Stand-in for TextMesh Pro's TMP_Dropdown (headless): options, value and caption are kept; Show builds the item list as objects whose toggles select.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        public class DropdownItem : MonoBehaviour
        {
            public TMP_Text text;

            public Image image;

            public Toggle toggle;
        }

        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;

            [SerializeField]
            private Sprite m_Image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public OptionData(Sprite image)
            {
                m_Image = image;
            }

            public OptionData(string text, Sprite image)
            {
                m_Text = text;
                m_Image = image;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public Sprite image
            {
                get { return m_Image; }
                set { m_Image = value; }
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private TMP_Text m_CaptionText;

        [SerializeField]
        private Image m_CaptionImage;

        [SerializeField]
        private int m_Value;

        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();

        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        private GameObject m_Dropdown;
        private List<DropdownItem> m_Items = new List<DropdownItem>();

        public TMP_Text captionText
        {
            get { return m_CaptionText; }
            set { m_CaptionText = value; RefreshShownValue(); }
        }

        public Image captionImage
        {
            get { return m_CaptionImage; }
            set { m_CaptionImage = value; RefreshShownValue(); }
        }

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        private void RefreshShownValue()
        {
            OptionData data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (m_CaptionText != null)
            {
                m_CaptionText.text = data != null && data.text != null ? data.text : "";
            }
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data != null ? data.image : null;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            for (int i = 0; i < options.Count; i++)
            {
                m_Options.Add(new OptionData(options[i]));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        /// <summary>
        /// Builds "Dropdown List" under the dropdown with a bare item template. Each option gets an item from CreateItem;
        /// clicking an item's toggle selects that option.
        /// </summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null)
            {
                return;
            }

            // The library clones the template assigned in the inspector and adds a blocker and a
            // scroll view; here a bare item holding only a Toggle is built, so the default
            // CreateItem copies carry no text or image.
            GameObject list = new GameObject("Dropdown List");
            list.transform.SetParent(transform, false);
            GameObject itemObject = new GameObject("Item");
            itemObject.transform.SetParent(list.transform, false);
            DropdownItem itemTemplate = itemObject.AddComponent<DropdownItem>();
            itemTemplate.toggle = itemObject.AddComponent<Toggle>();
            m_Dropdown = list;

            for (int i = 0; i < m_Options.Count; i++)
            {
                DropdownItem item = AddItem(m_Options[i], itemTemplate);
                if (item.toggle != null)
                {
                    item.toggle.isOn = i == m_Value;
                    Toggle itemToggle = item.toggle;
                    itemToggle.onValueChanged.AddListener(isOn => OnSelectItem(itemToggle));
                }
            }
            itemTemplate.gameObject.SetActive(false);
        }

        private DropdownItem AddItem(OptionData data, DropdownItem itemTemplate)
        {
            DropdownItem item = CreateItem(itemTemplate);
            item.transform.SetParent(itemTemplate.transform.parent, false);
            item.gameObject.SetActive(true);
            item.gameObject.name = "Item " + m_Items.Count + (data.text != null ? ": " + data.text : "");
            if (item.toggle != null)
            {
                item.toggle.isOn = false;
            }
            if (item.text != null)
            {
                item.text.text = data.text;
            }
            if (item.image != null)
            {
                item.image.sprite = data.image;
                item.image.enabled = item.image.sprite != null;
            }
            m_Items.Add(item);
            return item;
        }

        private void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn)
            {
                toggle.SetIsOnWithoutNotify(true);
            }
            for (int i = 0; i < m_Items.Count; i++)
            {
                if (m_Items[i] != null && m_Items[i].toggle == toggle)
                {
                    value = i;
                    break;
                }
            }
            Hide();
        }

        private void Hide()
        {
            // Destroys the list at once, whereas the library fades the list out and destroys it
            // after a short delay.
            if (m_Dropdown != null)
            {
                m_Items.Clear();
                DestroyDropdownList(m_Dropdown);
                m_Dropdown = null;
            }
            Select();
        }

        protected virtual DropdownItem CreateItem(DropdownItem itemTemplate)
        {
            return Instantiate(itemTemplate);
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList)
        {
            Destroy(dropdownList);
        }
    }
}
