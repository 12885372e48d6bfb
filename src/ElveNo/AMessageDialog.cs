/*
 * Runs a single shared message box whose text, buttons, optional text-entry field and result
 * callback are set up by callers before it is shown. Callers choose a mode with SetDialogMode, set
 * the text, build buttons with SetButton or SetButtons, and register one kind of callback. Each
 * callback setter clears the other callbacks first. Every button click passes its index to
 * OnResultButtonPress, which runs the callback that applies and then closes the dialog. While the
 * dialog is open in accept-required mode, AllowClose reports false, and a button press switches
 * the mode back to plain message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace ElveNo {

    public class AMessageDialog : ADialogBase {
        
        /// <summary>
        /// Assigned in Start, so it stays null until Start has run.
        /// </summary>
        public static AMessageDialog Instance;
        public GameObject ButtonPrefab;
        public GameObject MessageDialogPanel;
        public GameObject MessageButtonPanel;
        public GameObject MessageTextArea;
        public GameObject TextEntryInputField;

        /// <summary>
        /// SetText, CreateButton and SetDialogMode only act for MDM_Message and MDM_AcceptRequired.
        /// </summary>
        protected MessageDialogMode DialogMode = MessageDialogMode.MDM_Message;
        protected MessageDialogDelegate ResultDelegate;
        public TextEntryDelegate TextEntryResultDelegate;
        /// <summary>
        /// Per-button actions indexed by button index; entries may be null and the list may be
        /// shorter than the button count.
        /// </summary>
        protected List<UnityAction> ButtonDelegates;
        protected bool InitCalled = false;
        protected bool HasTextEntry = false;

        protected List<GameObject> Buttons = new List<GameObject>();

        public override void Start() {
            Instance = this;

            //setup placeholder text, can't use custom field loc
            TextEntryInputField.transform.Find("Text Area/Placeholder").gameObject.GetComponent<TextMeshProUGUI>().text =
                AStringTable.Instance.GetString("UI-MainMenu-EnterText");
            //don't call base start here, we're messing with callbacks
        }

        /// <summary>
        /// Only the first matching branch runs: a single result delegate wins, then a per-button
        /// action if the index is in range, then the text-entry callback, which fires only for
        /// button 0 and receives the input field's current text. For example, after
        /// SetResultDelegates with three actions, index 5 fails the range check and the text
        /// callback is null, so nothing runs. The dialog still closes.
        /// </summary>
        public void OnResultButtonPress(int buttonIndex) {
            if (ResultDelegate != null) {
                ResultDelegate(buttonIndex);
            } else if (ButtonDelegates != null && buttonIndex < ButtonDelegates.Count) {
                if (ButtonDelegates[buttonIndex] != null) {
                    ButtonDelegates[buttonIndex]();
                }
            } else if (TextEntryResultDelegate != null && buttonIndex == 0) {
                //invoke result delegate w/ string
                string inputVal = TextEntryInputField.GetComponent<TMP_InputField>().text;
                TextEntryResultDelegate(inputVal);
            }


            // Accept-required lasts for one press, so the next showing starts as a plain message
            // unless SetDialogMode is called again.
            if (DialogMode == MessageDialogMode.MDM_AcceptRequired) {
                //reset dialog mode back
                DialogMode = MessageDialogMode.MDM_Message;
            }
            CloseDialog();
        }

        /// <summary>
        /// Set the mode before the text, since in any other mode the text is dropped; embedded
        /// links are replaced using the world-tooltip link context.
        /// </summary>
        public void SetText(string messageText) {
            TextMeshProUGUI meshProUGUI = null;
            if (DialogMode == MessageDialogMode.MDM_Message ||
                DialogMode == MessageDialogMode.MDM_AcceptRequired) {
                meshProUGUI = MessageTextArea.GetComponent<TextMeshProUGUI>();
            }

            if (meshProUGUI != null) {
                meshProUGUI.text = ALinkManager.ReplaceEmbeddedLinks(messageText, ALinkContext.ALC_WorldTooltip);
            }
        }

        /// <summary>
        /// When shown, the field is filled with defaultText, selects all on focus and takes focus,
        /// so typing replaces the default at once.
        /// </summary>
        public void SetTextEntryMode(bool v, string defaultText) {
            HasTextEntry = v;
            TextEntryInputField.SetActive(v);
            if (v) {
                TMP_InputField inputField = TextEntryInputField.GetComponent<TMP_InputField>();
                inputField.text = defaultText;
                inputField.onFocusSelectAll = true;
                inputField.Select();
                inputField.ActivateInputField();
            }
        }

        /// <summary>
        /// Each Set...Delegate call clears all three callbacks before storing its own, so the last
        /// setter used decides which branch of OnResultButtonPress runs.
        /// </summary>
        protected void ClearDelegates() {
            ButtonDelegates = null;
            ResultDelegate = null;
            TextEntryResultDelegate = null;
        }

        public void SetResultDelegate(MessageDialogDelegate onButtonDelegate) {
            ClearDelegates();
            ResultDelegate = onButtonDelegate;
        }

        public void SetTextEntryResultDelegate(TextEntryDelegate entryResultDelegate) {
            ClearDelegates();
            TextEntryResultDelegate = entryResultDelegate;
        }

        public void SetResultDelegates(List<UnityAction> delegates) {
            ClearDelegates();
            ButtonDelegates = delegates;
        }

        /// <summary>
        /// Adds one centred button reporting index 0, since one slot gives an x position of 0;
        /// unlike SetButtons it does not clear existing buttons.
        /// </summary>
        public void SetButton(string buttonText) {
            CreateButton(0, 1, buttonText);
        }

        /// <summary>
        /// The panel is hidden first and re-shown only for the two message modes, so any other mode
        /// leaves it hidden.
        /// </summary>
        public void SetDialogMode(MessageDialogMode mdm) {
            DialogMode = mdm;
            MessageDialogPanel.SetActive(false);

            if (mdm == MessageDialogMode.MDM_Message || mdm == MessageDialogMode.MDM_AcceptRequired) {
                //show message panel w/ text, buttons
                MessageDialogPanel.SetActive(true);
            }
        }

        /// <summary>
        /// Closing is refused only while the dialog is open in accept-required mode.
        /// </summary>
        public override bool AllowClose() {
            //can only close out via dialog button press if in accept mode
            if (IsDialogOpen()) {
                if (DialogMode == MessageDialogMode.MDM_AcceptRequired) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Buttons share the panel width in equal slots laid out around the panel centre.
        /// </summary>
        protected GameObject CreateButton(int buttonIndex, int numButtonsTotal, string buttonText) {

            GameObject useButtonPanel = null;
            if (DialogMode == MessageDialogMode.MDM_Message ||
                DialogMode == MessageDialogMode.MDM_AcceptRequired) {
                useButtonPanel = MessageButtonPanel;
            }

            float panelWidth = useButtonPanel.GetComponent<RectTransform>().rect.width;

            GameObject inst = Instantiate(ButtonPrefab, useButtonPanel.transform);
            // buttonIndex is a parameter, so each call's lambda captures its own copy and every
            // button reports its own index.
            inst.GetComponent<Button>().onClick.AddListener(() => { OnResultButtonPress(buttonIndex);});
            inst.transform.Find("panel/label").GetComponent<TextMeshProUGUI>().text = buttonText;

            float btnWidthClamped = panelWidth/numButtonsTotal;
            // xPos is the slot centre measured from the panel centre; e.g. a 300-wide panel with 3
            // buttons gives 100-wide slots at -100, 0 and 100.
            float xPos = (0 -numButtonsTotal*0.5f*btnWidthClamped) + btnWidthClamped*0.5f + buttonIndex*btnWidthClamped;
            float yPos = 6; //magic!, but works.  Need to go offset some
            inst.GetComponent<RectTransform>().anchoredPosition = new Vector2(xPos, yPos);
            // Tracked so ClearButtons can destroy it later.
            Buttons.Add(inst);
            return inst;
        }

        /// <summary>
        /// Unity's Destroy takes effect later in the frame, but the list is emptied at once, so
        /// buttons created afterwards are tracked on their own.
        /// </summary>
        public void ClearButtons() {
            foreach (GameObject go in Buttons) {
                UnityEngine.Object.Destroy(go);
            }
            Buttons.Clear();
        }

        /// <summary>
        /// Replaces every button; an empty list leaves none.
        /// </summary>
        public void SetButtons(List<string> buttonTextDisplays) {
            ClearButtons();
            for (int i = 0; i < buttonTextDisplays.Count; i++) {
                CreateButton(i, buttonTextDisplays.Count, buttonTextDisplays[i]);
            }
        }
    }


}
