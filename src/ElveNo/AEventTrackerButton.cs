using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class AEventTrackerButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// Seconds from Setup until the button closes itself.
        /// </summary>
        public float Duration = 60f;

        // Message we will send when they click
        protected string Payload;
        protected float ExpirationTime;
        // Use this for initialization
        void Start()
        {
            // Add Button Pressed event
            var btn = GetComponent<Button>();
            btn.onClick.AddListener(() => { OnButtonPressed(); });
        }

        // Update is called once per frame
        void Update()
        {
            ALogger.LogSpamStatus("UPDATE BEGIN AEventTrackerButton");
            // Easy action - if expired, turn us off
            if ((ExpirationTime > 0f) && (Time.fixedTime >= ExpirationTime))
            {
                Close();
            }
            ALogger.LogSpamStatus("UPDATE END AEventTrackerButton");
        }

        public void Setup(string payloadVal, string eventTextVal)
        {
            Payload = payloadVal;
            var txtComp = transform.Find("EventText").gameObject.GetComponent<Text>();
            txtComp.text = eventTextVal;

            // Setup timeout
            ExpirationTime = Time.fixedTime + Duration;
        }

        public void OnButtonPressed()
        {
            // Whatever it was that it was there to do...
            // do this too
            Close();
        }

        protected void Close()
        {
            // Get the manager to remove it rather than destroying here
            // You might need to do a little cleanup in between
            AUIManager.Instance.RemoveTrackedEventButton(gameObject);
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
            ATooltipController.Instance.PointerEntered(gameObject, 0);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ATooltipController.Instance.PointerExited(gameObject);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A right click dismisses; a left click reaches OnButtonPressed through the Button
            // listener.
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                Close();
            }
        }
    }
}
