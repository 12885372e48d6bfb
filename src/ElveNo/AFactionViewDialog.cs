/*
 * Fills three text fields for the player being visualized: that player's faction and ranks, one
 * standing line per active faction with its members' nation names, and the rewards of the player's
 * own faction. Nothing updates by itself. Each Refresh call rebuilds all the text from the faction
 * manager, the string table and the deck manager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The faction view of the visualized player.
	/// </summary>
	public class AFactionViewDialog : ADialogBase
	{
		// The player's faction and rank
		public GameObject FactionText;
		// One line per active faction: standing and members
		public GameObject StandingsText;
		// One line per reward of the player's faction: the card and the standing that grants it
		public GameObject RewardsText;

		public void Refresh()
		{
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			// With no visualized player, all three texts keep whatever they showed before.
			if (plr == null)
			{
				return;
			}
			string faction = plr.GetFaction();
			if (string.IsNullOrEmpty(faction))
			{
				AUIHelpers.SetUIText(FactionText, AStringTable.Instance.GetString("UI-Faction-None"));
			}
			else
			{
				AUIHelpers.SetUIText(FactionText, string.Format(AStringTable.Instance.GetString("UI-Faction-RankFormat"), AStringTable.Instance.GetString("Game-Faction-" + faction),
					AFactionManager.Instance.GetPersonalRank(faction, plr), AFactionManager.Instance.GetFactionRank(faction)));
			}
			StringBuilder sb = new StringBuilder();
			Dictionary<string, float> standings = AFactionManager.Instance.GetFactionStandings();
			foreach (KeyValuePair<string, List<APlayer>> entry in AFactionManager.Instance.GetActiveFactions())
			{
				float standing;
				// A faction missing from the standings shows 0, because TryGetValue sets the
				// output to its default when the key is absent.
				standings.TryGetValue(entry.Key, out standing);
				List<string> members = new List<string>();
				foreach (APlayer member in entry.Value)
				{
					members.Add(member.GetNationName(true));
				}
				sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-Faction-StandingFormat"), AStringTable.Instance.GetString("Game-Faction-" + entry.Key), standing, string.Join(", ", members)));
			}
			// TrimEnd removes the line break that the last AppendLine leaves behind.
			AUIHelpers.SetUIText(StandingsText, sb.ToString().TrimEnd());
			// The builder is reused for the rewards. Without Clear, the standing lines would be
			// repeated in the rewards text.
			sb.Clear();
			// A player without a faction gets an empty rewards text, which also replaces any
			// earlier one.
			if (!string.IsNullOrEmpty(faction))
			{
				foreach (KeyValuePair<string, float> reward in AFactionManager.Instance.GetFactionRewards(faction))
				{
					sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-Faction-RewardFormat"), ADeckManager.Instance.FindCardAuto(reward.Key, DeckZone.DZ_Definition).GetCardTitle(), reward.Value));
				}
			}
			AUIHelpers.SetUIText(RewardsText, sb.ToString().TrimEnd());
		}
	}
}
