using System;

namespace ElveNo
{
	/// <summary>
	/// Part of an army group task for one stack: the stack's coord and its target, as coord hashes.
	/// </summary>
	[Serializable]
	public class AArmyGroupSubtask
	{
		public int SubtaskStackCoordHash;
		public int SubtaskTargetCoordHash;
	}
}
