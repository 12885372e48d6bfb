using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Dialog listing the game result log for one player.
	/// </summary>
	public class AGameLog : ADialogBase
	{
		public int ViewingPlayerNum = -1;

		// One entry per log line (a copy of the template with a text), under the container
		public GameObject EntryPrefab;
		public GameObject EntryContainer;

		protected Dictionary<int, GameObject> EntriesByEventID = new Dictionary<int, GameObject>();

		public void SetPlayer(int playerNum)
		{
			ViewingPlayerNum = playerNum;
			Refresh();
		}

		/// <summary>
		/// The game's result log as the viewing player may see it: turn, event and its details.
		/// </summary>
		public void Refresh()
		{
			foreach (GameObject entry in EntriesByEventID.Values)
			{
				Destroy(entry);
			}
			EntriesByEventID.Clear();
			if (EntryPrefab == null || EntryContainer == null || AGame.Instance == null)
			{
				return;
			}
			int index = 0;
			foreach (AGameResultLogEntry logEntry in AGame.Instance.GameResultLog.LogEntries)
			{
				if (logEntry.VisiblePlayers != -1 && logEntry.VisiblePlayers != ViewingPlayerNum && logEntry.PlayerNum != ViewingPlayerNum)
				{
					continue;
				}
				// The entry type's line from the string table: {0} the turn, {1}-{3} the payloads, {4} and {5} the player's and the target's nations
				APlayer plr = AGame.Instance.GetPlayer(logEntry.PlayerNum);
				APlayer target = AGame.Instance.GetPlayer(logEntry.TargetPlayer);
				string text = string.Format(AStringTable.Instance.GetString("UI-GameLog-" + logEntry.EntryType), logEntry.Turn, logEntry.Payload1, logEntry.Payload2, logEntry.Payload3, (plr != null) ? plr.GetNationName(true) : "", (target != null) ? target.GetNationName(true) : "");
				GameObject entry = AUIHelpers.CreateUIPrefabFromObj(EntryPrefab, EntryContainer, index++, null, text);
				entry.name = "Event" + logEntry.EventID;
				EntriesByEventID[logEntry.EventID] = entry;
			}
		}

		// An undone event's line goes
		public void RemoveEntryByEventID(int eventID)
		{
			GameObject entry;
			if (EntriesByEventID.TryGetValue(eventID, out entry))
			{
				EntriesByEventID.Remove(eventID);
				Destroy(entry);
			}
		}
	}
}
