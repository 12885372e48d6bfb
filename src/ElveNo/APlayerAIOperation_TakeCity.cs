using System;
using System.Collections.Generic;

namespace ElveNo
{
	/// <summary>
	/// AI operation: take a city with an assigned army, reinforced by others.
	/// </summary>
	[Serializable]
	public class APlayerAIOperation_TakeCity : APlayerAIOperationBase
	{
		public enum OpState
		{
			OS_Staging,
			OS_Attacking,
			OS_Done
		}

		public int OperationID;
		public int PlayerID;
		public OpState CurrentState;
		public int TargetFront;
		public int StagingLocation;
		public int AssignedArmy;
		public List<int> ReinforcingArmies = new List<int>();
		public int FightCommitTurns;
	}
}
