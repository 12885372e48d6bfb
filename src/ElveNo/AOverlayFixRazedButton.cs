using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Marks razed buildings of a player that can be rebuilt.
	/// </summary>
	public class AOverlayFixRazedButton : MonoBehaviour
	{
		// The razed buildings last found, by player
		public static Dictionary<int, List<AEntityBuilding>> RazedByPlayer = new Dictionary<int, List<AEntityBuilding>>();

		/// <summary>
		/// Finds the player's razed buildings (each can be rebuilt); with showAlert the builder
		/// button shows its alert when there is one (for the player on screen).
		/// </summary>
		public static void CheckForRazedBuildingsFixOpportunities(APlayer player, bool showAlert)
		{
			List<AEntityBuilding> found = new List<AEntityBuilding>();
			foreach (AEntity e in player.Entities)
			{
				AEntityBuilding building = e as AEntityBuilding;
				if (building != null && building.IsRazed())
				{
					found.Add(building);
				}
			}
			RazedByPlayer[player.PlayerNum] = found;
			if (showAlert && found.Count > 0 && AUIManager.Instance != null && AGame.Instance.GetVisualizedPlayerNum() == player.PlayerNum)
			{
				AUIManager.Instance.SetImprovementPickerPanelAlert(true);
			}
		}
	}
}
