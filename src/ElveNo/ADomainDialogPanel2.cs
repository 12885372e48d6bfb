using System;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The domain dialog: one domain's specializations and powers.
	/// </summary>
	public class ADomainDialogPanel2 : ADialogBase
	{
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI DetailText;

		[HideInInspector] public string ViewedDomain;

		/// <summary>
		/// Shows the domain: its name, the player's experience in it and its chosen
		/// specializations.
		/// </summary>
		public void ShowDomainSpec(string domain, bool resetView)
		{
			ViewedDomain = domain;
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			if (TitleText != null)
			{
				TitleText.text = AGame.Instance.GetGameDataDisplayName(domain);
			}
			if (DetailText != null && plr != null)
			{
				float xp = plr.GetComponent<AGameData>().GetFloatValue(domain);
				ADomainManager domains = plr.GetComponent<ADomainManager>();
				string chosen = "";
				if (domains != null)
				{
					foreach (string spec in domains.GetChosenDomainsByResource(domain))
					{
						chosen += AGame.Instance.GetDomainSpecializationDisplayName(spec) + "\n";
					}
				}
				DetailText.text = string.Format("{0:0}\n{1}", xp, chosen).Trim();
			}
		}

		public bool IsViewedDomain(string domain)
		{
			return ViewedDomain == domain;
		}
	}
}
