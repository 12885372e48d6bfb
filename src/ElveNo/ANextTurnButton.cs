using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The next-turn button and its state.
	/// </summary>
	public class ANextTurnButton : MonoBehaviour
	{
		public void Setup()
		{
			throw new NotImplementedException("unwritten: ANextTurnButton.Setup");
		}

		public void UpdateNextTurnButton()
		{
			throw new NotImplementedException("unwritten: ANextTurnButton.UpdateNextTurnButton");
		}
	}
}
