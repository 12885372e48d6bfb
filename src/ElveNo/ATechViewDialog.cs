using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The detail view of one tech card.
	/// </summary>
	public class ATechViewDialog : ADialogBase
	{
		public GameObject TitleText;
		public GameObject DescriptionText;
		public GameObject CostText;

		protected ACard TechCard;

		/// <summary>
		/// Only techs open it (an age advance or a plain tech); other cards have their own dialog.
		/// </summary>
		public bool DoesOpenForTechCard(ACard techCard)
		{
			return techCard != null && techCard.IsSubtype(CardSubtype.CST_Tech);
		}

		public void SetTech(ACard techCard)
		{
			TechCard = techCard;
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			AUIHelpers.SetUIText(TitleText, techCard.GetCardTitle());
			AUIHelpers.SetUIText(DescriptionText, techCard.GetCombinedChoiceTooltip(null, "", plr, null, false));
			if (plr != null)
			{
				AUIHelpers.SetUIText(CostText, ATechManager.Instance.GetTechCostTooltip(techCard, plr));
			}
		}
	}
}
