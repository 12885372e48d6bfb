using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
	/// <summary>
	/// Holds references to the widgets of one unit card; it has no logic, so every field is
	/// expected to be assigned in the scene or prefab.
	/// </summary>
	public class AArmyUnitCard : MonoBehaviour
	{
        public GameObject Portrait;
		public GameObject TransportPortrait;		// Air Transport Slot
		public GameObject TransportPortraitFrame;	// Air Transport Frame
		public GameObject MovePointsText;			// For Ground Units, swap Move Points based on Terrain
		public GameObject ArmySplitToggle;
		public GameObject HealthMeter;
		public GameObject OrgMeter;
		public GameObject LeaderPortrait;
		public GameObject PromotionIcon;
		public GameObject UnitButton;
	}	// Class
}	// Namespace
