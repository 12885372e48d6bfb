using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Everything one undoable command changed, captured before the change (AUndoManager keeps
	/// one bucket per undo step).
	/// </summary>
	public class AUndoBucket
	{
		protected CommandType CaptureCommandType;
		protected string CaptureCommandContext;

		public CommandType GetCommandType()
		{
			return CaptureCommandType;
		}

		public void SetCaptureCommandType(CommandType commandType)
		{
			CaptureCommandType = commandType;
		}

		public string GetCommandContext()
		{
			return CaptureCommandContext;
		}

		public void SetCaptureCommandContext(string commandContext, bool warnOnOverride)
		{
			if(warnOnOverride && !string.IsNullOrEmpty(CaptureCommandContext) && CaptureCommandContext != commandContext)
			{
				ALogger.LogWarning(string.Format("Undo: command context {0} replaced by {1}", CaptureCommandContext, commandContext));
			}
			CaptureCommandContext = commandContext;
		}

		// Where each entity stood (by undo identifier)
		protected Dictionary<string, AEntity> PositionEntities = new Dictionary<string, AEntity>();
		protected Dictionary<string, ALocation> PositionLocations = new Dictionary<string, ALocation>();
		// Game data of players, entities and the game (by undo identifier)
		protected Dictionary<string, AGameData> GameDataObjects = new Dictionary<string, AGameData>();
		protected Dictionary<string, AGameDataState> GameDataStates = new Dictionary<string, AGameDataState>();
		// Tile entities' own state, beside their game data
		protected Dictionary<string, AEntityTile> TileObjects = new Dictionary<string, AEntityTile>();
		protected Dictionary<string, AEntityState> TileStates = new Dictionary<string, AEntityState>();
		// Locations (by tile coord hash)
		protected Dictionary<string, ALocation> LocationObjects = new Dictionary<string, ALocation>();
		protected Dictionary<string, ALocationState> LocationStates = new Dictionary<string, ALocationState>();
		// Entities made by the command (destroyed again) and destroyed by it (made again)
		protected List<AEntity> CreatedEntities = new List<AEntity>();
		protected List<AEntityState> DestroyedEntityStates = new List<AEntityState>();
		// Decks: the deck and copies of its card lists, once per deck
		protected List<ADeck> DeckObjects = new List<ADeck>();
		protected List<List<ACard>[]> DeckStates = new List<List<ACard>[]>();
		// Players' whole state, once per player
		protected Dictionary<int, APlayerState> PlayerStates = new Dictionary<int, APlayerState>();
		// Alerts raised by the command
		protected List<AGameAlert> Alerts = new List<AGameAlert>();
		// Next result log event ID when the command began (-1: not captured)
		protected int GameLogEventID = -1;

		/// <summary>
		/// Empty when nothing was captured; the command type and the log position alone don't count.
		/// </summary>
		public bool IsEmpty()
		{
			return PositionEntities.Count == 0 && GameDataStates.Count == 0 && TileStates.Count == 0 &&
				LocationStates.Count == 0 && CreatedEntities.Count == 0 && DestroyedEntityStates.Count == 0 &&
				DeckObjects.Count == 0 && PlayerStates.Count == 0 && Alerts.Count == 0;
		}

		public bool HasPositionState(string id)
		{
			return PositionEntities.ContainsKey(id);
		}

		public void CapturePosition(string id, AEntity entity, int debugLevel)
		{
			PositionEntities[id] = entity;
			PositionLocations[id] = entity.CurrentLoc;
			if (debugLevel > 1)
			{
				string locText = (entity.CurrentLoc != null) ? entity.CurrentLoc.TileCoord.ToString() : "none";
				ALogger.Log(string.Format("Undo: position of {0} at {1}", id, locText));
			}
		}

		public bool HasGameDataState(string id)
		{
			return GameDataStates.ContainsKey(id);
		}

		public void CaptureGameData(string id, AGameData gameData, int debugLevel)
		{
			AGameDataState state = new AGameDataState();
			gameData.CaptureState(state);
			GameDataObjects[id] = gameData;
			GameDataStates[id] = state;
			if (debugLevel > 1)
			{
				ALogger.Log(string.Format("Undo: game data of {0} ({1} values)", id, state.FloatState.Count));
			}
		}

		public void CaptureTileState(string id, AEntityTile tile)
		{
			if (TileStates.ContainsKey(id))
			{
				return;
			}
			AEntityState state = new AEntityState();
			tile.CaptureState(state);
			TileObjects[id] = tile;
			TileStates[id] = state;
		}

		public bool HasLocationState(string id)
		{
			return LocationStates.ContainsKey(id);
		}

		public void CaptureLocation(string id, ALocation location)
		{
			ALocationState state = new ALocationState();
			location.Capture(state);
			LocationObjects[id] = location;
			LocationStates[id] = state;
		}

		public void CaptureEntityCreate(AEntity entity)
		{
			if (entity != null && !CreatedEntities.Contains(entity))
			{
				CreatedEntities.Add(entity);
			}
		}

		public void CaptureEntityDestroy(AEntity entity)
		{
			if (entity == null)
			{
				return;
			}
			// An entity made by this same command just goes away again
			if (CreatedEntities.Contains(entity))
			{
				CreatedEntities.Remove(entity);
				return;
			}
			AEntityState state = new AEntityState();
			entity.CaptureState(state);
			DestroyedEntityStates.Add(state);
		}

		public void CaptureDeckState(ADeck deck, int deckPlayer)
		{
			if (deck == null || DeckObjects.Contains(deck))
			{
				return;
			}
			DeckObjects.Add(deck);
			DeckStates.Add(new List<ACard>[] { CopyCards(deck.Current), CopyCards(deck.History), CopyCards(deck.Definition) });
		}

		// The cards themselves stay the same objects; the command only moves them between lists
		protected static List<ACard> CopyCards(List<ACard> cards)
		{
			return new List<ACard>(cards);
		}

		public void CapturePlayerState(int playerNum)
		{
			if (PlayerStates.ContainsKey(playerNum))
			{
				return;
			}
			APlayer plr = AGame.Instance.GetPlayer(playerNum);
			if (plr == null)
			{
				return;
			}
			APlayerState state = new APlayerState();
			plr.Capture(state);
			PlayerStates[playerNum] = state;
		}

		public void CaptureGameAlert(AGameAlert alert)
		{
			if (alert != null && !Alerts.Contains(alert))
			{
				Alerts.Add(alert);
			}
		}

		public void CaptureGameLogState()
		{
			if (GameLogEventID < 0)
			{
				GameLogEventID = AGame.Instance.GameResultLog.NextEventID;
			}
		}

		public List<AEntity> GetPositionStateEntities()
		{
			return new List<AEntity>(PositionEntities.Values);
		}

		public List<AEntity> GetCreatedEntities()
		{
			return new List<AEntity>(CreatedEntities);
		}

		public string DumpDebug()
		{
			return string.Format("{0} ({1}): {2} positions, {3} game data, {4} tiles, {5} locations, {6} created, {7} destroyed, {8} decks, {9} players, {10} alerts, log from {11}",
				CaptureCommandType, CaptureCommandContext, PositionEntities.Count, GameDataStates.Count, TileStates.Count, LocationStates.Count,
				CreatedEntities.Count, DestroyedEntityStates.Count, DeckObjects.Count, PlayerStates.Count, Alerts.Count, GameLogEventID);
		}

		/// <summary>
		/// Puts everything back as captured: what the command made goes, what it destroyed comes
		/// back, then locations, positions, data, decks, players, alerts and the result log.
		/// </summary>
		public void Apply(AUndoManager undoManager)
		{
			foreach (AEntity ent in CreatedEntities)
			{
				if (ent != null)
				{
					ent.DestroyEntity();
				}
			}
			foreach (AEntityState state in DestroyedEntityStates)
			{
				AEntity.CreateEntity(state);
			}

			foreach (KeyValuePair<string, ALocationState> kv in LocationStates)
			{
				ALocation loc = LocationObjects[kv.Key];
				if (loc != null)
				{
					loc.Apply(kv.Value);
				}
			}

			foreach (KeyValuePair<string, AEntity> kv in PositionEntities)
			{
				AEntity ent = kv.Value;
				if (ent == null)
				{
					GameObject obj = undoManager.GetGameObjectFromIdentifier(kv.Key);
					ent = (obj != null) ? obj.GetComponent<AEntity>() : null;
				}
				ALocation toLoc = PositionLocations[kv.Key];
				if (ent == null || ent.CurrentLoc == toLoc)
				{
					continue;
				}
				if (ent.CurrentLoc != null)
				{
					ent.CurrentLoc.RemoveEntity(ent, false);
				}
				if (toLoc != null)
				{
					toLoc.AddEntity(ent, false);
				}
			}

			foreach (KeyValuePair<int, APlayerState> kv in PlayerStates)
			{
				APlayer plr = AGame.Instance.GetPlayer(kv.Key);
				if (plr != null)
				{
					plr.Apply(kv.Value);
				}
			}

			foreach (KeyValuePair<string, AGameDataState> kv in GameDataStates)
			{
				AGameData gd = GameDataObjects[kv.Key];
				if (gd == null)
				{
					GameObject obj = undoManager.GetGameObjectFromIdentifier(kv.Key);
					gd = (obj != null) ? obj.GetComponent<AGameData>() : null;
				}
				if (gd != null)
				{
					gd.ApplyState(kv.Value);
					// A city's frame shows its data put back (its name)
					ACity city = gd.GetComponent<ACity>();
					if (city != null)
					{
						city.UpdateFrame();
					}
				}
			}

			foreach (KeyValuePair<string, AEntityState> kv in TileStates)
			{
				AEntityTile tile = TileObjects[kv.Key];
				if (tile != null)
				{
					AEntity.ApplyStateToObject(kv.Value, tile.gameObject);
					// The region's income follows the workers put back on the tile's slots
					tile.UpdateWorkerSlots(true, false);
				}
			}

			for (int i = 0; i < DeckObjects.Count; ++i)
			{
				ADeck deck = DeckObjects[i];
				deck.Current = DeckStates[i][0];
				deck.History = DeckStates[i][1];
				deck.Definition = DeckStates[i][2];
			}

			foreach (AGameAlert alert in Alerts)
			{
				AAlertManager.Instance.CurrentAlerts.Remove(alert);
				AAlertManager.Instance.ClearPendingAlert(alert, alert.PlayerNum);
			}
			if (Alerts.Count > 0 && AUIManager.Instance != null)
			{
				AUIManager.Instance.RefreshAlertPanel();
			}

			if (GameLogEventID >= 0)
			{
				AGame.Instance.GameResultLog.RemoveEntriesAtAndBeyond(GameLogEventID);
			}
		}

		public void Clear()
		{
			CaptureCommandType = CommandType.CT_None;
			CaptureCommandContext = null;
			PositionEntities.Clear();
			PositionLocations.Clear();
			GameDataObjects.Clear();
			GameDataStates.Clear();
			TileObjects.Clear();
			TileStates.Clear();
			LocationObjects.Clear();
			LocationStates.Clear();
			CreatedEntities.Clear();
			DestroyedEntityStates.Clear();
			DeckObjects.Clear();
			DeckStates.Clear();
			PlayerStates.Clear();
			Alerts.Clear();
			GameLogEventID = -1;
		}
	}
}
