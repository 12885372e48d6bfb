/*
 * Fills a dialog with one alert. The title is the string-table entry for "UI-Alert-" plus the
 * alert type plus "-Title", and the message is the alert's tooltip text.
 */
using System;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Shows a priority alert (an active crisis).
	/// </summary>
	public class APriorityAlertPanel : ADialogBase
	{
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI MessageText;

		[HideInInspector] public AGameAlert CurrentAlert;

		public void SetAlert(AGameAlert alert)
		{
			CurrentAlert = alert;
			if (TitleText != null)
			{
				TitleText.text = AStringTable.Instance.GetString("UI-Alert-" + alert.AlertType.ToString() + "-Title");
			}
			if (MessageText != null)
			{
				MessageText.text = alert.GetTooltipText();
			}
		}
	}
}
