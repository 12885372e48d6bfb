using System;
using System.Collections.Generic;

namespace ElveNo
{
	/// <summary>
	/// A group of AI stacks that act together under one role and task.
	/// </summary>
	[Serializable]
	public class AArmyGroup
	{
		// Units with this tag are never put into a group
		public static string cArmyGroupIgnoreUnit = "ArmyGroupIgnoreUnit";

		public int ID;
		public AArmyGroupRole Role = new AArmyGroupRole();
		public AArmyGroupTask CurrentTask;
		public ATileCoord HomeCoord;
		public List<AArmyStack> Stacks = new List<AArmyStack>();
		public int DelayTurns;
		public int NumTurnsWaitingForReinforcements;
		public int NumTurnsWaitingFrontReassignment;
		public bool RecheckGroup;
		public bool DebugFirstTaskUpdate;

		public void AddStack(AArmyStack stack)
		{
			if (!Stacks.Contains(stack))
			{
				Stacks.Add(stack);
			}
		}

		public bool IsEntityInAnyStack(AEntity entity)
		{
			AEntityCharacter character = entity as AEntityCharacter;
			if (character == null)
			{
				return false;
			}
			foreach (AArmyStack stack in Stacks)
			{
				if (stack.ContainsUnit(character))
				{
					return true;
				}
			}
			return false;
		}

		public float GetCombatPower()
		{
			float total = 0.0f;
			foreach (AArmyStack stack in Stacks)
			{
				total += stack.GetCombatPower();
			}
			return total;
		}

		/// <summary>
		/// What the group adds to the AI's preparation for a war: its combat power when it is an
		/// offense group; groups on a behaviour (settlers, explorers...) add nothing.
		/// </summary>
		public float GetWarPreparationPower(int againstPlayer)
		{
			if (Role == null || Role.RoleType != AArmyGroupRoleType.AGR_Offense)
			{
				return 0.0f;
			}
			return GetCombatPower();
		}
	}
}
