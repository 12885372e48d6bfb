using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The list of the visualized player's game alerts.
	/// </summary>
	public class AAlertPanel : MonoBehaviour
	{
		// One entry per alert (a copy of the template, under the container; this object when none)
		public GameObject EntryPrefab;
		public Transform EntryContainer;

		protected List<GameObject> Entries = new List<GameObject>();

		// Alerts that came up while the panel was hidden (the other players' turns) show when it is back
		public void OnEnable()
		{
			Refresh();
		}

		/// <summary>
		/// Rebuilds the list from the current alerts of the player on screen, each entry showing
		/// the alert's tooltip text; a click on it does what the alert asks.
		/// </summary>
		public void Refresh()
		{
			foreach (GameObject entry in Entries)
			{
				if (entry != null)
				{
					Destroy(entry);
				}
			}
			Entries.Clear();
			if (EntryPrefab == null || AGame.Instance == null)
			{
				return;
			}
			Transform container = (EntryContainer != null) ? EntryContainer : transform;
			int playerNum = AGame.Instance.GetVisualizedPlayerNum();
			foreach (AGameAlert alert in AAlertManager.Instance.CurrentAlerts)
			{
				if (alert.PlayerNum != playerNum)
				{
					continue;
				}
				GameObject entry = Instantiate(EntryPrefab, container);
				entry.SetActive(true);
				TextMeshProUGUI text = entry.GetComponentInChildren<TextMeshProUGUI>(true);
				if (text != null)
				{
					text.text = alert.GetTooltipText();
				}
				// Its click does what the alert asks, as the alert's button
				AGameAlert shown = alert;
				UnityEngine.UI.Button button = entry.GetComponent<UnityEngine.UI.Button>();
				if (button != null)
				{
					button.onClick.AddListener(() => shown.DoTheThing(true));
				}
				Entries.Add(entry);
			}
		}
	}
}
