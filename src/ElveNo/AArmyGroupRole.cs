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
			// The group this role belongs to has a stack within its front's radius (no front: not arrived)
			if (FrontID < 0 || AGame.Instance == null)
			{
				return false;
			}
			foreach (APlayer plr in AGame.Instance.Players)
			{
				AArmyGroupController agc = (plr != null) ? plr.GetComponent<AArmyGroupController>() : null;
				if (agc == null)
				{
					continue;
				}
				foreach (AArmyGroup group in agc.GetAllGroups())
				{
					if (group.Role != this)
					{
						continue;
					}
					APlayerAI ai = plr.GetComponent<APlayerAI>();
					APlayerAIDataView dataView = (ai != null) ? ai.GetDataView() : null;
					if (dataView == null)
					{
						return false;
					}
					foreach (ADataViewFront front in dataView.Fronts)
					{
						if (front != null && front.FrontID == FrontID)
						{
							return front.GetDistance(group) <= front.TileRadius;
						}
					}
					return false;
				}
			}
			return false;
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
