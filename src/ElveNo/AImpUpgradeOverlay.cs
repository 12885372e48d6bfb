using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Marks improvements of a player that can be upgraded.
	/// </summary>
	public class AImpUpgradeOverlay : MonoBehaviour
	{
		// The improvements last found upgradable, by player
		public static Dictionary<int, List<AEntityTile>> UpgradableByPlayer = new Dictionary<int, List<AEntityTile>>();

		/// <summary>
		/// Finds the player's improvements whose next tier in their upgrade line exists and whose
		/// improvement point cost the player can pay now; with showAlert the builder button shows
		/// its alert when there is one (for the player on screen).
		/// </summary>
		public static void CheckForPlayerBuildingUpgrades(APlayer player, bool showAlert = true)
		{
			List<AEntityTile> found = new List<AEntityTile>();
			float points = player.GetComponent<AGameData>().GetFloatValue(APlayer.cResImprovementPoints);
			foreach (AEntity e in player.Entities)
			{
				AEntityTile tile = e as AEntityTile;
				if (tile == null || !tile.HasTag(AEntityTile.cTagTileImprovement))
				{
					continue;
				}
				AEntityInfo info = AEntityInfoManager.Instance.Get(tile.TypeID);
				string line;
				int level;
				if (info == null || !info.IsInUpgradeLine(out line, out level))
				{
					continue;
				}
				string nextTag = AEntityInfo.cTagUpgradeLine + line + "," + (level + 1);
				foreach (AEntityInfo next in AEntityInfoManager.Instance.GetAllWithTag(nextTag))
				{
					ACity city = tile.GetCity(false);
					if (next.GetConstructionCost(player, APlayer.cResImprovementPoints, city) <= points)
					{
						found.Add(tile);
						break;
					}
				}
			}
			UpgradableByPlayer[player.PlayerNum] = found;
			if (showAlert && AUIManager.Instance != null && AGame.Instance.GetVisualizedPlayerNum() == player.PlayerNum)
			{
				AUIManager.Instance.SetImprovementPickerPanelAlert(found.Count > 0);
			}
		}
	}
}
