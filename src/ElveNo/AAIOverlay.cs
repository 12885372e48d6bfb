using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A debug overlay showing an AI player's state on the map.
	/// </summary>
	public class AAIOverlay : MonoBehaviour
	{
		public static AAIOverlay CreateForPlayer(APlayer player)
		{
			throw new NotImplementedException("unwritten: AAIOverlay.CreateForPlayer");
		}

		public void Refresh()
		{
			throw new NotImplementedException("unwritten: AAIOverlay.Refresh");
		}

		public void UpdateDisplayToMatchAIState()
		{
			throw new NotImplementedException("unwritten: AAIOverlay.UpdateDisplayToMatchAIState");
		}

		public void Cleanup()
		{
			throw new NotImplementedException("unwritten: AAIOverlay.Cleanup");
		}
	}
}
