/*
 * Applies card effects to game data, the map and decks. Game-data changes either rewrite a key's
 * base value once or install a named buff that replaces any earlier buff of the same name.
 * Spawning resolves an entity type, enforces a per-player count limit and then creates one entity
 * per target location. Card additions go either into a named player deck or, through the deck
 * manager, onto each resolved target. Removal and reshuffle helpers act on lists of decks, and the
 * notification helper forwards a data change to a player and an entity on the same object.
 */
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
			// For example, card "C1" with choice 0 and effect 2 gives "C1-0-2". Distinct triples
			// give distinct names, which keeps the replace-not-stack removal in
			// ExecuteEffectAdjustGameDataBuff limited to one effect's own buff.
			return string.Format("{0}-{1}-{2}", cardID, choiceIndex, effectIndex);
		}

		/// <summary>
		/// Changes one game data key once, by operator, and returns false on null input, an empty
		/// key, division by zero or an unsupported operator. NOP returns true before any write, so
		/// it skips flooring.
		/// </summary>
		public static bool ExecuteEffectAdjustGameData(AGameData gameData, ACardOperatorInfo opInfo, GameObject executorObj, ACard fromCard = null, bool forceFloorValue = false)
		{
			if (gameData == null || opInfo == null || string.IsNullOrEmpty(opInfo.Data))
			{
				return false;
			}
			string key = opInfo.Data;
			// A range (Val2 above Val) picks a value in it
			float val = opInfo.Val;
			if (opInfo.Val2 > opInfo.Val)
			{
				// With Val 2 and Val2 5, the value is a float between 2 and 5. When Val2 is equal
				// to or below Val, Val is used unchanged.
				val = UnityEngine.Random.Range(opInfo.Val, opInfo.Val2);
			}
			// The current value is read once, before the switch, so MUL, DIV, CAP and BOOL_TOGGLE
			// all work from the value before this effect; for example, curr 10 with MUL 1.5 writes
			// 15.
			float curr = gameData.GetFloatValue(key, 0f);
			switch (opInfo.Op)
			{
				case EffectOperator.NOP:
					return true;
				case EffectOperator.ADD:
					gameData.AdjustBaseValueCapped(key, val, true);
					break;
				case EffectOperator.SUB:
					gameData.AdjustBaseValueCapped(key, -val, true);
					break;
				case EffectOperator.MUL:
					gameData.SetBaseValueCapped(key, curr * val);
					break;
				case EffectOperator.DIV:
					if (val == 0f)
					{
						ALogger.LogWarningFormat("ExecuteEffectAdjustGameData: division by zero on {0}", key);
						return false;
					}
					gameData.SetBaseValueCapped(key, curr / val);
					break;
				case EffectOperator.SET:
					gameData.SetBaseValueCapped(key, val);
					break;
				// CAP only lowers the value: curr 12 with Val 10 writes 10, and curr 8 is left
				// alone. It writes through SetBaseValue rather than the capped setter.
				case EffectOperator.CAP:
					if (curr > val)
					{
						gameData.SetBaseValue(key, val);
					}
					break;
				case EffectOperator.TOMAX:
					// TOMAX reads the key's maximum from the key with cCapMax appended; when there
					// is no such key, it falls back to the current value, so nothing changes.
					gameData.SetBaseValue(key, gameData.GetFloatValue(key + AGameData.cCapMax, curr));
					break;
				case EffectOperator.TOMIN:
					gameData.SetBaseValue(key, gameData.GetFloatValue(key + AGameData.cCapMin, 0f));
					break;
				case EffectOperator.BOOL_TRUE:
					gameData.SetBaseValueAsBool(key, true);
					break;
				case EffectOperator.BOOL_FALSE:
					gameData.SetBaseValueAsBool(key, false);
					break;
				case EffectOperator.BOOL_TOGGLE:
					// The toggle treats any positive value as true: curr 1 becomes false, and curr
					// 0 or a negative value becomes true.
					gameData.SetBaseValueAsBool(key, curr <= 0f);
					break;
				default:
					ALogger.LogWarningFormat("ExecuteEffectAdjustGameData: operator {0} cannot change {1}", opInfo.Op, key);
					return false;
			}
			if (forceFloorValue)
			{
				// Flooring runs after any successful operator, so 7.8 becomes 7 and -0.5 becomes
				// -1.
				gameData.SetBaseValue(key, Mathf.Floor(gameData.GetFloatValue(key, 0f)));
			}
			return true;
		}

		/// <summary>
		/// Expresses the operator as a single buff modifier instead of a one-time write, so the
		/// change lasts as long as the buff does. Val2 ranges are not used here. The return is null
		/// on bad input, on DIV by zero and on operators such as CAP or TOMAX that have no modifier
		/// form.
		/// </summary>
		public static ABuff ExecuteEffectAdjustGameDataBuff(AGameData gameData, ACardOperatorInfo opInfo, string buffName, string sourceName, bool reverseOnPassive, bool displayAsPercentage)
		{
			if (gameData == null || opInfo == null || string.IsNullOrEmpty(opInfo.Data))
			{
				return null;
			}
			GameDataModifierType modType;
			float mod = opInfo.Val;
			switch (opInfo.Op)
			{
				case EffectOperator.ADD:
					modType = GameDataModifierType.GDMT_Add;
					break;
				case EffectOperator.SUB:
					modType = GameDataModifierType.GDMT_Add;
					mod = -opInfo.Val;
					break;
				case EffectOperator.MUL:
					modType = GameDataModifierType.GDMT_Multiply;
					break;
				case EffectOperator.DIV:
					if (opInfo.Val == 0f)
					{
						return null;
					}
					modType = GameDataModifierType.GDMT_Multiply;
					// DIV becomes a multiply by the reciprocal: Val 4 gives a modifier of 0.25.
					mod = 1f / opInfo.Val;
					break;
				case EffectOperator.SET:
					modType = GameDataModifierType.GDMT_FinalSet;
					break;
				case EffectOperator.BOOL_TRUE:
					modType = GameDataModifierType.GDMT_FinalSet;
					mod = 1f;
					break;
				case EffectOperator.BOOL_FALSE:
					modType = GameDataModifierType.GDMT_FinalSet;
					mod = 0f;
					break;
				default:
					ALogger.LogWarningFormat("ExecuteEffectAdjustGameDataBuff: operator {0} cannot be a buff ({1})", opInfo.Op, buffName);
					return null;
			}
			// The same buff played again replaces the old one instead of stacking
			gameData.RemoveBuff(buffName, true);
			ABuff newBuff = ABuff.Create(buffName, opInfo.Data, mod, modType);
			// The source name is used as a string-table key for the display name, or as the raw
			// text when no string table exists.
			newBuff.DisplayName = AStringTable.Instance != null ? AStringTable.Instance.GetString(sourceName) : sourceName;
			newBuff.Effects[0].DisplayAsPercentage = displayAsPercentage;
			gameData.AddBuff(newBuff);
			return newBuff;
		}

		/// <summary>
		/// Spawns an entity of the resolved type at each target's location and returns the last
		/// entity created, or null when none was created.
		/// </summary>
		public static GameObject ExecuteEffectSpawnPrefab(AEntity effectExecutor, string prefabName, string entityType, int playerNum, ACardTargetInfo targetInfo, int maxPlacementDist, string requiredTerrainTag, string excludeTag, int limitCount, string magnetTag, bool warnOnFailure, List<string> spawnVFXNames)
		{
			if (targetInfo == null)
			{
				return null;
			}
			// The type to create is entityType, or the prefab name when no type is given
			// (an entity type that names no entity info, e.g. a spawn group tag, leaves the prefab's type)
			string typeID = string.IsNullOrEmpty(entityType) || AEntityInfoManager.Instance.Get(entityType) == null ? prefabName : entityType;
			AEntityInfo info = AEntityInfoManager.Instance.Get(typeID);
			if (info == null)
			{
				ALogger.LogWarningFormat("ExecuteEffectSpawnPrefab: unknown entity type {0}", typeID);
				return null;
			}
			APlayer player = AGame.Instance.GetPlayer(playerNum);
			// The limit counts the player's live entities of this type once, before any target is
			// handled. For example, a limit of 3 with 3 existing returns null at once, and without
			// a player the limit is not checked.
			if (limitCount > 0 && player != null)
			{
				int existing = 0;
				foreach (AEntity e in player.Entities)
				{
					if (e != null && !e.IsRemoved && e.TypeID == typeID)
					{
						existing++;
					}
				}
				if (existing >= limitCount)
				{
					return null;
				}
			}
			GameObject lastSpawned = null;
			foreach (GameObject targetObj in targetInfo.Targets)
			{
				// A target can be a location itself or an entity, whose current location is used
				// instead.
				ALocation loc = targetObj.GetComponent<ALocation>();
				if (loc == null)
				{
					AEntity targetEnt = targetObj.GetComponent<AEntity>();
					if (targetEnt != null)
					{
						loc = targetEnt.CurrentLoc;
					}
				}
				if (loc == null)
				{
					if (warnOnFailure)
					{
						ALogger.LogWarningFormat("ExecuteEffectSpawnPrefab: target {0} has no location", targetObj.name);
					}
					continue;
				}
				// A unit that can't stand on its target (another player's units, or a defended tile of
				// another player) goes to the closest location where it may, within maxPlacementDist
				AEntityTile targetTile = loc.GetTile();
				if (info.HasTag(AEntity.cTagUnit) && (loc.HasAnyUnits(PlayerRelationshipQuery.PRQ_NotMatch, playerNum, false, false, PlayerRelationshipQuery.PRQ_Default, false, false) || (targetTile != null && targetTile.PlayerNum != playerNum && targetTile.GetPossibleDefenders(false).Count > 0)))
				{
					loc = loc.GetClosestValid(playerNum, 1, maxPlacementDist, info.GetMovementType(), info.UnitLayer);
					if (loc == null)
					{
						continue;
					}
				}
				// The terrain tag is checked on the final location, after any move to a valid
				// nearby location, so the moved-to tile must also carry the tag.
				if (!string.IsNullOrEmpty(requiredTerrainTag) && (loc.GetTerrainType() == null || !loc.GetTerrainType().HasTag(requiredTerrainTag)))
				{
					continue;
				}
				// The prefab name is picked from the entity info, player and location, so the
				// prefabName argument only matters when it is used as the type ID.
				string usePrefab = AEntity.GetPrefabNameForEntityType(info, player, loc);
				AEntity newEnt = AEntity.CreateEntity(usePrefab, info.ID, loc, playerNum, false);
				if (newEnt == null)
				{
					if (warnOnFailure)
					{
						ALogger.LogWarningFormat("ExecuteEffectSpawnPrefab: could not create {0} at {1}", typeID, loc.TileCoord);
					}
					continue;
				}
				if (spawnVFXNames != null)
				{
					foreach (string vfx in spawnVFXNames)
					{
						if (!string.IsNullOrEmpty(vfx))
						{
							AGame.Instance.CreateFXPrefab(vfx, loc, null);
						}
					}
				}
				lastSpawned = newEnt.gameObject;
			}
			return lastSpawned;
		}

		public static void ExecuteEffectAddCard(AEntity effectExecutor, string target, string cardExtraInfo, ACard card, int targetLimit, GameObject externalTarget, APlayer activePlayer)
		{
			// A target naming a deck ("DECK,<name>") takes a copy of the card in that player deck;
			// other targets get it through the deck manager (entities as an attachment).
			if (!string.IsNullOrEmpty(target) && target.StartsWith(CardTargetType.DECK.ToString()))
			{
				List<string> split = AGame.Split(target, ',');
				if (split.Count < 2)
				{
					ALogger.LogWarningFormat("ExecuteEffectAddCard: deck target {0} has no deck name", target);
					return;
				}
				// The deck belongs to the active player when one is given, otherwise to the game's
				// current player.
				int playerNum = activePlayer != null ? activePlayer.PlayerNum : AGame.Instance.GetCurrentPlayerNum();
				ADeck deck = ADeckManager.Instance.GetDeckAuto(split[1], playerNum);
				if (deck == null)
				{
					return;
				}
				// Only the exact string "Definition" selects the definition zone; any other extra
				// info, including null, targets the current zone.
				DeckZone zone = cardExtraInfo == "Definition" ? DeckZone.DZ_Definition : DeckZone.DZ_Current;
				if (!card.AllowDuplicates && deck.FindFirstCardByName(card.ID, zone) != null)
				{
					return;
				}
				deck.AddCardCopy(card, zone);
				return;
			}
			ACardTargetInfo targetInfo = ACardEffect.SplitTargetInfo(target, effectExecutor, card, targetLimit, externalTarget, activePlayer);
			if (targetInfo == null)
			{
				if (effectExecutor == null)
				{
					ALogger.LogWarningFormat("ExecuteEffectAddCard: card {0} has no target", card.ID);
					return;
				}
				// When no target resolves, the executor itself receives the card; without an
				// executor, the card is dropped with a warning.
				targetInfo = new ACardTargetInfo();
				targetInfo.Targets.Add(effectExecutor.gameObject);
			}
			foreach (GameObject targetObj in targetInfo.Targets)
			{
				ADeckManager.Instance.AddCardCopy(card, targetObj, cardExtraInfo);
			}
		}

		public static void ExecuteEffectRemoveCard(List<ADeck> targetDecks, string cardID)
		{
			foreach (ADeck deck in targetDecks)
			{
				if (deck == null)
				{
					continue;
				}
				// Every card with the ID is removed from both the current and the definition list,
				// so duplicates go too.
				deck.Current.RemoveAll(c => c.ID == cardID);
				deck.Definition.RemoveAll(c => c.ID == cardID);
			}
		}

		public static void ExecuteEffectRemoveDeckLayer(List<ADeck> targetDecks, int layer)
		{
			foreach (ADeck deck in targetDecks)
			{
				if (deck == null)
				{
					continue;
				}
				// Matches on Layer, not on ID, so every card of that layer is removed from both
				// lists.
				deck.Current.RemoveAll(c => c.Layer == layer);
				deck.Definition.RemoveAll(c => c.Layer == layer);
			}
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
			if (source == null)
			{
				return;
			}
			// One object can hold both an APlayer and an AEntity component, and each one present
			// is notified with the same key and delta.
			APlayer player = source.GetComponent<APlayer>();
			if (player != null)
			{
				player.OnGameDataChange(key, delta);
			}
			AEntity entity = source.GetComponent<AEntity>();
			if (entity != null)
			{
				entity.OnGameDataChange(key, delta);
			}
		}
	}
}
