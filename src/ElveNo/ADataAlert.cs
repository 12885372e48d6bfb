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

		public bool CheckAlert(APlayer player)
		{
			throw new NotImplementedException("unwritten: ADataAlert.CheckAlert");
		}
	}
}
