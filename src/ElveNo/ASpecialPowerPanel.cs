/*
 * Shows charging progress for the visualized player's special power and lets the player fire it
 * once charged. Refresh resolves the power through SetupPower and expects a single resource cost.
 * From the stored and projected amounts of that resource it derives the meter fill, an estimated
 * turns-to-charge, the charge text and the Fire button. Firing hands the power ID to targeting
 * mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

namespace ElveNo
{
	public class ASpecialPowerPanel : MonoBehaviour
	{

		public static string cSpecialPowerOverlay = "SpecialPowerOverlay";

		protected string PowerID;
		protected ACulturePower PowerInfo;

		public GameObject ChargingText;
		public GameObject ChargingMeter;
		public GameObject ChargeTimePanel;
		public GameObject ChargeTimeValue;
		public GameObject FireButton;
		public GameObject FiringOverlay;

		public void Refresh()
		{
			APlayer player = AGame.Instance.GetVisualizedPlayer();
			// When the player has no valid special power, the panel is left as it was.
			if (!SetupPower(player))
				return;

			var costs = PowerInfo.GetCosts(player);
			if (costs.Count != 1)
			{
				ALogger.LogWarning(string.Format("Unexpected costs for power {0}, count={1}", PowerID, costs.Count));
				return;
			}

			string resType = costs[0].ID;
			float goal = costs[0].Count;

			AGameData playerGameData = player.GetComponent<AGameData>();
			float stored = playerGameData.GetFloatValue(resType);
			// Example: goal 100, stored 40, projected 15 per turn. Then balanced is 0.4, remain is
			// 60 and turns is 4, so the panel shows 4 and the charge text gets 40.
			float balanced = stored / goal;


			float projectedGold = player.GetProjectedResource(resType);

			if (balanced > 1.0f)
				balanced = 1.0f;

			float remain = goal - stored;
			if (remain < 0)
				remain = 0;


			ChargingMeter.GetComponent<Image>().fillAmount = balanced;
			
			if (remain == 0)
			{
				ChargeTimePanel.SetActive(false);
			}
			else
			{
				ChargeTimePanel.SetActive(true);
				// 100 stands for no projected income. It, and any larger estimate, is capped at 99
				// for display.
				float turns = 100;
				if (projectedGold != 0)
					turns = remain / projectedGold;
				if (turns >= 99)
					turns = 99;
				int forText = Mathf.CeilToInt(turns);
				ChargeTimeValue.GetComponent<TextMeshProUGUI>().text = forText.ToString();
			}
			string formatString = string.Format("Game-Misc-PowerChargeText-{0}", PowerID);
			string displayString = AStringTable.Instance.GetString(formatString);
			ChargingText.GetComponent<TextMeshProUGUI>().text = string.Format(displayString, balanced * 100);


			if (balanced >= 1.0f)
			{
				UnityAction fireAction = delegate {
					OnFireButtonClicked();
				};
				Button butn = FireButton.GetComponent<Button>();
				// Clearing first keeps repeated Refresh calls from stacking fire handlers.
				butn.onClick.RemoveAllListeners();
				butn.onClick.AddListener(fireAction);
				FireButton.SetActive(true);
			}
			else
			{
				FireButton.SetActive(false);
			}

			string selectedPower = player.GetSelectedCulturePower();
			bool showOverlay = false;
			// The overlay shows only when the selected culture power sets the overlay parameter.
			if (!string.IsNullOrEmpty(selectedPower))
			{
				var powMgr = player.GetComponent<ACulturePowerManager>();
				var power = powMgr.GetCulturePower(selectedPower);
				showOverlay = power.ParamHelper.GetBoolParam(cSpecialPowerOverlay);
			}
			FiringOverlay.SetActive(showOverlay);
		}

		public bool SetupPower(APlayer plr)
		{
			// Cleared first so that a failed setup leaves no stale power behind.
			PowerInfo = null;

			PowerID = plr.GetSpecialPower();
			if (string.IsNullOrEmpty(PowerID))
			{
				return false;
			}

			var powerMgr = plr.GetComponent<ACulturePowerManager>();
			PowerInfo = powerMgr.GetCulturePower(PowerID);
			if (PowerInfo == null)
			{
				ALogger.LogWarning(string.Format("{0}::{1} - power ID {2} is not a valid culture power", "ASpecialPowerPanel", "Setup", PowerID));
				return false;
			}

			return true;
		}

		public void OnFireButtonClicked()
		{
			AUIManager.Instance.EnterPowerTargetingMode(PowerID);
		}
	}
}
