using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The info panel of the selected region (city): income, domains and status.
	/// </summary>
	public class ARegionInfoPanel2 : MonoBehaviour
	{
		public void Refresh(bool force)
		{
			throw new NotImplementedException("unwritten: ARegionInfoPanel2.Refresh");
		}

		public void SetCurrentRegion(ACity city, bool refresh)
		{
			throw new NotImplementedException("unwritten: ARegionInfoPanel2.SetCurrentRegion");
		}

		public void DoUpdate()
		{
			throw new NotImplementedException("unwritten: ARegionInfoPanel2.DoUpdate");
		}

		public void ResetNextUpdateTime()
		{
			throw new NotImplementedException("unwritten: ARegionInfoPanel2.ResetNextUpdateTime");
		}

		public static void RefreshIncomePanelsHelper(GameObject resourcesPanel, GameObject resourcesPanelContainer, GameObject domainXPPanel, GameObject domainXPPanelContainer, ACity city, GameObject resourceEntryPrefab, Dictionary<string, GameObject> resourceStatEntries)
		{
			throw new NotImplementedException("unwritten: ARegionInfoPanel2.RefreshIncomePanelsHelper");
		}
	}
}
