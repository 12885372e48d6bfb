using System;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// The panel of miscellaneous main UI buttons.
	/// </summary>
	public class AMiscButtonPanel : MonoBehaviour
	{
		public Button SettingsButton;
		public Button DiplomacyButton;
		public Button GameLogButton;
		public Button TimelineButton;
		public Button ResearchButton;
		public Button InfopediaButton;
		public Button HelpButton;

		/// <summary>
		/// Wires the buttons (set in the scene) to what they open: the game menu, diplomacy, the
		/// game log, the timeline, research, the infopedia and the last help topic.
		/// </summary>
		public void Setup()
		{
			Wire(SettingsButton, () => OnButtonPressed(MiscButtonType.MBT_Settings));
			Wire(DiplomacyButton, () => OnButtonPressed(MiscButtonType.MBT_Diplomacy));
			Wire(GameLogButton, () => OnButtonPressed(MiscButtonType.MBT_GameLog));
			Wire(TimelineButton, () => AUIManager.Instance.OnTimelineButtonPressed());
			Wire(ResearchButton, () => AUIManager.Instance.ToggleResearchDialog());
			Wire(InfopediaButton, () => AUIManager.Instance.ShowInfopediaDialog(""));
			Wire(HelpButton, () => OnHelpButtonPressed());
		}

		public void OnButtonPressed(MiscButtonType buttonType)
		{
			switch (buttonType)
			{
				case MiscButtonType.MBT_Settings:
					AUIManager.Instance.OnSettingsButtonPressed();
					break;
				case MiscButtonType.MBT_Diplomacy:
					AUIManager.Instance.OnPlayersButtonPressed();
					break;
				case MiscButtonType.MBT_GameLog:
					AUIManager.Instance.ShowGameLog(AGame.Instance.GetVisualizedPlayerNum());
					break;
			}
		}

		// The help button shows the last help topic again, or the first one the player has seen
		public void OnHelpButtonPressed()
		{
			string topic = AUIManager.Instance.GetLastHelpTopic();
			if (string.IsNullOrEmpty(topic))
			{
				APlayer plr = AGame.Instance.GetVisualizedPlayer();
				if (plr != null && plr.HelpTopicHistory.Count > 0)
				{
					topic = plr.HelpTopicHistory[0];
				}
			}
			if (!string.IsNullOrEmpty(topic))
			{
				AUIManager.Instance.ShowHelpTopic(topic, true);
			}
		}

		protected static void Wire(Button button, UnityEngine.Events.UnityAction action)
		{
			if (button == null)
			{
				return;
			}
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(action);
		}
	}
}
