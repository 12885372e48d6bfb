using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One row of worker entries in the city panel's workers tab. Holds at most MaxEntries entries
	/// (set on the row prefab: ACityPanelWorkers.cWorkableHexesRowTypeA or ...TypeB).
	/// </summary>
	public class ACityPanelWorkerRow : MonoBehaviour
	{
		public int MaxEntries = 6;

		/// <summary>
		/// Parent of the entries; the row itself when not set.
		/// </summary>
		public GameObject EntryContainer;

		protected List<GameObject> Entries = new List<GameObject>();

		public bool IsFull()
		{
			return Entries.Count >= MaxEntries;
		}

		/// <summary>
		/// Moves entry under the row. A null entry is ignored.
		/// </summary>
		public void AddEntry(GameObject entry)
		{
			if (entry == null)
			{
				return;
			}

			Transform parent = (EntryContainer != null) ? EntryContainer.transform : transform;
			entry.transform.SetParent(parent, false);
			Entries.Add(entry);
		}

		/// <summary>
		/// The row's entries; with deleteAfterDetach the row forgets them, so the caller can move
		/// them elsewhere before the row is destroyed.
		/// </summary>
		public List<GameObject> GetEntries(bool deleteAfterDetach)
		{
			List<GameObject> result = new List<GameObject>(Entries);
			if (deleteAfterDetach)
			{
				Entries.Clear();
			}
			return result;
		}
	}
}
