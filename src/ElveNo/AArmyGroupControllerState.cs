using System;
using System.Collections.Generic;

namespace ElveNo
{
	/// <summary>
	/// Save form of AArmyGroupController.
	/// </summary>
	[Serializable]
	public class AArmyGroupControllerState
	{
		public int PlayerNum;
		public int NextFreeGroupID;
		public List<AArmyGroup> Groups = new List<AArmyGroup>();
	}
}
