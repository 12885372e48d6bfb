using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The panel listing the units at the selected location, with split selection and unit actions.
	/// </summary>
	public class AArmyPanel : MonoBehaviour
	{
		public void SetLocation(ALocation loc, bool resetArmySelection)
		{
			throw new NotImplementedException("unwritten: AArmyPanel.SetLocation");
		}

		public bool GetArmySplitSelectStatus(AEntity e)
		{
			throw new NotImplementedException("unwritten: AArmyPanel.GetArmySplitSelectStatus");
		}

		public void Refresh()
		{
			throw new NotImplementedException("unwritten: AArmyPanel.Refresh");
		}

		public void DoUpdate()
		{
			throw new NotImplementedException("unwritten: AArmyPanel.DoUpdate");
		}

		public void SetLocked(bool locked)
		{
			throw new NotImplementedException("unwritten: AArmyPanel.SetLocked");
		}

		public void SetActionsSingleUnit(List<string> actionNames, GameObject actionTarget)
		{
			throw new NotImplementedException("unwritten: AArmyPanel.SetActionsSingleUnit");
		}
	}
}
