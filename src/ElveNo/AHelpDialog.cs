/*
 * Shows a help dialog with linked text, a title, an image or a video drawn into a RenderTexture,
 * result buttons, a don't-show-again toggle and history navigation. Pressing a result button
 * passes its index to ResultDelegate, or, if that is null, runs the matching ButtonDelegates
 * entry, and then always closes the dialog. ConfigureHelpUI ties the toggle and the next and
 * previous buttons to one topic, falling back to the last topic AUIManager shows. Escape turns off
 * automatic help alerts whenever the base dialog does not handle the key itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Events;
using TMPro;

namespace ElveNo
{
    /*
     * Used to simply display a long error message with requirements or context
     */
    public class AHelpDialog : ADialogBase
    {
        public GameObject ButtonPrefab;
		public GameObject HelpButtonPanel;
        public GameObject HelpTextArea;
        public GameObject HelpTitleText;
        public GameObject HelpImage;
		public GameObject HelpVideo;

		public GameObject HelpDontShowToggle;
		public GameObject HelpDontShowToggleText;

        public GameObject HelpCycleNextButton;
        public GameObject HelpCyclePrevButton;

		/// <summary>
		/// Every button made by CreateButton. ClearButtons destroys them.
		/// </summary>
		protected List<GameObject> Buttons = new List<GameObject>();

		/// <summary>
		/// Only one delegate style is kept at a time: each setter calls ClearDelegates before
		/// storing its own.
		/// </summary>
		protected MessageDialogDelegate ResultDelegate;
        protected List<UnityAction> ButtonDelegates;

		/// <summary>
		/// Mirrors the last value that OnDontShowToggleChanged wrote.
		/// </summary>
		protected bool DontShowDefaultState = false;

        public void SetText(string messageText)
        {
			TextMeshProUGUI messageComp = null;
            
            messageComp = HelpTextArea.GetComponent<TextMeshProUGUI>();

			if (messageComp != null)
			{
                // The text passes through ReplaceEmbeddedLinks with the light-background link
                // context.
                messageComp.text = ALinkManager.ReplaceEmbeddedLinks(messageText, ALinkContext.ALC_UILightBG);
            }
        }

		public void SetTitle(string titleText)
        {
            if (HelpTitleText == null)
            {
                return;
            }

            HelpTitleText.GetComponent<TextMeshProUGUI>().text = titleText;
        }

        public void SetSprite(Sprite s)
        {
            Image spriteObj = HelpImage.GetComponent<Image>();

            if (spriteObj != null)
            {
                spriteObj.sprite = s;
            }
        }

        public void SetSprite(string spriteResourcePath)
		{
            Sprite foundSprite = Resources.Load(spriteResourcePath, typeof(Sprite)) as Sprite;

            // On a missing resource it logs a warning and leaves the current sprite in place.
            if (foundSprite == null)
            {
                ALogger.LogWarning("Could not find dialog sprite at resource path " + spriteResourcePath);
                return;
            }

            SetSprite(foundSprite);
		}

		public void SetVideo(string videoResourcePath)
        {
            VideoClip useClip = Resources.Load<VideoClip>(videoResourcePath);

            if (useClip == null)
            {
                ALogger.LogWarning("Could not find dialog video at resource path " + videoResourcePath);
                return;
            }

            SetVideo(useClip);
		}

		public void SetVideo(VideoClip videoClip)
        {
            // one video target per render texture, needed because video is displayed
            // in unity ui
			RenderTexture newTarget = Resources.Load<RenderTexture>("Video/VideoRenderTextureHelp");
            SetVideo(videoClip, newTarget);
		}

		public void SetVideo(VideoClip videoClip, RenderTexture rt)
		{
			VideoPlayer videoPlayer = HelpVideo.GetComponent<VideoPlayer>();

			if (videoPlayer != null)
			{
				// Assign a render texture, which we'll pipe to the UI
				videoPlayer.targetTexture = rt;

                // Will set video in image component
                videoPlayer.clip = videoClip;

				// Start playback
				videoPlayer.Play();
            }
		}

        public void SetButton(string buttonText)
        {
            // Adds one button with index 0 and does not clear existing buttons, unlike SetButtons.
            CreateButton(0, 1, buttonText);
        }

        public void ClearButtons()
        {
            foreach (GameObject iter in Buttons)
            {
                Destroy(iter);
            }

            Buttons.Clear();
		}

        public void SetButtons(List<string> buttonTextDisplays)
		{
			ClearButtons();

            for (int i = 0; i < buttonTextDisplays.Count; i++)
            {
				// A button's index is its list position, and that index is what the delegates
				// receive.
				CreateButton(i, buttonTextDisplays.Count, buttonTextDisplays[i]);
			}
		}

        public void ConfigureHelpUI(string helpTopic = "")
        {
            if (string.IsNullOrEmpty(helpTopic))
            {
                // If we're popping up a help dialog manually, fetch the last one that was displayed
                // (presumably from the help button)
                helpTopic = AUIManager.Instance.GetLastHelpTopic();
            }

            if (string.IsNullOrEmpty(helpTopic))
            {
                // There has not yet been any help displayed, so there is nothing to configure
                ALogger.LogWarning("Cannot configure UI for help topic [" + helpTopic + "]!");
                return;
            }
            
            // Can override popup if it shows up
            string dontShowKey = AAlertManager.GetDontShowOptionsKey(helpTopic);
            // Defaults to true when the option key has no stored value.
            bool dontShowValueRaw = AOptionsManager.Instance.GetBoolValue(dontShowKey, true);

            // Listeners are removed before isOn is set, so assigning the stored value does not run
            // OnDontShowToggleChanged, which would write the state back and play a sound.
            HelpDontShowToggle.GetComponent<Toggle>().onValueChanged.RemoveAllListeners();
            HelpDontShowToggle.GetComponent<Toggle>().isOn = dontShowValueRaw;
            // The lambda ignores its bool, and the handler reads isOn from the toggle itself.
            HelpDontShowToggle.GetComponent<Toggle>().onValueChanged.AddListener((bool enabled) => { OnDontShowToggleChanged(helpTopic); });

            string dontShowString = AStringTable.Instance.GetString("UI-HelpDialog-DontShowAgain");
            HelpDontShowToggleText.GetComponent<TextMeshProUGUI>().text = dontShowString;

            ConfigureHelpHistoryNavButton(helpTopic, 1, HelpCycleNextButton);
            ConfigureHelpHistoryNavButton(helpTopic, -1, HelpCyclePrevButton);
        }

        protected void ConfigureHelpHistoryNavButton(string helpTopic, int cycleDir, GameObject buttonObj)
        {
            APlayer visPlayer = AGame.Instance.GetVisualizedPlayer();
            // Looks up the neighbouring topic in the visualized player's history in the direction
            // of cycleDir. An empty result hides the button.
            string adjTopic = visPlayer.GetAdjacentHelpTopicHistory(helpTopic, cycleDir);

            if (string.IsNullOrEmpty(adjTopic) == true)
            {
                buttonObj.SetActive(false);
                return;
            }

            buttonObj.SetActive(true);

            Button buttonElem = buttonObj.GetComponent<Button>();
            buttonElem.onClick.RemoveAllListeners();
            buttonElem.onClick.AddListener(() => 
            {
                OnHelpButtonNavigate(adjTopic);

                if (cycleDir > 0)
                {
                    ASoundManager.Instance.PlaySoundForEvent("UIHelperNext");
                }
                else
                {
                    ASoundManager.Instance.PlaySoundForEvent("UIHelperBack");
                }
            });
        }

        protected GameObject CreateButton(int buttonIndex, int numButtonsTotal, string buttonText)
        {
            GameObject dialogPanel = HelpButtonPanel;

			GameObject newButtonObj = Instantiate(ButtonPrefab, dialogPanel.transform);
			// The lambda captures this call's buttonIndex, so each button reports its own index.
			// The label is found at the child path "panel/label".
			newButtonObj.GetComponent<Button>().onClick.AddListener(() => { OnResultButtonPress(buttonIndex); });
			newButtonObj.transform.Find("panel/label").GetComponent<TextMeshProUGUI>().text = buttonText;

			Buttons.Add(newButtonObj);
			return newButtonObj;
		}

		protected void ClearDelegates()
        {
			ButtonDelegates = null;
            ResultDelegate = null;
        }

		public void SetResultDelegate(MessageDialogDelegate onButtonDelegate)
        {
            ClearDelegates();
            ResultDelegate = onButtonDelegate;
        }

		public void SetResultDelegates(List<UnityAction> delegates)
		{
            ClearDelegates();
			ButtonDelegates = delegates;
		}

		public override bool HandleEscapePressed()
		{
			// When the base class handles escape, auto-show help alerts are left unchanged.
			if (base.HandleEscapePressed())
			{
				return true;
			}

			// Any time we close a help alert, turn off the interface that causes automatic popups
			AAlertManager.Instance.AutoShowHelpAlerts = false;
            return false;
		}

        public void OnDontShowToggleChanged(string helpTopic)
        {
            string dontShowKey = AAlertManager.GetDontShowOptionsKey(helpTopic);

			Toggle boxComponent = HelpDontShowToggle.GetComponent<Toggle>();
        
            bool newValue = boxComponent.isOn;
            AAlertManager.Instance.SetDontShowState(dontShowKey, newValue);

            DontShowDefaultState = newValue;

			ASoundManager.Instance.PlaySoundForEvent("BasicButton");
		}

        public void OnHelpButtonNavigate(string helpTopic)
        {
            AUIManager.Instance.ShowHelpTopic(helpTopic, false);
        }

		public void OnResultButtonPress(int buttonIndex)
		{
            if (ResultDelegate != null)
            {
	            ResultDelegate(buttonIndex);
            }
            else if (ButtonDelegates != null && buttonIndex < ButtonDelegates.Count && ButtonDelegates[buttonIndex] != null)
            {
                ButtonDelegates[buttonIndex]();
            }

			CloseDialog();
		}
	}
}
