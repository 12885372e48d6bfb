using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Shows a card (exploration, chaos or innovation event) and its choices to the player.
	/// </summary>
	public class ACardPlayDialog : ADialogBase
	{
		public void SetCard(ACard card, int forPlayerNum, AEntity triggeringEntity, CardPlayType cardPlayType, bool showChoices)
		{
			throw new NotImplementedException("unwritten: ACardPlayDialog.SetCard");
		}
	}
}
