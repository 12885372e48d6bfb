using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The info panel of the selected tile or unit.
	/// </summary>
	public class ATileInfoPanel : MonoBehaviour
	{
		public void SetTile(ALocation loc)
		{
			throw new NotImplementedException("unwritten: ATileInfoPanel.SetTile");
		}

		public void SetUnit(AEntity unit)
		{
			throw new NotImplementedException("unwritten: ATileInfoPanel.SetUnit");
		}

		public void Refresh()
		{
			throw new NotImplementedException("unwritten: ATileInfoPanel.Refresh");
		}

		public void HideSubPanels()
		{
			throw new NotImplementedException("unwritten: ATileInfoPanel.HideSubPanels");
		}
	}
}
