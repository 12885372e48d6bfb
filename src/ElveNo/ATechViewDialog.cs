using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The detail view of one tech card.
	/// </summary>
	public class ATechViewDialog : ADialogBase
	{
		public bool DoesOpenForTechCard(ACard techCard)
		{
			throw new NotImplementedException("unwritten: ATechViewDialog.DoesOpenForTechCard");
		}

		public void SetTech(ACard techCard)
		{
			throw new NotImplementedException("unwritten: ATechViewDialog.SetTech");
		}
	}
}
