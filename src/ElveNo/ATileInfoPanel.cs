using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The info panel of the selected tile or unit.
	/// </summary>
	public class ATileInfoPanel : MonoBehaviour
	{
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI DetailText;
		// The parts only some selections use (a unit's or a tile's extra details)
		public List<GameObject> SubPanels = new List<GameObject>();

		[HideInInspector] public ALocation CurrentTile;
		[HideInInspector] public AEntity CurrentUnit;

		public void SetTile(ALocation loc)
		{
			CurrentTile = loc;
			CurrentUnit = null;
			Refresh();
		}

		public void SetUnit(AEntity unit)
		{
			CurrentUnit = unit;
			CurrentTile = (unit != null) ? unit.CurrentLoc : null;
			Refresh();
		}

		/// <summary>
		/// The unit's name, owner and strength; or the tile's terrain, owner region and what stands
		/// on it.
		/// </summary>
		public void Refresh()
		{
			string title = "";
			string detail = "";
			if (CurrentUnit != null)
			{
				title = CurrentUnit.GetDisplayName();
				APlayer owner = AGame.Instance.GetPlayer(CurrentUnit.PlayerNum);
				detail = (owner != null) ? owner.GetNationName(true) : "";
			}
			else if (CurrentTile != null)
			{
				title = CurrentTile.GetNameInEvent();
				List<string> names = new List<string>();
				foreach (AEntity e in CurrentTile.Entities)
				{
					if (e != null)
					{
						names.Add(e.GetDisplayName());
					}
				}
				detail = string.Join("\n", names);
			}
			if (TitleText != null)
			{
				TitleText.text = title;
			}
			if (DetailText != null)
			{
				DetailText.text = detail;
			}
		}

		public void HideSubPanels()
		{
			foreach (GameObject panel in SubPanels)
			{
				if (panel != null)
				{
					panel.SetActive(false);
				}
			}
		}
	}
}
