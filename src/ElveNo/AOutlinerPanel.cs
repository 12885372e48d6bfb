/*
 * Builds clickable lists of the visualized player's cities and units from one entry prefab, each
 * list in its own optional container. DoSetup arms the panel and fills it. After that, Refresh can
 * run any number of times, because it always destroys the entries it made before rebuilding. A
 * city click opens the city through the input handler on the workers tab, and a unit click selects
 * the unit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// The outliner: lists the player's cities and units.
	/// </summary>
	public class AOutlinerPanel : MonoBehaviour
	{
		public GameObject CityListContainer;
		public GameObject UnitListContainer;
		// An entry: a button with a text
		public GameObject EntryPrefab;

		/// <summary>
		/// Entries from both lists go here, which is how Refresh finds them to destroy.
		/// </summary>
		protected List<GameObject> Entries = new List<GameObject>();
		protected bool IsSetup = false;

		public void DoSetup()
		{
			IsSetup = true;
			Refresh();
		}

		/// <summary>
		/// One entry per city and per unit of the visualized player; a click selects it.
		/// </summary>
		public void Refresh()
		{
			foreach (GameObject entry in Entries)
			{
				Destroy(entry);
			}
			// Clearing comes before the guards, so a refresh before DoSetup or without a
			// visualized player leaves both lists empty rather than stale.
			Entries.Clear();
			if (!IsSetup || EntryPrefab == null || AGame.Instance == null)
			{
				return;
			}
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			if (plr == null)
			{
				return;
			}
			if (CityListContainer != null)
			{
				List<ACity> cities = plr.GetAllCities();
				for (int i = 0; i < cities.Count; i++)
				{
					ACity city = cities[i];
					GameObject entry = AddEntry(CityListContainer, i, city.GetDisplayName(), city.gameObject);
					Button button = entry.GetComponent<Button>();
					AEntityTile tile = city.GetComponent<AEntityTile>();
					// If the prefab has no Button or the city has no AEntityTile, the entry is
					// still listed but does nothing on click.
					if (button != null && tile != null)
					{
						button.onClick.AddListener(() => AInputHandler.Instance.DoCitySelection(tile, ACityPanelTabMode.CPTM_Workers));
					}
				}
			}
			if (UnitListContainer != null)
			{
				List<AEntityCharacter> units = plr.GetUnits();
				for (int i = 0; i < units.Count; i++)
				{
					AEntityCharacter unit = units[i];
					// A null unit is skipped but i still advances, so units [a, null, b] are added
					// with indices 0 and 2.
					if (unit == null)
					{
						continue;
					}
					GameObject entry = AddEntry(UnitListContainer, i, unit.GetDisplayName(), unit.gameObject);
					Button button = entry.GetComponent<Button>();
					ASelectable selectable = unit.GetComponent<ASelectable>();
					if (button != null && selectable != null)
					{
						button.onClick.AddListener(() => AInputHandler.Instance.SetSelection(selectable));
					}
				}
			}
		}

		// Shows or hides the outliner (with the main UI)
		public void Show(bool show)
		{
			gameObject.SetActive(show);
		}

		protected GameObject AddEntry(GameObject container, int index, string text, GameObject target)
		{
			GameObject entry = AUIHelpers.CreateUIPrefabFromObj(EntryPrefab, container, index, null, text);
			entry.name = target.name;
			Entries.Add(entry);
			return entry;
		}
	}
}
