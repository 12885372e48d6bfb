using System;
using System.Collections;
using System.Collections.Generic;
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

		// Player each neutral army (by unique ID) is set on attacking
		public Dictionary<string, int> AttackTargets = new Dictionary<string, int>();

		/// <summary>
		/// Calls off every neutral attack on the player (e.g. once the player became immune).
		/// </summary>
		public void ResetAllAttacksOnPlayer(int playerNum)
		{
			List<string> called = new List<string>();
			foreach (KeyValuePair<string, int> kv in AttackTargets)
			{
				if (kv.Value == playerNum)
				{
					called.Add(kv.Key);
				}
			}
			foreach (string id in called)
			{
				AttackTargets.Remove(id);
			}
		}

		/// <summary>
		/// The neutral player's turn: its camps and wildlife hold their ground (attack targets of
		/// units that are gone are forgotten), then the turn is handed on.
		/// </summary>
		public void BeginTurn()
		{
			if (ANetworkManager.CheckIsOnline() && !ANetworkManager.CheckHasAIAuthority())
			{
				return;
			}
			List<string> gone = new List<string>();
			foreach (string id in AttackTargets.Keys)
			{
				if (AGame.Instance.FindEntityByID(id, false) == null)
				{
					gone.Add(id);
				}
			}
			foreach (string id in gone)
			{
				AttackTargets.Remove(id);
			}
			StartCoroutine(EndTurnNextFrame(AGame.Instance.TurnCount));
		}

		protected IEnumerator EndTurnNextFrame(int turnCount)
		{
			yield return null;
			AGame game = AGame.Instance;
			if (game.IsGameOver || game.TurnCount != turnCount || game.CurrPlayer != GetComponent<APlayer>() || game.CurrentPhase != GamePhase.cPhasePlayerAction)
			{
				yield break;
			}
			if (ANetworkManager.CheckIsOnline())
			{
				ANetworkManager.Instance.SetReadyForNextPhase();
			}
			else
			{
				game.NextPhaseSinglePlayer("Neutral end turn");
			}
		}
	}
}
