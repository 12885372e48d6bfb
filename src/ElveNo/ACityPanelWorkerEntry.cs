using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One worker type's entry in the city panel's workers tab, with its worker boxes.
	/// </summary>
	public class ACityPanelWorkerEntry : MonoBehaviour
	{
		public void Configure(string workerCode, List<AEntityTile> workableEntries, AWorkerFrameType frameType, ACity region, APlayer player, GameObject workersPanel)
		{
			throw new NotImplementedException("unwritten: ACityPanelWorkerEntry.Configure");
		}

		public void OnAdjustWorkerCount(int delta)
		{
			throw new NotImplementedException("unwritten: ACityPanelWorkerEntry.OnAdjustWorkerCount");
		}
	}
}
