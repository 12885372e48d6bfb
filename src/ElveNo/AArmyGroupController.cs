using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The army groups of an AI player (on the player object).
	/// </summary>
	public class AArmyGroupController : MonoBehaviour
	{
		protected List<AArmyGroup> Groups = new List<AArmyGroup>();
		protected int NextFreeGroupID = 1;

		public List<AArmyGroup> GetAllGroups()
		{
			return Groups;
		}

		public void Clear()
		{
			Groups.Clear();
		}

		public AArmyGroup GetGroupWithStackID(int stackID)
		{
			foreach (AArmyGroup group in Groups)
			{
				foreach (AArmyStack stack in group.Stacks)
				{
					if (stack.StackID == stackID)
					{
						return group;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The group with a stack at coord.
		/// </summary>
		public AArmyGroup FindGroup(ATileCoord coord)
		{
			foreach (AArmyGroup group in Groups)
			{
				foreach (AArmyStack stack in group.Stacks)
				{
					if (stack.TileCoord.Equals(coord))
					{
						return group;
					}
				}
			}
			return null;
		}

		public AArmyGroup CreateGroup(ATileCoord homeCoord, bool recheckGroup = false)
		{
			throw new NotImplementedException("unwritten: AArmyGroupController.CreateGroup");
		}

		public List<AArmyGroup> GetAllGroupsAssignedToFront(ADataViewFront front)
		{
			List<AArmyGroup> retval = new List<AArmyGroup>();
			foreach (AArmyGroup group in Groups)
			{
				if (group.Role != null && group.Role.FrontID == front.FrontID)
				{
					retval.Add(group);
				}
			}
			return retval;
		}

		public void OnUnitDestroyed(AEntityCharacter deadUnit)
		{
			throw new NotImplementedException("unwritten: AArmyGroupController.OnUnitDestroyed");
		}

		public List<string> ValidateEndOfTurnState()
		{
			throw new NotImplementedException("unwritten: AArmyGroupController.ValidateEndOfTurnState");
		}
	}
}
