using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The diplomacy view of one player.
	/// </summary>
	public class APlayerViewDialog : ADialogBase
	{
		public void ShowPlayer(int playerNum)
		{
			throw new NotImplementedException("unwritten: APlayerViewDialog.ShowPlayer");
		}

		public void Refresh()
		{
			throw new NotImplementedException("unwritten: APlayerViewDialog.Refresh");
		}
	}
}
