/*
 * Writes the towns tab: Refresh turns each non-null town of the city into a line of name,
 * specialization display name and level, or shows the no-towns text when the city has none; the
 * tab keeps no objects, so leaving it needs no cleanup.
 */
using System;
using System.Text;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The towns tab of the city panel.
	/// </summary>
	public class ACityPanelTowns : MonoBehaviour
	{
		// One line per town of the region: name, specialization and level
		public GameObject TownListText;

		protected ACity City;
		protected ACityPanel CityPanel;

		public void Setup(ACity city, ACityPanel cityPanel)
		{
			City = city;
			CityPanel = cityPanel;
		}

		public void Refresh()
		{
			if (City == null)
			{
				return;
			}
			StringBuilder sb = new StringBuilder();
			foreach (ATown town in City.GetTowns())
			{
				if (town == null)
				{
					continue;
				}
				string townName = town.GetComponent<AGameData>().GetStringValue(AEntity.cEntityName);
				sb.AppendLine(string.Format("{0} {1} {2}", townName, AGame.Instance.GetEntityTypeDisplayName(town.GetTownSpecialization()), town.GetSpecializationLevel()));
			}
			// The check uses the list's count, so a list holding only nulls shows an empty text
			// rather than the no-towns message.
			if (City.GetTowns().Count == 0)
			{
				sb.Append(AStringTable.Instance.GetString("UI-City-NoTowns"));
			}
			AUIHelpers.SetUIText(TownListText, sb.ToString().TrimEnd());
		}

		public void OnTabExit()
		{
		}
	}
}
