using System;
using System.Text;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Announces a researched or leading age.
	/// </summary>
	public class AAgeNotificationDialog : ADialogBase
	{
		/// <summary>
		/// Middle part of the string keys of an age's rules: "{ageID}-NotificationRules-{index}".
		/// </summary>
		public static string cNotificationRules = "NotificationRules";

		// Most rule lines an age lists
		public static int cMaxNotificationRules = 8;

		public GameObject TitleText;
		public GameObject RulesText;

		/// <summary>
		/// Opens the dialog for the age of the alert's player (TargetParam holds its number): the
		/// researched-age one for the alert's own player, the leading-age one otherwise.
		/// </summary>
		public static void ShowAgeAlert(GameObject ageResearchCompleteDialog, GameObject leadingAgeDialog, AGameAlert alert)
		{
			APlayer source = AGame.Instance.GetPlayer(alert.SourcePlayerNum > 0 ? alert.SourcePlayerNum : alert.PlayerNum);
			if (source == null)
			{
				return;
			}
			bool ownAge = source.PlayerNum == alert.PlayerNum;
			GameObject dialogObj = ownAge ? ageResearchCompleteDialog : leadingAgeDialog;
			if (dialogObj == null)
			{
				return;
			}
			AAgeNotificationDialog dialog = dialogObj.GetComponent<AAgeNotificationDialog>();
			string ageID = source.GetAge();
			string ageBase = ATechManager.Instance.GetAgeBase(ageID);
			ACard ageCard = ADeckManager.Instance.FindCardAuto(ageID);
			string title = (ageCard != null) ? ATechManager.Instance.GetAgeTitle(ageCard) : ageID;
			if (!ownAge)
			{
				title = string.Format(AStringTable.Instance.GetString("UI-Age-LeadingFormat"), source.GetNationName(true), title);
			}
			StringBuilder rules = new StringBuilder();
			for (int i = 0; i < cMaxNotificationRules; i++)
			{
				string key = string.Format("{0}-{1}-{2}", ageBase, cNotificationRules, i);
				string rule = AStringTable.Instance.GetString(key);
				if (string.IsNullOrEmpty(rule) || rule == key)
				{
					break;
				}
				rules.AppendLine(rule);
			}
			if (dialog != null)
			{
				AUIHelpers.SetUIText(dialog.TitleText, title);
				AUIHelpers.SetUIText(dialog.RulesText, rules.ToString().TrimEnd());
				dialog.OpenDialog(null, 0f);
			}
		}
	}
}
