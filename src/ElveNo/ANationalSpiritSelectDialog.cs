using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Chooses a national spirit or a government.
	/// </summary>
	public class ANationalSpiritSelectDialog : ADialogBase
	{
		public void ShowBrowser(bool isGovernment, int requiredAge, int currentTier)
		{
			throw new NotImplementedException("unwritten: ANationalSpiritSelectDialog.ShowBrowser");
		}
	}
}
