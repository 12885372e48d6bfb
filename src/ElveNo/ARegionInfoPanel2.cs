using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The info panel of the selected region (city): income, domains and status.
	/// </summary>
	public class ARegionInfoPanel2 : MonoBehaviour
	{
		// Seconds between the panel's own checks of the region under view
		public static float cRegionCheckInterval = 1.0f;

		public TextMeshProUGUI RegionNameText;
		public TextMeshProUGUI RegionStatusText;
		public GameObject ResourcesPanel;
		public GameObject ResourcesPanelContainer;
		public GameObject DomainXPPanel;
		public GameObject DomainXPPanelContainer;
		public GameObject ResourceEntryPrefab;

		[HideInInspector] public ACity CurrentRegion;

		protected Dictionary<string, GameObject> ResourceStatEntries = new Dictionary<string, GameObject>();
		protected float NextUpdateTime = 0f;

		/// <summary>
		/// Fills the panel from the region under view: its name, owner and population, and its
		/// income. With no region (none selected yet, or it was destroyed) the panel is emptied.
		/// </summary>
		public void Refresh(bool force)
		{
			if (!force && !gameObject.activeInHierarchy)
			{
				return;
			}
			ACity city = CurrentRegion;
			if (city == null || city.IsBeingDestroyed)
			{
				CurrentRegion = null;
				SetText(RegionNameText, "");
				SetText(RegionStatusText, "");
				ClearEntries();
				return;
			}
			SetText(RegionNameText, city.GetDisplayName());
			APlayer owner = AGame.Instance.GetPlayer(city.PlayerNum);
			string ownerName = (owner != null) ? owner.GetNationName(true) : "";
			AGameData gd = city.GetComponent<AGameData>();
			float population = (gd != null) ? gd.GetFloatValue(ACity.cPopulation) : 0f;
			SetText(RegionStatusText, string.Format("{0} - {1}: {2:0}", ownerName, AStringTable.Instance.GetString("UI-Population"), population));
			RefreshIncomePanelsHelper(ResourcesPanel, ResourcesPanelContainer, DomainXPPanel, DomainXPPanelContainer, city, ResourceEntryPrefab, ResourceStatEntries);
		}

		public void SetCurrentRegion(ACity city, bool refresh)
		{
			CurrentRegion = city;
			ResetNextUpdateTime();
			if (refresh)
			{
				Refresh(true);
			}
		}

		/// <summary>
		/// Per frame from the UI manager: once a second the region under view is checked and the
		/// panel refreshed; with none yet, the visualized player's first city is taken.
		/// </summary>
		public void DoUpdate()
		{
			if (Time.fixedTime < NextUpdateTime)
			{
				return;
			}
			NextUpdateTime = Time.fixedTime + cRegionCheckInterval;
			if (CurrentRegion == null && AGame.Instance != null)
			{
				APlayer plr = AGame.Instance.GetVisualizedPlayer();
				if (plr != null)
				{
					List<ACity> cities = plr.GetAllCities();
					if (cities.Count > 0)
					{
						CurrentRegion = cities[0];
					}
				}
			}
			Refresh(false);
		}

		public void ResetNextUpdateTime()
		{
			NextUpdateTime = 0f;
		}

		/// <summary>
		/// One entry per income resource of the city (name and amount per turn); domain experience
		/// goes to the domain panel, the rest to the resources panel. Each panel shows only when it
		/// has entries. resourceStatEntries keeps the entries by resource.
		/// </summary>
		public static void RefreshIncomePanelsHelper(GameObject resourcesPanel, GameObject resourcesPanelContainer, GameObject domainXPPanel, GameObject domainXPPanelContainer, ACity city, GameObject resourceEntryPrefab, Dictionary<string, GameObject> resourceStatEntries)
		{
			foreach (GameObject entry in resourceStatEntries.Values)
			{
				if (entry != null)
				{
					Destroy(entry);
				}
			}
			resourceStatEntries.Clear();
			Dictionary<string, float> totals = new Dictionary<string, float>();
			List<string> order = new List<string>();
			foreach (AResourceEntry res in city.GetCityIncome().Contents)
			{
				if (!totals.ContainsKey(res.ID))
				{
					totals[res.ID] = 0f;
					order.Add(res.ID);
				}
				totals[res.ID] += res.Count;
			}
			int resCount = 0;
			int domainCount = 0;
			foreach (string resID in order)
			{
				bool isDomain = resID.StartsWith(ADomainManager.cResDomainXPRoot);
				GameObject container = isDomain ? domainXPPanelContainer : resourcesPanelContainer;
				if (container == null || resourceEntryPrefab == null)
				{
					continue;
				}
				float val = totals[resID];
				string name = isDomain ? AGame.Instance.GetDomainXPDisplayName(resID.Remove(0, ADomainManager.cResDomainXPRoot.Length)) : AGame.Instance.GetGameDataDisplayName(resID);
				string text = string.Format("{0} {1}{2:0.#}", name, val > 0f ? "+" : "", val);
				GameObject entry = AUIHelpers.CreateUIPrefabFromObj(resourceEntryPrefab, container, isDomain ? domainCount : resCount, null, text);
				entry.name = resID;
				resourceStatEntries[resID] = entry;
				if (isDomain)
				{
					domainCount++;
				}
				else
				{
					resCount++;
				}
			}
			if (resourcesPanel != null)
			{
				resourcesPanel.SetActive(resCount > 0);
			}
			if (domainXPPanel != null)
			{
				domainXPPanel.SetActive(domainCount > 0);
			}
		}

		protected void ClearEntries()
		{
			foreach (GameObject entry in ResourceStatEntries.Values)
			{
				if (entry != null)
				{
					Destroy(entry);
				}
			}
			ResourceStatEntries.Clear();
		}

		protected static void SetText(TextMeshProUGUI text, string value)
		{
			if (text != null)
			{
				text.text = value;
			}
		}
	}
}
