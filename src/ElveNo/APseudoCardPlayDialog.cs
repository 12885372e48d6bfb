/*
 * Shows a dialog with a title, body text, an optional card sprite and one or two buttons, and
 * passes button presses to a callback the caller supplies. SafeSetup finds the child objects by
 * path and wires the buttons once. Every public configuration method calls it first, so they work
 * even before Start runs. A press calls the delegate with 0 for accept or 1 for cancel, plus
 * ButtonPayload, and the delegate's bool result decides whether the dialog closes. Closing also
 * asks the game to check its card queue.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ElveNo
{
    public class APseudoCardPlayDialog : ADialogBase
    {
        protected GameObject TitleText;
        protected GameObject PrimaryText;
        protected GameObject CardImage;
        protected GameObject InternalPanel;
        protected GameObject AcceptButton;
        protected GameObject CancelButton;

        /// <summary>
        /// Guards SafeSetup so lookups and listener registration happen once; a second registration
        /// would fire the callback twice per press.
        /// </summary>
        protected bool bHasDoneSetup = false;

        /// <summary>
        /// Passed unchanged as the delegate's second argument on every press.
        /// </summary>
        public GameObject ButtonPayload;
        protected PseudoCardPlayButtonDelegate ButtonDel;

        public override void Start()
        {
            SafeSetup();
        }

        protected void SafeSetup()
        {
            if (bHasDoneSetup)
            {
                return;
            }

            bHasDoneSetup = true;

            // If any named child is missing from the hierarchy, Find returns null and the
            // .gameObject access throws.
            var internalPanel = transform.Find("InternalPanel");
            InternalPanel = internalPanel.gameObject;
            TitleText = internalPanel.Find("TitleText").gameObject;
            PrimaryText = internalPanel.Find("PrimaryText").gameObject;
            CardImage = internalPanel.Find("CardImage").gameObject;
            AcceptButton = internalPanel.Find("ButtonPanel/AcceptButton").gameObject;
            CancelButton = internalPanel.Find("ButtonPanel/CancelButton").gameObject;

            AcceptButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnButtonPressed(0);
            });

            CancelButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnButtonPressed(1);
            });
        }

        public void SetDirectText(string textToDisplay, string titleText)
        {
            SafeSetup();
            Reposition(DialogPosition.DPOS_Normal);

            // This hides the image, so call SetCardImage afterwards to show one.
            CardImage.SetActive(false);

            SetText(titleText, textToDisplay);

            AcceptButton.SetActive(true);
        }

        protected void SetText(string titleText, string primaryText)
        {
            TitleText.GetComponent<Text>().text = titleText;
            PrimaryText.GetComponent<TextMeshProUGUI>().text = primaryText;
        }

        public void SetCardImage(Sprite imageSprite)
        {
            SafeSetup();
            CardImage.SetActive(true);
            CardImage.GetComponent<Image>().sprite = imageSprite;
        }

        public void ConfigureButtons(int numButtons, PseudoCardPlayButtonDelegate buttonDel, List<string> buttonText)
        {
            SafeSetup();
            // On a mismatch nothing changes, so any earlier delegate and labels stay in place.
            if (buttonText.Count != numButtons)
            {
                ALogger.LogWarningFormat("ConfigureButtons - bad text or count, {0} vs {1}", numButtons, buttonText.Count);
                return;
            }

            ButtonDel = buttonDel;
            AcceptButton.transform.Find("Text").GetComponent<Text>().text = buttonText[0];

            // With one button, accept is centred, cancel is hidden and buttonText[1] is never
            // read.
            if (numButtons == 1)
            {
                CancelButton.SetActive(false);
                AcceptButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                return;
            }

            CancelButton.SetActive(true);

            // With two buttons, accept sits at x = -120 and cancel at x = 120 from their anchor.
            var buttonOffset = 120f;

            AcceptButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-1 * buttonOffset, 0);
            CancelButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(buttonOffset, 0);

            CancelButton.transform.Find("Text").GetComponent<Text>().text = buttonText[1];
        }

        protected void OnButtonPressed(int buttonNum)
        {
            // With no delegate configured, any press simply closes the dialog.
            bool bDismiss = true;

            if (ButtonDel != null)
            {
                bDismiss = ButtonDel(buttonNum, ButtonPayload);
            }

            if (bDismiss)
            {
                CloseDialog();
            }
        }

        public override bool CloseDialog()
        {
            var bReturn = base.CloseDialog();

            // Runs after the base close whatever that call returns.
            AGame.Instance.CheckCardQueue();

            return bReturn;
        }
    }
}
