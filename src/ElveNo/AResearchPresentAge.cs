using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One age in the research dialog, with the panels of the future ages it can lead to.
	/// </summary>
	public class AResearchPresentAge : MonoBehaviour
	{
		public void InitializeToAge(AResearchDialog researchDialog, APlayer player, string ageID, bool isPastAge)
		{
			throw new NotImplementedException("unwritten: AResearchPresentAge.InitializeToAge");
		}

		public void SetForcedFutureAge(string ageID)
		{
			throw new NotImplementedException("unwritten: AResearchPresentAge.SetForcedFutureAge");
		}

		public void Refresh()
		{
			throw new NotImplementedException("unwritten: AResearchPresentAge.Refresh");
		}

		public GameObject AddFutureAgePanel(GameObject prefab, ACard ageAdvance, ACard currentAgeCard, bool canResearch, AAgeType ageType, ACard lockedInCrisisCard)
		{
			throw new NotImplementedException("unwritten: AResearchPresentAge.AddFutureAgePanel");
		}
	}
}
