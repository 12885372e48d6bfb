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

		public void Capture(AArmyGroupControllerState state)
		{
			state.NextFreeGroupID = NextFreeGroupID;
			state.Groups = new List<AArmyGroup>(Groups);
		}

		public void Apply(AArmyGroupControllerState state)
		{
			NextFreeGroupID = state.NextFreeGroupID;
			Groups = state.Groups != null ? new List<AArmyGroup>(state.Groups) : new List<AArmyGroup>();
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

		/// <summary>
		/// A new, empty group based at homeCoord. With recheckGroup, the group takes in the
		/// player's units standing at its home at the AI's next turn (see RecheckGroups).
		/// </summary>
		public AArmyGroup CreateGroup(ATileCoord homeCoord, bool recheckGroup = false)
		{
			AArmyGroup group = new AArmyGroup();
			group.ID = NextFreeGroupID++;
			group.HomeCoord = homeCoord;
			group.RecheckGroup = recheckGroup;
			Groups.Add(group);
			return group;
		}

		/// <summary>
		/// Groups flagged for a recheck take in the player's units at their home that no group
		/// holds yet, as one new stack (a fresh group waits a turn before acting).
		/// </summary>
		public void RecheckGroups(APlayer plr)
		{
			List<AEntityCharacter> units = new List<AEntityCharacter>();
			foreach (AArmyGroup group in Groups)
			{
				if (!group.RecheckGroup)
				{
					continue;
				}
				group.RecheckGroup = false;
				units.Clear();
				foreach (AEntityCharacter unit in plr.GetUnits())
				{
					if (unit == null || unit.CurrentLoc == null || !unit.CurrentLoc.TileCoord.Equals(group.HomeCoord))
					{
						continue;
					}
					if (unit.HasTag(AArmyGroup.cArmyGroupIgnoreUnit, false) || IsUnitInAnyGroup(unit))
					{
						continue;
					}
					units.Add(unit);
				}
				if (units.Count > 0 && FindStack(group.HomeCoord) == null)
				{
					group.AddStack(new AArmyStack(group.HomeCoord, AGame.Instance.ClaimNextFreeStackID(), false));
				}
			}
		}

		protected bool IsUnitInAnyGroup(AEntityCharacter unit)
		{
			foreach (AArmyGroup group in Groups)
			{
				if (group.IsEntityInAnyStack(unit))
				{
					return true;
				}
			}
			return false;
		}

		protected AArmyStack FindStack(ATileCoord coord)
		{
			foreach (AArmyGroup group in Groups)
			{
				foreach (AArmyStack stack in group.Stacks)
				{
					if (stack.TileCoord.Equals(coord))
					{
						return stack;
					}
				}
			}
			return null;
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

		/// <summary>
		/// Stacks left without units once deadUnit is gone are dropped, and groups left without
		/// stacks (and not waiting for units) with them.
		/// </summary>
		public void OnUnitDestroyed(AEntityCharacter deadUnit)
		{
			List<AEntityCharacter> units = new List<AEntityCharacter>();
			foreach (AArmyGroup group in Groups)
			{
				group.Stacks.RemoveAll(stack =>
				{
					if (!stack.ContainsUnit(deadUnit))
					{
						return false;
					}
					units.Clear();
					stack.GetUnits(units);
					units.Remove(deadUnit);
					if (units.Count > 0)
					{
						return false;
					}
					stack.HasBeenRemoved = true;
					return true;
				});
			}
			Groups.RemoveAll(group => group.Stacks.Count == 0 && !group.RecheckGroup);
		}

		/// <summary>
		/// Problems in the groups at the end of the AI's turn: a stack in two groups, or a unit in
		/// two stacks.
		/// </summary>
		public List<string> ValidateEndOfTurnState()
		{
			List<string> problems = new List<string>();
			Dictionary<int, int> stackGroups = new Dictionary<int, int>();
			Dictionary<AEntityCharacter, int> unitStacks = new Dictionary<AEntityCharacter, int>();
			List<AEntityCharacter> units = new List<AEntityCharacter>();
			foreach (AArmyGroup group in Groups)
			{
				foreach (AArmyStack stack in group.Stacks)
				{
					int otherGroup;
					if (stackGroups.TryGetValue(stack.StackID, out otherGroup))
					{
						problems.Add(string.Format("Stack {0} is in groups {1} and {2}", stack.StackID, otherGroup, group.ID));
						continue;
					}
					stackGroups[stack.StackID] = group.ID;
					units.Clear();
					stack.GetUnits(units);
					foreach (AEntityCharacter unit in units)
					{
						int otherStack;
						if (unit != null && unitStacks.TryGetValue(unit, out otherStack) && otherStack != stack.StackID)
						{
							problems.Add(string.Format("Unit {0} is in stacks {1} and {2}", unit.GetUniqueID(), otherStack, stack.StackID));
						}
						else if (unit != null)
						{
							unitStacks[unit] = stack.StackID;
						}
					}
				}
			}
			return problems;
		}
	}
}
