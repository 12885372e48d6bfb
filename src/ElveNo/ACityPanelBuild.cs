using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The build tab of the city panel.
	/// </summary>
	public class ACityPanelBuild : MonoBehaviour
	{
		public void Setup(ACity city, ACityPanel cityPanel)
		{
			throw new NotImplementedException("unwritten: ACityPanelBuild.Setup");
		}

		public void Refresh()
		{
			throw new NotImplementedException("unwritten: ACityPanelBuild.Refresh");
		}

		public void OnTabExit()
		{
			throw new NotImplementedException("unwritten: ACityPanelBuild.OnTabExit");
		}

		public void RefreshProductionPickerPanel()
		{
			throw new NotImplementedException("unwritten: ACityPanelBuild.RefreshProductionPickerPanel");
		}

		public void OnUnlockStateChanged()
		{
			throw new NotImplementedException("unwritten: ACityPanelBuild.OnUnlockStateChanged");
		}
	}
}
