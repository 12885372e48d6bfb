using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// The next-turn button and its state.
	/// </summary>
	public class ANextTurnButton : MonoBehaviour
	{
		// The button (the one on this object when not set) and its label
		public Button NextButton;
		public TextMeshProUGUI Label;

		protected bool IsSetup = false;

		/// <summary>
		/// A click does the next thing the player has to do, or ends the turn when nothing is left.
		/// </summary>
		public void Setup()
		{
			if (IsSetup)
			{
				return;
			}
			IsSetup = true;
			if (NextButton == null)
			{
				NextButton = GetComponent<Button>();
			}
			if (NextButton != null)
			{
				NextButton.onClick.AddListener(OnNextTurnClicked);
			}
			if (Label == null)
			{
				Label = GetComponentInChildren<TextMeshProUGUI>(true);
			}
		}

		public void OnNextTurnClicked()
		{
			if (AGame.Instance != null && AGame.Instance.CurrPlayer != null)
			{
				AGame.Instance.DoNextThing(false);
			}
		}

		/// <summary>
		/// The label tells what a click does (AGame.DoCycleNext): move the selected stack on its
		/// multi-turn move, go to the next idle unit, deal with the first required alert, or end the turn.
		/// </summary>
		public void UpdateNextTurnButton()
		{
			AGame game = AGame.Instance;
			if (game == null || game.CurrPlayer == null || Label == null)
			{
				return;
			}
			string key = "UI-NextButton-EndTurn";
			AGameAlert alert = AAlertManager.Instance.GetFirstAlert(AGameAlertSeverity.GAS_Required, game.GetCurrentPlayerNum());
			if (alert != null)
			{
				key = "UI-NextButton-Alert-" + alert.AlertType.ToString();
			}
			// A unit that has just left the map (a settler founding its city) is no place to look on from
			AEntity selected = AInputHandler.Instance.SelectedEntity;
			if (selected != null && selected.CurrentLoc == null)
			{
				selected = null;
			}
			if (game.CurrPlayer.PlayerType == APlayerType.PT_Human)
			{
				if (game.CanSelectedEntityContinueMove(out AEntityCharacter _))
				{
					key = AGame.cExecuteMultiTurnMoveCardName + "-CardTitle";
				}
				else if (game.GetNextIdleEntity(selected) != null)
				{
					key = "UI-NextButton-NextUnit";
				}
			}
			Label.text = AStringTable.Instance.GetString(key);
		}
	}
}
