/*
 * Fills the city panel's build tab for one city. Setup stores the city and wires the rush button.
 * Refresh then writes the production queue text and shows the rush button only when the queue has
 * an item and the owner can rush production. It also rebuilds the picker buttons. Picker buttons
 * are kept in BuildOptions, so each rebuild, and leaving the tab, destroys the previous set first.
 * Clicks on the picker or rush buttons only send commands through the command manager; the panel
 * changes only when Refresh or OnUnlockStateChanged is called again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// The build tab of the city panel.
	/// </summary>
	public class ACityPanelBuild : MonoBehaviour
	{
		// The queue and its progress
		public GameObject QueueText;
		// Rushes the item at the front of the queue
		public GameObject RushButton;
		// Holds one button (ButtonPrefab) per thing the region can build
		public GameObject BuildOptionContainer;
		public GameObject BuildOptionPrefab;

		protected ACity City;
		protected ACityPanel CityPanel;
		protected List<GameObject> BuildOptions = new List<GameObject>();

		public void Setup(ACity city, ACityPanel cityPanel)
		{
			City = city;
			CityPanel = cityPanel;
			if (RushButton != null)
			{
				// Listeners are cleared before the new one is added, so calling Setup again for
				// another city doesn't leave the rush button firing twice.
				Button rush = RushButton.GetComponent<Button>();
				rush.onClick.RemoveAllListeners();
				rush.onClick.AddListener(OnRushButtonClicked);
			}
		}

		public void Refresh()
		{
			if (City == null)
			{
				return;
			}
			StringBuilder sb = new StringBuilder();
			AProductionQueue queue = City.PrimaryProductionQueue;
			// Null entries are skipped. Each other entry gives a line such as "Granary 12/40 (3)":
			// points so far and cost, both rounded to whole numbers, then the turns to build.
			for (int i = 0; i < queue.GetCount(); i++)
			{
				AEntityInfo ei = queue.GetQueuedItem(i);
				if (ei == null)
				{
					continue;
				}
				sb.AppendLine(string.Format("{0} {1:0}/{2:0} ({3})", ei.GetDisplayName(City.GetPlayer()), queue.GetProductionPoints(ei), queue.GetCost(ei, City), City.GetTurnsToBuild(ei)));
			}
			if (queue.IsEmpty())
			{
				sb.Append(AStringTable.Instance.GetString("UI-City-QueueEmpty"));
			}
			// TrimEnd drops the newline left by the last AppendLine.
			AUIHelpers.SetUIText(QueueText, sb.ToString().TrimEnd());
			if (RushButton != null)
			{
				string failureText;
				APlayer plr = City.GetPlayer();
				// failureText only fills the out parameter; when rushing is refused the button is
				// simply hidden.
				RushButton.SetActive(!queue.IsEmpty() && plr != null && plr.CanRush(PlayerRushType.PRT_Production, out failureText));
			}
			RefreshProductionPickerPanel();
		}

		public void OnTabExit()
		{
			ClearBuildOptions();
		}

		/// <summary>
		/// One button per building or unit the region can make; a click puts it at the front of
		/// the queue.
		/// </summary>
		public void RefreshProductionPickerPanel()
		{
			ClearBuildOptions();
			if (City == null || BuildOptionContainer == null || BuildOptionPrefab == null)
			{
				return;
			}
			APlayer plr = City.GetPlayer();
			if (plr == null)
			{
				return;
			}
			// Buildings and trainable units go into one list, buildings first, and that order
			// becomes the button order.
			List<AEntityInfoCollectionEntry> builds = plr.GetPossibleBuilds(ACity.cTagCityBuilding, false, City.GetLocation(), UpgradeFilterType.UFT_None, ProductionFilter.PF_None, false, false, false, false);
			builds.AddRange(plr.GetPossibleBuilds(ACity.cTagTrainableUnit, true, City.GetLocation(), UpgradeFilterType.UFT_None, ProductionFilter.PF_None, false, false, false, false));
			foreach (AEntityInfoCollectionEntry entry in builds)
			{
				// A building already in the queue gets no button; units get one even when already
				// queued.
				if (City.PrimaryProductionQueue.ContainsEntity(entry.EntityInfo.ID) && !entry.EntityInfo.HasTag(AEntityCharacter.cTagUnit))
				{
					continue;
				}
				GameObject option = Instantiate(BuildOptionPrefab, BuildOptionContainer.transform);
				option.name = entry.EntityInfo.ID;
				option.SetActive(true);
				AUIHelpers.SetFirstChildTMPTextOrTextRecursively(option.transform, entry.EntityInfo.GetDisplayName(plr));
				// The ID is copied into a local so each listener holds its own ID string.
				string entityID = entry.EntityInfo.ID;
				Button button = option.GetComponent<Button>();
				if (button != null)
				{
					button.onClick.AddListener(() => OnBuildOptionClicked(entityID));
				}
				BuildOptions.Add(option);
			}
		}

		public void OnUnlockStateChanged()
		{
			RefreshProductionPickerPanel();
		}

		public void OnBuildOptionClicked(string entityID)
		{
			ACommandManager.Instance.CommandSetProduction(City, entityID, 0);
		}

		public void OnRushButtonClicked()
		{
			// Rushing applies only to the front item; an empty queue gives null and no command is
			// sent.
			AEntityInfo front = City.PrimaryProductionQueue.GetQueuedItem(0);
			if (front != null)
			{
				ACommandManager.Instance.CommandRushProduction(front, City);
			}
		}

		protected void ClearBuildOptions()
		{
			// Null entries, which are objects already destroyed elsewhere, are skipped; the list
			// is emptied either way so stale references don't pile up.
			foreach (GameObject option in BuildOptions)
			{
				if (option != null)
				{
					Destroy(option);
				}
			}
			BuildOptions.Clear();
		}
	}
}
