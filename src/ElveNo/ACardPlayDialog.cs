using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
	/// <summary>
	/// Shows a card (exploration, chaos or innovation event) and its choices to the player.
	/// </summary>
	public class ACardPlayDialog : ADialogBase
	{
		protected ACard ShownCard;
		protected int ForPlayerNum;
		protected AEntity TriggeringEntity;
		protected CardPlayType PlayType;

		// One button per choice ("Choice<n>" under the dialog), rebuilt for each card
		protected List<Button> ChoiceButtons = new List<Button>();

		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI BodyText;

		public void SetCard(ACard card, int forPlayerNum, AEntity triggeringEntity, CardPlayType cardPlayType, bool showChoices)
		{
			ShownCard = card;
			ForPlayerNum = forPlayerNum;
			TriggeringEntity = triggeringEntity;
			PlayType = cardPlayType;

			foreach (Button old in ChoiceButtons)
			{
				if (old != null)
				{
					Destroy(old.gameObject);
				}
			}
			ChoiceButtons.Clear();

			if (TitleText != null)
			{
				TitleText.text = card.GetCardTitle();
			}
			if (BodyText != null)
			{
				BodyText.text = AStringTable.Instance.GetString(card.ID + "-CardText");
			}

			APlayer player = AGame.Instance.GetPlayer(forPlayerNum);
			// A card without choices to pick from gets one button that plays it whole.
			int buttonCount = (showChoices && card.ExecutionType == CardEffectExecutionType.CX_Choice) ? card.Choices.Count : 1;
			for (int i = 0; i < buttonCount; i++)
			{
				GameObject buttonObj = new GameObject("Choice" + i);
				buttonObj.transform.SetParent(transform, false);
				Button button = buttonObj.AddComponent<Button>();
				GameObject labelObj = new GameObject("Text");
				labelObj.transform.SetParent(buttonObj.transform, false);
				labelObj.AddComponent<TextMeshProUGUI>().text = buttonCount == 1 ? card.GetCardTitle() : card.GetChoiceTitle(i);
				bool valid = buttonCount == 1 || card.IsChoiceValid(i, triggeringEntity, player, null, false, false, false);
				button.interactable = valid;
				int choiceIndex = i;
				button.onClick.AddListener(() => OnChoiceSelected(choiceIndex));
				ChoiceButtons.Add(button);
			}
		}

		/// <summary>
		/// While its card waits for an answer, only a choice can close it.
		/// </summary>
		public override bool AllowClose()
		{
			return ShownCard == null;
		}

		/// <summary>
		/// Plays the picked choice for the dialog's player, then closes.
		/// </summary>
		public void OnChoiceSelected(int choiceIndex)
		{
			if (ShownCard == null)
			{
				return;
			}
			APlayer player = AGame.Instance.GetPlayer(ForPlayerNum);
			APlayer prevPlayer = AGame.Instance.CurrPlayer;
			AGame.Instance.CurrPlayer = player;
			// As a game command (run now where it is made here): online it goes through the host, which
			// plays it on every machine
			if (ShownCard.ExecutionType == CardEffectExecutionType.CX_Choice)
			{
				ACommandManager.Instance.CommandPlayCardOption(TriggeringEntity, ShownCard, choiceIndex, ForPlayerNum, null, -1);
			}
			else
			{
				ACommandManager.Instance.CommandPlayCard(TriggeringEntity, ShownCard);
			}
			AGame.Instance.ExecuteCommands();
			// An undo can't show the event again, so its answer is not offered for undo
			player.ClearUndo();
			AGame.Instance.CurrPlayer = prevPlayer;
			ShownCard = null;
			// The choice's effects show on the panels (resources, units)
			AUIManager.Instance.RefreshAllPanels();
			CloseDialog();
		}
	}
}
