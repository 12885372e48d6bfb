using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Helps choose what to build in a region.
	/// </summary>
	public class ABuildHelperDialog : ADialogBase
	{
		public void SetRegion(ACity city)
		{
			throw new NotImplementedException("unwritten: ABuildHelperDialog.SetRegion");
		}
	}
}
