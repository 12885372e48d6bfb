using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The tech tree: the techs of each age.
	/// </summary>
	public class ATechTreeDialog : ADialogBase
	{
		public void ForceResearch(ACard techCard, bool showDialog)
		{
			throw new NotImplementedException("unwritten: ATechTreeDialog.ForceResearch");
		}
	}
}
