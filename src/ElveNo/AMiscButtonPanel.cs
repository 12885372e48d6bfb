using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The panel of miscellaneous main UI buttons.
	/// </summary>
	public class AMiscButtonPanel : MonoBehaviour
	{
		public void Setup()
		{
			throw new NotImplementedException("unwritten: AMiscButtonPanel.Setup");
		}
	}
}
