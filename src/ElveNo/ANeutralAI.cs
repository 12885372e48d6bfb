using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// AI of the neutral player (camps, wildlife): on the neutral player object.
	/// </summary>
	public class ANeutralAI : MonoBehaviour
	{
		// Prefix of player game data keys that make the player immune to neutral attacks
		public static string cSubtypeImmunity = "SubtypeImmunity";

		public bool TransportRegionDirty = false;

		public void MarkTransportRegionDirty()
		{
			TransportRegionDirty = true;
		}

		public void ResetAllAttacksOnPlayer(int playerNum)
		{
			throw new NotImplementedException("unwritten: ANeutralAI.ResetAllAttacksOnPlayer");
		}
	}
}
