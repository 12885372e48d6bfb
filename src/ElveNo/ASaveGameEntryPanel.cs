using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One save slot's entry in the save/load dialog.
	/// </summary>
	public class ASaveGameEntryPanel : MonoBehaviour
	{
		public void Initialize(ASaveLoadDialogPanel parentPanel, ASaveGameInfo saveInfo, int slotIndex)
		{
			throw new NotImplementedException("unwritten: ASaveGameEntryPanel.Initialize");
		}
	}
}
