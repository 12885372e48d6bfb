using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The infopedia.
	/// </summary>
	public class AInfopediaDialog : ADialogBase
	{
		public void SetContent(string contentCode, bool addToHistory)
		{
			throw new NotImplementedException("unwritten: AInfopediaDialog.SetContent");
		}
	}
}
