using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// The domain dialog: one chosen specialization (a national spirit or a government) and its
	/// reward shop.
	/// </summary>
	public class ADomainDialogPanel2 : ADialogBase
	{
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI DetailText;
		// One entry per reward (a copy of the template with a text), under the container; its click buys it
		public GameObject RewardEntryPrefab;
		public GameObject RewardContainer;

		[HideInInspector] public string ViewedDomain;
		protected List<GameObject> RewardEntries = new List<GameObject>();

		/// <summary>
		/// Shows the specialization: its name, the player's experience in its domain, and the
		/// rewards of its reward deck with their costs, those bought marked.
		/// </summary>
		public void ShowDomainSpec(string domain, bool resetView)
		{
			ViewedDomain = domain;
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			if (TitleText != null)
			{
				TitleText.text = AGame.Instance.GetDomainSpecializationDisplayName(domain);
			}
			ADomainManager domains = (plr != null) ? plr.GetComponent<ADomainManager>() : null;
			if (domains == null)
			{
				return;
			}
			string resKey = domains.GetDomainResource(domain);
			if (DetailText != null)
			{
				DetailText.text = string.Format("{0} {1:0}", AGame.Instance.GetGameDataDisplayName(resKey), plr.GetComponent<AGameData>().GetFloatValue(resKey));
			}
			foreach (GameObject entry in RewardEntries)
			{
				Destroy(entry);
			}
			RewardEntries.Clear();
			if (RewardEntryPrefab == null || RewardContainer == null || domains.GetRewardDeck(domain) == null)
			{
				return;
			}
			foreach (ACard reward in domains.GetAllRewards(domain))
			{
				// Layer 0 is the automatic card, played when the specialization is chosen
				if (reward.Layer < 1)
				{
					continue;
				}
				AResourceEntry cost = domains.GetSpecializationRewardCost(reward);
				string text = reward.GetCardTitle();
				if (cost != null)
				{
					text += string.Format(" ({0:0} {1})", cost.Count, AGame.Instance.GetGameDataDisplayName(cost.ID));
				}
				if (domains.IsRewardClaimed(reward, plr.PlayerNum))
				{
					text += " " + AStringTable.Instance.GetString("UI-DomainReward-Owned");
				}
				GameObject obj = AUIHelpers.CreateUIPrefabFromObj(RewardEntryPrefab, RewardContainer, RewardEntries.Count, null, text);
				obj.name = reward.ID;
				ACard card = reward;
				obj.GetComponent<Button>().onClick.AddListener(() => PurchaseReward(card));
				RewardEntries.Add(obj);
			}
		}

		/// <summary>
		/// Buys the reward for its cost and plays it; one already bought, or one that can't be
		/// paid, is refused with a message.
		/// </summary>
		public void PurchaseReward(ACard reward)
		{
			ACommandManager.Instance.CommandDomainSpecializationReward(ViewedDomain, reward);
			AGame.Instance.ExecuteCommands();
			ShowDomainSpec(ViewedDomain, false);
			AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshAll);
		}

		public bool IsViewedDomain(string domain)
		{
			return ViewedDomain == domain;
		}
	}
}
