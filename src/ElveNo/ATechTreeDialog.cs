using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The tech tree: the techs of each age.
	/// </summary>
	public class ATechTreeDialog : ADialogBase
	{
		/// <summary>
		/// Debug: grants a tech at once (the game counts as cheated), then the age panels refresh.
		/// </summary>
		public void ForceResearch(ACard techCard, bool showDialog)
		{
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			if (plr == null || techCard == null)
			{
				return;
			}
			AGame.Instance.SetIsCheating();
			plr.SetResearched(techCard.ID);
			foreach (AAgeTechPanel agePanel in GetComponentsInChildren<AAgeTechPanel>(true))
			{
				agePanel.Refresh();
			}
			if (showDialog)
			{
				AUIHelpers.OpenMessageDialog(string.Format(AStringTable.Instance.GetString("UI-Research-ForcedFormat"), techCard.GetCardTitle()));
			}
		}
	}
}
