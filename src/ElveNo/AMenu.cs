using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A pop-up list menu of entries; reports the chosen entry's payload through a delegate.
	/// </summary>
	public class AMenu : MonoBehaviour
	{
		public void Open(List<AMenuSelectEntry> entries, GameObject targetObj, float xPos, float yPos, float menuWidth, MenuSelectionDelegate selectionDelegate)
		{
			throw new NotImplementedException("unwritten: AMenu.Open");
		}

		public void Close()
		{
			throw new NotImplementedException("unwritten: AMenu.Close");
		}
	}
}
