using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Shows a priority alert (an active crisis).
	/// </summary>
	public class APriorityAlertPanel : ADialogBase
	{
		public void SetAlert(AGameAlert alert)
		{
			throw new NotImplementedException("unwritten: APriorityAlertPanel.SetAlert");
		}
	}
}
