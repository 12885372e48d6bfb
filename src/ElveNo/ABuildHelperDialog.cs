using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Helps choose what to build in a region.
	/// </summary>
	public class ABuildHelperDialog : ADialogBase
	{
		public TextMeshProUGUI TitleText;
		// One entry per building the region can build (a copy of the template with a text)
		public GameObject EntryPrefab;
		public GameObject EntryContainer;

		[HideInInspector] public ACity CurrentRegion;
		protected List<GameObject> Entries = new List<GameObject>();

		/// <summary>
		/// Lists what the owner can build in the region now, by name.
		/// </summary>
		public void SetRegion(ACity city)
		{
			CurrentRegion = city;
			foreach (GameObject entry in Entries)
			{
				Destroy(entry);
			}
			Entries.Clear();
			if (city == null)
			{
				return;
			}
			if (TitleText != null)
			{
				TitleText.text = city.GetDisplayName();
			}
			APlayer owner = AGame.Instance.GetPlayer(city.PlayerNum);
			AEntityTile tile = city.GetComponent<AEntityTile>();
			if (owner == null || tile == null || EntryPrefab == null || EntryContainer == null)
			{
				return;
			}
			List<AEntityInfoCollectionEntry> builds = owner.GetPossibleBuilds(ACity.cTagCityBuilding, false, tile.CurrentLoc, UpgradeFilterType.UFT_Building, ProductionFilter.PF_Buildings, false, false, false, false);
			for (int i = 0; i < builds.Count; i++)
			{
				if (builds[i].Divider || builds[i].EntityInfo == null)
				{
					continue;
				}
				string typeID = builds[i].EntityInfo.ID;
				GameObject entry = AUIHelpers.CreateUIPrefabFromObj(EntryPrefab, EntryContainer, i, null, AEntityInfoManager.Instance.GetEntityInfoDisplayName(typeID));
				entry.name = typeID;
				Entries.Add(entry);
			}
		}
	}
}
