using System;
using System.Collections.Generic;

namespace ElveNo
{
	/// <summary>
	/// What an army group is doing: a task type and target coord, optionally split into subtasks.
	/// </summary>
	[Serializable]
	public class AArmyGroupTask
	{
		public AArmyGroupTaskType TaskType;
		public ATileCoord TargetCoord;
		// Distance from the target that counts as arrived
		public int Tolerance;
		public bool AllowSubtasks;
		public List<AArmyGroupSubtask> Subtasks = new List<AArmyGroupSubtask>();
		public List<string> Params = new List<string>();
	}
}
