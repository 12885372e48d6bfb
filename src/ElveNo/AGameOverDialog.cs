using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The victory or defeat dialog at the end of a game.
	/// </summary>
	public class AGameOverDialog : ADialogBase
	{
		public void Setup(string resultKey, bool isGenericEnd)
		{
			throw new NotImplementedException("unwritten: AGameOverDialog.Setup");
		}
	}
}
