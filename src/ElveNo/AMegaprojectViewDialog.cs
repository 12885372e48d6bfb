using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The megaproject dialog and its stage launch animation.
	/// </summary>
	public class AMegaprojectViewDialog : ADialogBase
	{
		public void ShowLaunchAnim(StageLaunchAnimState animState)
		{
			throw new NotImplementedException("unwritten: AMegaprojectViewDialog.ShowLaunchAnim");
		}
	}
}
