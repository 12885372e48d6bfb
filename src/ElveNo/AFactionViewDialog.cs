using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The faction view of the visualized player.
	/// </summary>
	public class AFactionViewDialog : ADialogBase
	{
		public void Refresh()
		{
			throw new NotImplementedException("unwritten: AFactionViewDialog.Refresh");
		}
	}
}
