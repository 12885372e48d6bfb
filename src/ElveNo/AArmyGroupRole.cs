using System;

namespace ElveNo
{
	/// <summary>
	/// The role of an army group: offense or behavior, and the front it serves.
	/// </summary>
	[Serializable]
	public class AArmyGroupRole
	{
		public AArmyGroupRoleType RoleType;
		public BehaviorType BehaviorType;
		public int FrontID = -1;
		public int MergePriority;

		// Operation the group is assigned to (-1: none); not saved
		[NonSerialized]
		public int OperationID = -1;

		public void SetFront(ADataViewFront front)
		{
			FrontID = front != null ? front.FrontID : -1;
		}

		public bool HasArrived()
		{
			throw new NotImplementedException("unwritten: AArmyGroupRole.HasArrived");
		}

		public string DebugRoleName()
		{
			if (RoleType == AArmyGroupRoleType.AGR_Behavior)
			{
				return string.Format("{0}:{1}", RoleType, BehaviorType);
			}
			return RoleType.ToString();
		}
	}
}
