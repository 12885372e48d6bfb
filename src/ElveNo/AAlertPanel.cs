using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The list of the visualized player's game alerts.
	/// </summary>
	public class AAlertPanel : MonoBehaviour
	{
		public void Refresh()
		{
			throw new NotImplementedException("unwritten: AAlertPanel.Refresh");
		}
	}
}
