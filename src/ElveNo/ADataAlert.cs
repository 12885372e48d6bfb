using System;
using System.Collections.Generic;

namespace ElveNo
{
	/// <summary>
	/// Alerts the player when a game data value crosses fractions of MaxVal.
	/// </summary>
	[Serializable]
	public class ADataAlert
	{
		public string DataKey;
		public string MessageKey;
		public float MaxVal;
		// Fractions of MaxVal that trigger the alert
		public List<float> Thresholds = new List<float>();
		// One flag per threshold
		public List<bool> AlertsTriggered = new List<bool>();
		public float HighestFrac;

		/// <summary>
		/// One untriggered flag per threshold.
		/// </summary>
		public void Setup()
		{
			AlertsTriggered.Clear();
			for (int i = 0; i < Thresholds.Count; i++)
			{
				AlertsTriggered.Add(false);
			}
			HighestFrac = 0.0f;
		}

		/// <summary>
		/// Raises an alert for every threshold the value has newly reached (a popup for a human
		/// player); true once every threshold has been reached, so the data alert is done.
		/// </summary>
		public bool CheckAlert(APlayer player)
		{
			float val = player.GetComponent<AGameData>().GetFloatValue(DataKey);
			float frac = (MaxVal > 0.0f) ? val / MaxVal : 0.0f;
			if (frac > HighestFrac)
			{
				HighestFrac = frac;
			}
			while (AlertsTriggered.Count < Thresholds.Count)
			{
				AlertsTriggered.Add(false);
			}

			bool allTriggered = true;
			for (int i = 0; i < Thresholds.Count; i++)
			{
				if (AlertsTriggered[i])
				{
					continue;
				}
				if (frac < Thresholds[i])
				{
					allTriggered = false;
					continue;
				}
				AlertsTriggered[i] = true;
				if (player.PlayerType == APlayerType.PT_Human)
				{
					// Shown with the string "<MessageKey>-<threshold percent>": {0} the value, {1}
					// the threshold's value
					int percent = UnityEngine.Mathf.RoundToInt(Thresholds[i] * 100.0f);
					AGameAlert alert = AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Popup, AGameAlertType.GAT_DataAlert, player.PlayerNum);
					alert.TargetStringParam = string.Format("{0}|{1}|{2}", DataKey, percent, MessageKey);
					alert.TargetParam = UnityEngine.Mathf.RoundToInt(Thresholds[i] * MaxVal);
				}
			}
			return allTriggered;
		}
	}
}
