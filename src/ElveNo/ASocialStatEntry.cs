/*
 * Holds scene references for one social fabric row, which the dialog that creates the row fills in
 * and toggles.
 */
using TMPro;
using UnityEngine;

namespace ElveNo
{
	public class ASocialStatEntry : MonoBehaviour
	{
		public GameObject StatIcon;
		public GameObject StatDisplayName;
		public GameObject StatDescriptionText;
		public GameObject StatValText;
		public GameObject StatFillMeter;
		public GameObject MaxMeterGlow;

		public GameObject ButtonPlus;
		public GameObject ButtonMinus;

		public GameObject TooltipPanel;

	}

}
