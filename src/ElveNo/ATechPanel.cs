/*
 * Shows one tech card for one player: its title, then either the researched text or progress as
 * points over cost with turns. The progress is marked when the tech is the current research and is
 * followed by any extra status from the tech manager. InitializeForTech must run first, and until
 * it has set the player and card, Refresh returns without changes. The research button appears
 * only for unresearched techs of the visualized player and sends a command to make this tech the
 * current research.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// One tech of an age in the tech tree.
	/// </summary>
	public class ATechPanel : MonoBehaviour
	{
		public GameObject TitleText;
		// Cost, progress and turns, or done
		public GameObject StatusText;
		// Picks this tech as the current research
		public GameObject ResearchButton;

		protected AAgeTechPanel AgePanel;
		protected APlayer Player;
		protected ACard TechCard;

		public void InitializeForTech(AAgeTechPanel agePanel, APlayer player, ACard techCard)
		{
			AgePanel = agePanel;
			Player = player;
			TechCard = techCard;
			AUIHelpers.SetUIText(TitleText, techCard.GetCardTitle());
			if (ResearchButton != null)
			{
				Button button = ResearchButton.GetComponent<Button>();
				// Cleared first so re-initializing a reused panel leaves a single handler.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(OnResearchButtonClicked);
			}
			Refresh();
		}

		public void Refresh()
		{
			if (TechCard == null || Player == null)
			{
				return;
			}
			string status;
			if (IsResearched())
			{
				status = AStringTable.Instance.GetString("UI-Research-Researched");
			}
			else
			{
				int turns;
				float rate;
				float cost;
				Player.GetTechProgress(TechCard, out turns, out rate, out cost);
				// Both numbers are rounded: 30.4 points of a 120 cost with 5 turns left shows
				// "30/120 (5)".
				status = string.Format("{0:0}/{1:0} ({2})", Player.GetTechPointsForTech(TechCard), cost, turns);
				ACard current = Player.GetCurrentTech();
				if (current != null && current.ID == TechCard.ID)
				{
					status = AStringTable.Instance.GetString("UI-Research-Current") + " " + status;
				}
				// What still keeps the tech from research (e.g. "0/2 techs researched")
				string special = ATechManager.Instance.GetSpecialStatusText(TechCard, Player, Player.GetAgeNumber(true), false);
				if (!string.IsNullOrEmpty(special))
				{
					status += "\n" + special;
				}
			}
			AUIHelpers.SetUIText(StatusText, status);
			if (ResearchButton != null)
			{
				ResearchButton.SetActive(!IsResearched() && Player.IsVisualized());
			}
		}

		public bool IsResearched()
		{
			return Player != null && TechCard != null && Player.HasCompletedTech(TechCard);
		}

		public void OnResearchButtonClicked()
		{
			ACommandManager.Instance.CommandSetCurrentTech(Player.PlayerNum, TechCard);
		}
	}
}
