/*
 * Shows one age of the research dialog. InitializeToAge stores the dialog, player and age, sets
 * the title from the age card (or the raw ID), fills any AAgeTechPanel on the same object, and,
 * for an age not yet past, hands itself to the dialog to populate its future ages.
 * AddFutureAgePanel builds each such panel and records it. SetForcedFutureAge destroys the
 * recorded panels and populates them again. Refresh writes the age's progress count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One age in the research dialog, with the panels of the future ages it can lead to.
	/// </summary>
	public class AResearchPresentAge : MonoBehaviour
	{
		public GameObject AgeTitleText;
		// "researched / techs" of the age
		public GameObject ProgressText;
		public GameObject FutureAgesAnchor;

		protected AResearchDialog ResearchDialog;
		protected APlayer Player;
		protected string AgeID;
		protected bool IsPastAge;
		protected string ForcedFutureAge;
		/// <summary>
		/// Panels made by AddFutureAgePanel, kept so SetForcedFutureAge can destroy them before
		/// repopulating.
		/// </summary>
		protected List<GameObject> FutureAgePanels = new List<GameObject>();

		public void InitializeToAge(AResearchDialog researchDialog, APlayer player, string ageID, bool isPastAge)
		{
			ResearchDialog = researchDialog;
			Player = player;
			AgeID = ageID;
			IsPastAge = isPastAge;
			ACard ageCard = ADeckManager.Instance.FindCardAuto(ageID);
			AUIHelpers.SetUIText(AgeTitleText, ageCard != null ? ATechManager.Instance.GetAgeTitle(ageCard) : ageID);
			// The age's techs, when the panel shows them
			AAgeTechPanel techs = GetComponent<AAgeTechPanel>();
			if (techs != null)
			{
				techs.InitializeToAge(null, player, ageID);
			}
			if (!isPastAge && researchDialog != null)
			{
				// ForcedFutureAge is null here unless SetForcedFutureAge ran before
				// initialization.
				researchDialog.PopulateFutureAges(this, ForcedFutureAge);
			}
			Refresh();
		}

		public void SetForcedFutureAge(string ageID)
		{
			ForcedFutureAge = ageID;
			foreach (GameObject panel in FutureAgePanels)
			{
				if (panel != null)
				{
					Destroy(panel);
				}
			}
			// Emptied after destroying so the next repopulation starts from no panels and no
			// destroyed object is kept.
			FutureAgePanels.Clear();
			if (ResearchDialog != null && !IsPastAge)
			{
				ResearchDialog.PopulateFutureAges(this, ForcedFutureAge);
			}
		}

		public void Refresh()
		{
			// Before InitializeToAge has run, ProgressText is left as it is.
			if (Player == null || string.IsNullOrEmpty(AgeID))
			{
				return;
			}
			ACard baseTech = ATechManager.Instance.GetBaseTechFromAge(AgeID);
			if (baseTech == null)
			{
				return;
			}
			int researched = 0;
			int total = 0;
			foreach (ACard tech in ATechManager.Instance.GetAllTechsFromAge(baseTech, "", CardSubtype.CST_Tech))
			{
				// Age-advance and base techs are left out of both counts: an age of 8 techs, one
				// of them base and one advance, with 3 others completed, shows "3/6".
				if (tech.CardTags.HasTag(ATechManager.cCardTagAgeAdvance) || tech.CardTags.HasTag(APlayer.cCardTagAgeBaseTech))
				{
					continue;
				}
				total++;
				if (Player.HasCompletedTech(tech))
				{
					researched++;
				}
			}
			AUIHelpers.SetUIText(ProgressText, string.Format("{0}/{1}", researched, total));
		}

		public GameObject AddFutureAgePanel(GameObject prefab, ACard ageAdvance, ACard currentAgeCard, bool canResearch, AAgeType ageType, ACard lockedInCrisisCard)
		{
			if (prefab == null || ageAdvance == null)
			{
				return null;
			}
			Transform parent = (FutureAgesAnchor != null) ? FutureAgesAnchor.transform : transform;
			// Without an anchor, the panel goes under this object.
			GameObject panel = Instantiate(prefab, parent);
			panel.name = ageAdvance.ID;
			panel.SetActive(true);
			ACard ageTech = ATechManager.Instance.GetAgeTechFromAdvanceTech(ageAdvance);
			string title = (ageTech != null) ? ATechManager.Instance.GetAgeTitle(ageTech) : ageAdvance.ID;
			AUIHelpers.SetFirstChildTMPTextOrTextRecursively(panel.transform, title);
			ATechPanel techPanel = panel.GetComponent<ATechPanel>();
			if (techPanel != null)
			{
				techPanel.InitializeForTech(null, Player, ageAdvance);
			}
			// The advance is picked like any tech (a refusal tells what is missing); only a crisis
			// the age is locked into shuts the others out. canResearch tells the advance already
			// chosen for this age (ATechManager.ValidateTech).
			if (lockedInCrisisCard != null && lockedInCrisisCard.ID != ageAdvance.ID)
			{
				// The search includes inactive children, so a button hidden at this point is still
				// disabled.
				UnityEngine.UI.Button button = panel.GetComponentInChildren<UnityEngine.UI.Button>(true);
				if (button != null)
				{
					button.interactable = false;
				}
			}
			FutureAgePanels.Add(panel);
			return panel;
		}
	}
}
