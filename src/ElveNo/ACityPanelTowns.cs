using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The towns tab of the city panel.
	/// </summary>
	public class ACityPanelTowns : MonoBehaviour
	{
		public void Setup(ACity city, ACityPanel cityPanel)
		{
			throw new NotImplementedException("unwritten: ACityPanelTowns.Setup");
		}

		public void Refresh()
		{
			throw new NotImplementedException("unwritten: ACityPanelTowns.Refresh");
		}

		public void OnTabExit()
		{
			throw new NotImplementedException("unwritten: ACityPanelTowns.OnTabExit");
		}
	}
}
