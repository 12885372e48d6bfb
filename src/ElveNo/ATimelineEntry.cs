/*
 * One age entry in the timeline. SetAgeTech stores the age card and its optional advance card,
 * fills the title and image, and greys the image when the advance cannot be played. It also writes
 * any crisis status in red, copies the advance's choice tooltip to the button, and clears the
 * selection frame. SetWarning shows the warning icon with a tooltip; the next SetAgeTech hides it
 * again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/** @ingroup UITimeline
		@brief A item in the UI timeline which holds an Age data object */
	public class ATimelineEntry : MonoBehaviour
	{
		public GameObject TitleText;
		public GameObject AgeImage;
		public GameObject ButtonObj;
		public GameObject SelectedFrame;
		public ACard AgeTech;

		public ACard AgeAdvance;
		public GameObject StatusText;
		public GameObject SpecialStatusText;

		public GameObject WarningIcon;
		public GameObject BorderGlow;

		private string AgeBase;

		public void SetAgeTech(ACard techCard, ACard advanceTech)
		{
			AgeTech = techCard;
			AgeAdvance = advanceTech;
			AgeBase = ATechManager.Instance.GetAgeBase(techCard);

			string ageTitle = ATechManager.Instance.GetAgeTitle(AgeTech);
			TitleText.GetComponent<TextMeshProUGUI>().text = ageTitle;

			Sprite ageIcon = ATechManager.Instance.GetAgeImage(techCard);
			AgeImage.GetComponent<Image>().sprite = ageIcon;

			WarningIcon.SetActive(false);
			// With a null advance, as used for the past and present entries, the result stays
			// CPR_CanPlay and the image stays white.
			CanPlayResult canPlay = CanPlayResult.CPR_CanPlay;
			if (advanceTech != null)
			{
				canPlay = advanceTech.CanPlay(null, true);
			}

			if (canPlay == CanPlayResult.CPR_CanPlay)
			{
				AgeImage.GetComponent<Image>().color = Color.white;
			}
			else
			{
				AgeImage.GetComponent<Image>().color = Color.grey;
			}

			if(ATechManager.Instance.IsCrisisAgeTech(techCard))
			{
				TextMeshProUGUI statusText = StatusText.GetComponent<TextMeshProUGUI>();
				string crisiAgesname = ACrisisManager.Instance.GetCrisisStatus(techCard);
				// An empty or null status leaves the status text as it was.
				if(!string.IsNullOrEmpty(crisiAgesname))
				{
					statusText.text = crisiAgesname;
					statusText.color = Color.red;
				}
			}

			if(advanceTech != null)
			{
				string tooltip = advanceTech.GetChoiceTooltip(0);
				ButtonObj.GetComponent<ATooltip>().RawText = tooltip;
			}
			// Every entry starts unselected; ATimelineDialogPanel.Refresh then selects the one
			// matching the player's chosen advance.
			SetSelected(false);
		}

		public void SetSelected(bool v)
		{
			SelectedFrame.SetActive(v);
		}

		public void SetWarning(string warningTooltip)
		{
			WarningIcon.SetActive(true);
            WarningIcon.GetComponent<ATooltip>().RawText = warningTooltip;
		}
	}
}
