using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A debug overlay showing an AI player's state on the map.
	/// </summary>
	public class AAIOverlay : MonoBehaviour
	{
		[HideInInspector] public APlayer Player;
		// The overlay's text: one line per army group with its task and stacks
		[HideInInspector] public TextMeshPro Label;

		/// <summary>
		/// A new overlay object for the AI player, filled at once.
		/// </summary>
		public static AAIOverlay CreateForPlayer(APlayer player)
		{
			if (player == null)
			{
				return null;
			}
			GameObject obj = new GameObject("AIOverlay-" + player.PlayerNum);
			AAIOverlay overlay = obj.AddComponent<AAIOverlay>();
			overlay.Player = player;
			overlay.Label = obj.AddComponent<TextMeshPro>();
			overlay.Refresh();
			return overlay;
		}

		public void Refresh()
		{
			UpdateDisplayToMatchAIState();
		}

		public void UpdateDisplayToMatchAIState()
		{
			if (Player == null || Label == null)
			{
				return;
			}
			gameObject.SetActive(true);
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(Player.GetNationName(true));
			AArmyGroupController groups = Player.GetComponent<AArmyGroupController>();
			if (groups != null)
			{
				foreach (AArmyGroup group in groups.GetAllGroups())
				{
					string task = (group.CurrentTask != null) ? group.CurrentTask.GetType().Name : "-";
					sb.AppendLine(string.Format("{0}: {1} ({2})", group.ID, task, group.Stacks.Count));
				}
			}
			Label.text = sb.ToString().TrimEnd();
		}

		// Hidden until shown again; the manager destroys it when the overlay mode ends
		public void Cleanup()
		{
			if (Label != null)
			{
				Label.text = "";
			}
			gameObject.SetActive(false);
		}
	}
}
