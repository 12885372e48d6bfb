/*
 * Popup that shows another player's name, nation, flag and color strip, plus personality for AI
 * players, and optionally one message that player sent. ShowPlayerMessage stores the message, its
 * ID and its alert, then passes the sender's number to ShowPlayer, which calls Refresh to rebuild
 * the panel from that state. A choice message gets buttons built from its choice card, and any
 * other message gets one dismiss button. Choosing plays the card option back to the sender, clears
 * the message's alerts and closes.
 */
using DataStoreKeyword = ATag.DataStoreKeyword;
using DataStoreKeywordCount = ATag.DataStoreKeywordCount;
using ParticleSystemSubEmitterProperties = UnityEngine.ParticleSystemSubEmitterProperties;
using TMP_ColorGradient = TMPro.TMP_ColorGradient;
using TMP_Dropdown = TMPro.TMP_Dropdown;
using TMP_FontAsset = TMPro.TMP_FontAsset;
using TMP_InputField = TMPro.TMP_InputField;
using TMP_Text = TMPro.TMP_Text;
using TMP_VertexDataUpdateFlags = TMPro.TMP_VertexDataUpdateFlags;
using TMPro_FontAssetUtilities = TMPro.TMPro_FontAssetUtilities;



using UnityEngine;
using UnityEngine.UI;



using TMPro;


using Ceras;
using Ceras.Formatters;





namespace ElveNo
{
	// This is the UI popup shown when viewing another player, or checking a message from another player

	public class APlayerMessageDialog : ADialogBase
	{

		/// <summary>
		/// Old close listeners are removed before the new one is added, so reopening the same
		/// dialog does not stack several CloseDialog calls on one click.
		/// </summary>
		public override bool OpenDialog(GameObject target, float visualDelay = 0.0f)
		{
			bool result = base.OpenDialog(target, visualDelay);

			CloseButton.GetComponent<Button>().onClick.RemoveAllListeners();
            CloseButton.GetComponent<Button>().onClick.AddListener(() => {
				this.CloseDialog();
			});

			return result;
		}

        /// <summary>
        /// These fields must be set before ShowPlayer, because ShowPlayer calls Refresh and Refresh
        /// reads them.
        /// </summary>
        public void ShowPlayerMessage(int msgID, AGameAlert msgAlert)
        {
            MessageAlert = msgAlert;

            APlayerMessage msg = AGame.Instance.CurrPlayer.GetPlayerMessage(msgID);
            if (msg.MessageType == PlayerMessageType.PMT_WarTarget){
                ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXDiplomaticEventNegative, 0.0f);
            }

            ViewedMessage = msg;
            ViewedMessageID = msgID;

            ShowPlayer(msg.FromPlayer);
        }

        /// <summary>
        /// Rebuilds the panel from ViewedPlayer and ViewedMessage. When ViewedMessageID is not -1,
        /// that message is marked active on the visualized player for the whole rebuild, including
        /// the validity checks in ConfigureChoiceButton, and cleared at the end.
        /// </summary>
        public void Refresh()
        {
            APlayer plr = AGame.Instance.GetVisualizedPlayer();
            if (ViewedMessageID != -1)
            {
                plr.SetActivePlayerMessage(ViewedMessageID);
            }

            APlayer showPlayer = AGame.Instance.GetPlayer(ViewedPlayer);

            PlayerNameText.GetComponent<TextMeshProUGUI>().text = showPlayer.GetDisplayName();
            PlayerNationText.GetComponent<TextMeshProUGUI>().text = showPlayer.GetNationName(true);

            // Set Flag
            FlagImage.GetComponent<Image>().sprite = showPlayer.GetFlagSprite();

            // Personality text is filled only for AI players; for others it is blanked so text
            // left by a previously shown AI player does not remain.
            if (showPlayer.PlayerType == APlayerType.PT_AI)
            {
                APlayerAI plrAI = showPlayer.GetComponent<APlayerAI>();
                PlayerAIPersonality personality = plrAI.GetPersonality();
                string personalityName = AGame.Instance.GetPersonalityDisplayName(personality, false);
                if (PlayerPersonalityText != null)
                {
                    PlayerPersonalityText.GetComponent<TextMeshProUGUI>().text = personalityName;
                }
            }
            else if (PlayerPersonalityText != null)
            {
                // As in the AI branch, a missing PlayerPersonalityText is skipped.
                PlayerPersonalityText.GetComponent<TextMeshProUGUI>().text = "";
            }

            if (PlayerColorStrip != null)
            {
                PlayerColorStrip.GetComponent<Image>().color = showPlayer.GetPlayerColor(false);
            }

            // Both button kinds are hidden first; at most one kind is turned back on below, and
            // with no message neither shows.
            PlayerViewConfirmButton.SetActive(false);
            HideChoiceButtons();

            if (ViewedMessage != null)
            {
                // If CreateChoiceButtons gives up, a choice message is shown with no button at
                // all.
                if (ViewedMessage.MessageType == PlayerMessageType.PMT_Choice)
                {
                    CreateChoiceButtons(ViewedMessage);
                }

                else
                {
                    PlayerViewConfirmButton.SetActive(true);

                    var displayElement = PlayerViewConfirmButton.GetComponent<ASimpleDisplayElement>();

                    displayElement.SetText(AStringTable.Instance.GetString("UI-PlayerViewDialog-Dismiss"));

                    var button = displayElement.ButtonRedirector.GetComponent<Button>();
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() =>
                    {
                        OnMessageConfirmButtonPressed();
                    });
                }

                string messageEffectsText;

                // The out parameter carries separate effects text; the effects panel shows only
                // when it is non-empty, with embedded links replaced for a dark background.
                MessageText.GetComponent<TextMeshProUGUI>().text = ViewedMessage.GetBodyText(out messageEffectsText);
                if (string.IsNullOrEmpty(messageEffectsText))
                {
                    MessageEffectsPanel.SetActive(false);
                }
                else
                {
                    MessageEffectsPanel.SetActive(true);
                    MessageEffectsText.GetComponent<TextMeshProUGUI>().text = ALinkManager.ReplaceEmbeddedLinks(
                        messageEffectsText, ALinkContext.ALC_UIDarkBG);
                }


                string titleText2;
                Color targetColor;
                // An empty secondary title hides its object; otherwise it gets the text and the
                // color returned with it.
                MessageTitle.GetComponent<TextMeshProUGUI>().text = ViewedMessage.GetTitleText(out titleText2, out targetColor);

                if (string.IsNullOrEmpty(titleText2))
                {
                    MessageTitleSecondary.SetActive(false);
                }
                else
                {
                    MessageTitleSecondary.SetActive(true);
                    var msgTitle2Tmp = MessageTitleSecondary.GetComponent<TextMeshProUGUI>();
                    msgTitle2Tmp.text = titleText2;
                    msgTitle2Tmp.color = targetColor;
                }

            }

            plr.ClearActivePlayerMessage();
        }

        /// <summary>
        /// Only DeclineButton is checked: without it the dialog is treated as having no choice
        /// buttons, and ChoiceButton1 and ChoiceButton2 are used whenever it is set.
        /// </summary>
        protected void HideChoiceButtons()
        {
            if (DeclineButton == null) {
                return;
            }

            DeclineButton.SetActive(false);
            ChoiceButton1.SetActive(false);
            ChoiceButton2.SetActive(false);
        }

        /// <summary>
        /// Logs a warning and returns, leaving every choice button hidden, when the card is
        /// missing, is not a choice card or lacks exactly two choices.
        /// </summary>
        protected void CreateChoiceButtons(APlayerMessage viewMessage)
        {
            if (DeclineButton == null) {
                return;
            }

            string usedCardID;
            var card1 = viewMessage.GetChoiceCard(out usedCardID);
            if (card1 == null)
            {
                ALogger.LogWarning("Could not create choice buttons from card " + usedCardID + "!");
                return;
            }

            if (card1.ExecutionType != CardEffectExecutionType.CX_Choice)
            {
                ALogger.LogWarning(string.Format("CreateChoiceButtons failed for card {0} which has execution type {1}", card1.ID, card1.ExecutionType));
                return;
            }

            var fromPlayer = AGame.Instance.GetPlayer(viewMessage.FromPlayer);

            if (card1.Choices.Count != 2)
            {
                ALogger.LogWarning("Expecting exactly 2 choices for message card " + usedCardID + "!");
                return;
            }

            int declineChoice;
            // A marked decline choice goes on DeclineButton and the other on ChoiceButton1, and
            // ChoiceButton2 stays hidden. Example: declineChoice 0 puts choice 0 on DeclineButton
            // and choice 1 on ChoiceButton1.
            if (GetHasDeclineChoice(card1, out declineChoice))
            {
                ConfigureChoiceButton(DeclineButton, card1, declineChoice, fromPlayer);

                int normalChoice = 0;
                if (declineChoice == 0) {
                    normalChoice = 1;
                }

                ConfigureChoiceButton(ChoiceButton1, card1, normalChoice, fromPlayer);
            }
            else
            {
                ConfigureChoiceButton(ChoiceButton1, card1, 0, fromPlayer);
                ConfigureChoiceButton(ChoiceButton2, card1, 1, fromPlayer);
            }
        }

        /// <summary>
        /// Returns true when the card carries the decline-marking tag parameter as an int, its
        /// value being the decline index; a null card gives false with -1.
        /// </summary>
        public bool GetHasDeclineChoice(ACard checkCard, out int declineChoice)
        {
            declineChoice = -1;

            if (checkCard == null) {
                return false;
            }

            if (checkCard.CardTags.GetTagParamAsInt(APlayerMessage.cCardTagParamMarkChoiceAsDecline, out declineChoice))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The click listener and tooltip sit on the ButtonRedirector of the display element, while
        /// interactable is set on the Button of buttonObj itself.
        /// </summary>
        protected GameObject ConfigureChoiceButton(GameObject buttonObj, ACard choiceCard, int choiceIndex, APlayer fromPlayer)
        {
            buttonObj.SetActive(true);

            var displayElement = buttonObj.GetComponent<ASimpleDisplayElement>();
            var button = displayElement.ButtonRedirector.GetComponent<Button>();
            var tooltip = displayElement.ButtonRedirector.GetComponent<ATooltip>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => {
                // choiceCard and choiceIndex are captured from this call, but ViewedMessageID is
                // read from the field when the click happens.
                this.OnChoiceButtonPressed(choiceCard, choiceIndex, ViewedMessageID);
            });

            APlayer showPlayer = AGame.Instance.GetVisualizedPlayer();
            string tooltipText = choiceCard.GetChoiceTooltip(
                choiceIndex, RequirementDisplayLevel.RDL_Full, null, false, showPlayer, fromPlayer.gameObject, true, ToolTipFormat.TTF_Normal, "", true);
            tooltip.RawText = tooltipText;

            string prevString = choiceCard.GetChoiceTitle(choiceIndex);
            displayElement.SetText(prevString);

            APlayer msgSendPlayer = AGame.Instance.GetPlayer(ViewedMessage.FromPlayer);
            // Validity is checked against the sender while Refresh still has the message active;
            // an invalid choice stays visible but not interactable.
            bool isValid = choiceCard.IsChoiceValid(choiceIndex, null, null, msgSendPlayer.gameObject, true, false, false);
            buttonObj.GetComponent<Button>().interactable = isValid;

            return buttonObj;
        }

        public void ShowPlayer(int playerNum)
        {
            ViewedPlayer = playerNum;
            Refresh();
        }

        protected void OnMessageConfirmButtonPressed()
        {
            // Only non-choice messages clear their alert here; choice message alerts are cleared
            // in OnChoiceButtonPressed once a choice is played.
            if (ViewedMessage.MessageType != PlayerMessageType.PMT_Choice)
            {
                if (MessageAlert != null) {
                    AAlertManager.Instance.ClearAlert(MessageAlert);
                }
            }

            CloseDialog();
        }

        /// <summary>
        /// The choice is re-checked against the sender with the message marked active on the
        /// current player, and the mark is cleared before the early return; an invalid choice
        /// leaves the dialog open.
        /// </summary>
        protected void OnChoiceButtonPressed(ACard choiceCard, int choiceIndex, int messageID)
        {
            APlayer sendPlayer = AGame.Instance.CurrPlayer;
            APlayer toPlayer = AGame.Instance.GetPlayer(ViewedMessage.FromPlayer);

            // PlayerMessage.FromPlayer is the player from which the ChoiceCard was received
            sendPlayer.SetActivePlayerMessage(messageID);

            bool isValid = choiceCard.IsChoiceValid(choiceIndex, null, null, toPlayer.gameObject, true, false, false);
            sendPlayer.ClearActivePlayerMessage();
            if (!isValid)
            {
                return;
            }

            sendPlayer.PlayCardOptionAndSendResponse(choiceCard, choiceIndex, toPlayer, messageID);

            // Player-message alerts with this message ID for the current player number are
            // cleared, and the alert panel is redrawn before closing.
            AAlertManager.Instance.ClearMatchingAlertTypeByParam(
                AGameAlertType.GAT_PlayerMessage, messageID, AGame.Instance.GetCurrentPlayerNum(), ATileCoord.Invalid);
            AUIManager.Instance.AlertPanel.GetComponent<AAlertPanel>().Refresh();

            CloseDialog();
        }

        /// <summary>
        /// -1 means no message and no player; Refresh marks a message active only when
        /// ViewedMessageID differs from -1.
        /// </summary>
        protected int ViewedMessageID = -1;
        protected int ViewedPlayer = -1;

        public GameObject CloseButton;

        public GameObject PlayerNameText;
        public GameObject PlayerPersonalityText;
        public GameObject PlayerNationText;
        public GameObject PlayerColorStrip;
        public GameObject FlagImage;
        public GameObject PlayerViewConfirmButton;
        public GameObject MessageTitle;
        public GameObject MessageTitleSecondary;

        public GameObject MessageText;
        public GameObject MessageEffectsText;
        public GameObject MessageEffectsPanel;

        public GameObject DeclineButton;
        public GameObject ChoiceButton1;
        public GameObject ChoiceButton2;

        protected APlayerMessage ViewedMessage;
        protected AGameAlert MessageAlert;
    }
}
