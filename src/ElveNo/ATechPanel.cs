using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One tech of an age in the tech tree.
	/// </summary>
	public class ATechPanel : MonoBehaviour
	{
		public void InitializeForTech(AAgeTechPanel agePanel, APlayer player, ACard techCard)
		{
			throw new NotImplementedException("unwritten: ATechPanel.InitializeForTech");
		}

		public void Refresh()
		{
			throw new NotImplementedException("unwritten: ATechPanel.Refresh");
		}

		public bool IsResearched()
		{
			throw new NotImplementedException("unwritten: ATechPanel.IsResearched");
		}
	}
}
