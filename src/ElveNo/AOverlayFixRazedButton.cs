using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Marks razed buildings of a player that can be rebuilt.
	/// </summary>
	public class AOverlayFixRazedButton : MonoBehaviour
	{
		public static void CheckForRazedBuildingsFixOpportunities(APlayer player, bool showAlert)
		{
			throw new NotImplementedException("unwritten: AOverlayFixRazedButton.CheckForRazedBuildingsFixOpportunities");
		}
	}
}
