using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Holds one deck; the containers are children of the deck manager.
	/// </summary>
	public class ADeckContainer : MonoBehaviour
	{
		public ADeck Deck;
		public bool ShuffleAtGameStart;

		public ADeck GetDeck()
		{
			return Deck;
		}

		public void SetDeck(ADeck deck)
		{
			Deck = deck;
		}
	}
}
