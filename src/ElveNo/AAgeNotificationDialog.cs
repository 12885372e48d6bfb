using System;
using System.Collections.Generic;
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
			ACard ageCard = ADeckManager.Instance.FindCardAuto(ageID);
			string title = (ageCard != null) ? ATechManager.Instance.GetAgeTitle(ageCard) : ageID;
			if (!ownAge)
			{
				title = string.Format(AStringTable.Instance.GetString("UI-Age-LeadingFormat"), source.GetNationName(true), title);
			}
			List<string> ruleIcons = new List<string>();
			List<string> rules = new List<string>();
			if (ageCard != null)
			{
				ATechManager.Instance.GetAgeRuleInfo(ageCard, ruleIcons, rules);
			}
			if (dialog != null)
			{
				AUIHelpers.SetUIText(dialog.TitleText, title);
				AUIHelpers.SetUIText(dialog.RulesText, string.Join(Environment.NewLine, rules));
				dialog.OpenDialog(null, 0f);
			}
		}
	}
}
