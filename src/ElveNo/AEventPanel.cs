using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class AEventPanel : MonoBehaviour
    {
        public int MaxResultButtons = 3;

        // Use this for initialization
        void Start()
        {
            // Expects children EventButtonResult1 up to this count; a missing child throws here.
            for (int i = 0; i < MaxResultButtons; i++)
			{
                AddButtonClickListener(i);
            }
        }

        private void AddButtonClickListener(int buttonIndex)
        {
            var button = GetButtonObj(buttonIndex);
            button.GetComponent<Button>().onClick.AddListener(() => { OnResultButtonClicked(buttonIndex); });
        }


        // Update is called once per frame
        void Update()
        {

        }

        public void SetEvent(AGameEvent ev, IGameEventTargetable eventTarget)
        {
            string eventTitle = eventTarget.GetNameInEvent();

            // Title on top is the very general Event Key
            // Title on middle is the very specific Variant Key
            // Main Text is this very specific thing
            transform.Find("TitleText").GetComponent<Text>().text = string.Format("TARGET = {0}\n{1}", eventTitle, ev.TitleText);
            transform.Find("MainTextPanel/EventText").GetComponent<Text>().text = ev.MainText;

            // Clear the choice buttons
            HideAllResultButtons();

            // Set the buttons
            for (int i = 0; i < ev.EventResults.Count && i < MaxResultButtons; i++)
            {
                var b = GetButtonObj(i);
                b.SetActive(true);
                b.transform.Find("Text").GetComponent<Text>().text = ev.EventResults[i].ChoiceText;
            }
        }

        #region Private/Protected Methods

        protected void HideAllResultButtons()
        {
            for (int i = 0; i < MaxResultButtons; i++)
            {
                GetButtonObj(i).SetActive(false);
            }
        }

        protected GameObject GetButtonObj(int buttonIndex)
        {
            // Exceeeded number of buttons?
            if (buttonIndex >= MaxResultButtons)
            {
                return null;
            }

            // Child names are one-based: index 0 maps to EventButtonResult1.
            var buttonNum = buttonIndex + 1;
            var buttonName = string.Format("EventButtonResult{0}", buttonNum);
            var button = transform.Find(buttonName);
            return button.gameObject;
        }

        #endregion

        #region Input Handling

        // Can state that the button clicked (or all buttons)
        protected void OnResultButtonClicked(int buttonIndex)
        {
            // The index applied matches the order of EventResults shown by SetEvent.
            AGameEventManager.Instance.ApplyEventResult(buttonIndex);
            AUIManager.Instance.CloseEvent();

        }

        #endregion
    }
}
