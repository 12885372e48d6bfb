using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Marks improvements of a player that can be upgraded.
	/// </summary>
	public class AImpUpgradeOverlay : MonoBehaviour
	{
		public static void CheckForPlayerBuildingUpgrades(APlayer player, bool showAlert = true)
		{
			throw new NotImplementedException("unwritten: AImpUpgradeOverlay.CheckForPlayerBuildingUpgrades");
		}
	}
}
