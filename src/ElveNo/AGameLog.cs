using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Dialog listing the game result log for one player.
	/// </summary>
	public class AGameLog : ADialogBase
	{
		public int ViewingPlayerNum = -1;

		public void SetPlayer(int playerNum)
		{
			ViewingPlayerNum = playerNum;
		}

		public void RemoveEntryByEventID(int eventID)
		{
			throw new NotImplementedException("unwritten: AGameLog.RemoveEntryByEventID");
		}
	}
}
