using System;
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

		public static void ShowAgeAlert(GameObject ageResearchCompleteDialog, GameObject leadingAgeDialog, AGameAlert alert)
		{
			throw new NotImplementedException("unwritten: AAgeNotificationDialog.ShowAgeAlert");
		}
	}
}
