using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Static executors that card effects (ACardEffect) and other systems call to change game data,
	/// spawn entities and edit decks.
	/// </summary>
	public static class ACardEffects
	{
		/// <summary>
		/// Name of the buff a card effect creates: card ID, choice index and effect index.
		/// </summary>
		public static string GetBuffEffectName(string cardID, int choiceIndex, int effectIndex)
		{
			return string.Format("{0}-{1}-{2}", cardID, choiceIndex, effectIndex);
		}

		public static bool ExecuteEffectAdjustGameData(AGameData gameData, ACardOperatorInfo opInfo, GameObject executorObj, ACard fromCard = null, bool forceFloorValue = false)
		{
			throw new NotImplementedException("unwritten: ACardEffects.ExecuteEffectAdjustGameData");
		}

		public static ABuff ExecuteEffectAdjustGameDataBuff(AGameData gameData, ACardOperatorInfo opInfo, string buffName, string sourceName, bool reverseOnPassive, bool displayAsPercentage)
		{
			throw new NotImplementedException("unwritten: ACardEffects.ExecuteEffectAdjustGameDataBuff");
		}

		public static GameObject ExecuteEffectSpawnPrefab(AEntity effectExecutor, string prefabName, string entityType, int playerNum, ACardTargetInfo targetInfo, int maxPlacementDist, string requiredTerrainTag, string excludeTag, int limitCount, string magnetTag, bool warnOnFailure, List<string> spawnVFXNames)
		{
			throw new NotImplementedException("unwritten: ACardEffects.ExecuteEffectSpawnPrefab");
		}

		public static void ExecuteEffectAddCard(AEntity effectExecutor, string target, string cardExtraInfo, ACard card, int targetLimit, GameObject externalTarget, APlayer activePlayer)
		{
			throw new NotImplementedException("unwritten: ACardEffects.ExecuteEffectAddCard");
		}

		public static void ExecuteEffectRemoveCard(List<ADeck> targetDecks, string cardID)
		{
			throw new NotImplementedException("unwritten: ACardEffects.ExecuteEffectRemoveCard");
		}

		public static void ExecuteEffectRemoveDeckLayer(List<ADeck> targetDecks, int layer)
		{
			throw new NotImplementedException("unwritten: ACardEffects.ExecuteEffectRemoveDeckLayer");
		}

		public static void ExecuteEffectReshuffleDeck(List<ADeck> targetDecks)
		{
			foreach (ADeck deck in targetDecks)
			{
				deck.ResetShuffle();
			}
		}

		public static void SendGameDataChangeNotifications(GameObject source, string key, float delta)
		{
			throw new NotImplementedException("unwritten: ACardEffects.SendGameDataChangeNotifications");
		}
	}
}
