/*
 * Configures one culture power button for the visualized player. Setup looks up the power and then
 * fills the label, cooldown timer and radial overlay, reminder icons, cost icon and count,
 * tooltip, source icon and power icon. Finally it makes the button non-interactable when the power
 * is locked, unaffordable or on cooldown, and reports the same decision through shouldDisable.
 * Power keeps the looked-up power for RefreshReminder and the source icon step. If the power is
 * not found, Setup logs a warning and returns early with shouldDisable false.
 */
namespace ElveNo
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;

	public class ADirectPowerButton : MonoBehaviour
	{
		public GameObject PowerButton;
		public GameObject PowerIcon;

		public GameObject TimerContainer;
		public GameObject TimerText;

		public GameObject CostResourceIcon;
		public GameObject CostText;

		public GameObject LabelText;

		public GameObject CooldownOverlay;

		public GameObject SourceIcon;

		// Culture Power Reference
		protected ACulturePower Power;

		public void Setup(string powerID, out bool shouldDisable)
		{
			shouldDisable = false;

			APlayer visPlr = AGame.Instance.GetVisualizedPlayer();

			ACulturePowerManager cpManager = visPlr.GetComponent<ACulturePowerManager>();
			ACulturePower cp = cpManager.GetCulturePower(powerID);

			Power = cp;
			if( cp == null )
			{
				ALogger.LogWarning("Cannot find power " + powerID + "!");
				return;
			}
			LabelText.GetComponent<TextMeshProUGUI>().text = cp.GetDisplayName();

			bool isOnCooldown = false;
			bool notEnoughResources = false;
			bool isLocked = false;

			// Check cooldown
			int cooldownTime;

			// A false result means the power is cooling down; cooldownTime holds the remaining
			// value shown in TimerText.
			if (!visPlr.CheckPowerCooldown(cp, out cooldownTime))
			{
				TimerContainer.SetActive(true);
				TimerText.GetComponent<TextMeshProUGUI>().text = cooldownTime.ToString();
				isOnCooldown = true;

				CooldownOverlay.SetActive(true);

				// The remaining fraction is clamped to 0.1–0.9 and then inverted. With 2 of 10
				// remaining, 0.2 gives a fill of 0.8; with 10 of 10, 1.0 is clamped to 0.9 and
				// gives a fill of 0.1.
				float fillPct = ((float)cooldownTime / (float)cp.Cooldown);

				if (fillPct < 0.1f) { fillPct = 0.1f; }
				if (fillPct > 0.9f) { fillPct = 0.9f; }

				CooldownOverlay.GetComponent<Image>().fillAmount = 1 - fillPct; // Invert because we want it to grow
			}
			else
			{
				TimerContainer.SetActive(false);
				CooldownOverlay.SetActive(false);
			}

			// Verify the player can use the power at all
			if (!visPlr.CanUseCulturePower(cp))
			{
				isLocked = true;
			}

			// RefreshReminder reads APlayerReminderClickable without a null check, so it must stay
			// inside this check.
			var playerRem = PowerButton.GetComponent<APlayerReminderClickable>();
			if (playerRem != null)
            {
				playerRem.RemID = Power.ID;
				playerRem.ReminderType = PlayerReminderType.PRT_DirectPower;
				RefreshReminder();
			}

			// Check costs
			List<AResourceEntry> costs;
			cpManager.GetCostsForCulturePower(powerID, visPlr, out costs);

			if (costs == null || costs.Count == 0)
			{
				if (CostResourceIcon != null) { CostResourceIcon.SetActive(false); }
				if (CostText != null) { CostText.SetActive(false); }
			}
			else
			{
				if (CostResourceIcon != null) { CostResourceIcon.SetActive(true); }
				if (CostText != null) { CostText.SetActive(true); }

				// Only the first cost is displayed; extra costs only produce a warning.
				if (costs.Count > 1)
				{
					ALogger.LogWarning(string.Format("Power {0} has {1} costs, display can only show 1!", powerID, costs.Count));
				}

				// Just grab 1 for now
				AResourceEntry costEntry = costs[0];

				if (!visPlr.CanPay(costEntry))
				{
					notEnoughResources = true;
				}

				// Red marks an unaffordable cost and is applied to both the count text and the
				// resource icon.
				Color resIconColor = Color.white;

				if (CostText != null)
				{
					TextMeshProUGUI costText = CostText.GetComponent<TextMeshProUGUI>();

					costText.text = costEntry.Count.ToString();

					if (notEnoughResources)
					{
						resIconColor = Color.red;
					}

					costText.color = resIconColor;
				}

				if (CostResourceIcon != null)
				{
					Image resIcon = CostResourceIcon.GetComponent<Image>();
					Sprite iconSprite = AGame.LoadIcon(costEntry.ID);

					resIcon.sprite = iconSprite;
					resIcon.color = resIconColor;
				}

			}

			// The tooltip text is built by ACulturePowerPicker for the visualized player and this
			// power.
			ATooltip tt = PowerButton.GetComponent<ATooltip>();

			{// Generate Tooltip
				StringBuilder sb = new StringBuilder();

				bool bHideCost;
				bool bHideCooldown;
				ACulturePowerPicker.GetPowerButtonTooltip(sb, visPlr, cp, null, out bHideCost, out bHideCooldown);

				tt.RawText = sb.ToString();
			}


            // Set the Icon for the source, if applicable
            if (SourceIcon != null)
            {
	            Image sourceIconImg = SourceIcon.GetComponent<Image>();

				Sprite sourceIconSpr;
				string sourceTooltip;
				// The source icon is shown only when the power reports source info; otherwise it
				// is hidden.
				if (Power.GetSourceInfo(out sourceIconSpr, out sourceTooltip))
	            {
		            SourceIcon.SetActive(true);

		            sourceIconImg.sprite = sourceIconSpr;
		            SourceIcon.GetComponent<ATooltip>().RawText = sourceTooltip;
	            }
	            else
	            {
		            SourceIcon.SetActive(false);
	            }
            }

			// Set the Icon
			Sprite icon = cpManager.GetIconForPower(powerID);
			PowerIcon.GetComponent<Image>().sprite = icon;

			// The overlay reuses the power's icon, so the radial fill shows that same icon
			// growing.
			if (isOnCooldown)
			{
				CooldownOverlay.GetComponent<Image>().sprite = icon;
			}

			// Check the reasons to disable
			if (notEnoughResources || isLocked)
			{
				shouldDisable = true;
			}
			else if (isOnCooldown)
			{
				shouldDisable = true;
			}

			PowerButton.GetComponent<Button>().interactable = !shouldDisable;
		}

		protected void RefreshReminder()
		{
			APlayer player = AGame.Instance.GetVisualizedPlayer();

			// The reminder status is keyed by type and power ID. None hides the panel; Set and
			// Activated each show one icon after both icons are cleared; any other status shows
			// the panel with neither icon.
			string reminderKey = player.GetReminderKey(PlayerReminderType.PRT_DirectPower, Power.ID);

			PlayerReminderStatus reminderStatus = player.GetReminderStatus(reminderKey);

			APlayerReminderClickable autoSetter = PowerButton.GetComponent<APlayerReminderClickable>();

			if (reminderStatus == PlayerReminderStatus.PRS_None)
			{
				autoSetter.ReminderContainerPanel.SetActive(false);
			}
			else
			{
				autoSetter.ReminderContainerPanel.SetActive(true);
				autoSetter.IconSet.SetActive(false);
				autoSetter.IconActivated.SetActive(false);

				if (reminderStatus == PlayerReminderStatus.PRS_Set)
				{
					autoSetter.IconSet.SetActive(true);
				}
				else if (reminderStatus == PlayerReminderStatus.PRS_Activated)
				{
					autoSetter.IconActivated.SetActive(true);

				}
			}

		}

	}
}
