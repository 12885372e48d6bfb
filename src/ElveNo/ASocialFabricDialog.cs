/*
 * Lets the viewed player spend banked wildcard points across social fabric meters before
 * committing them. OpenDialog wires the buttons, reads the point bank, clears pending spends and
 * rebuilds one ASocialStatEntry row per meter type, then calls Refresh. Each plus or minus click
 * goes through OnStatAdjustButtonClicked, which moves a point between PointsToSpend and the
 * PointsSpent map and redraws every row. Nothing reaches the game until Accept sends PointsSpent
 * as a command. Cancel and Close only close the dialog, dropping the pending map.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System.Text;

namespace ElveNo
{
	public class ASocialFabricDialog : ADialogBase
	{
		public GameObject CancelButton;
		public GameObject AcceptButton;
		public GameObject TitleTextObj;
		public GameObject PointsTextObj;
		public GameObject HelpTextObj;

		public GameObject StatPanel;
		public GameObject StatPanelPrefab;

		public GameObject CloseButton;

		/// <summary>
		/// Pending points per meter key, where a missing key means zero, as GetPointsSpent shows.
		/// The map is cleared on every open.
		/// </summary>
		protected Dictionary<string, int> PointsSpent = new Dictionary<string, int>();

		/// <summary>
		/// Points left in the bank for this session. It starts from the player's stored wildcard
		/// total, goes down on plus clicks and back up on minus clicks.
		/// </summary>
		protected int PointsToSpend;

		protected APlayer ViewedPlayer;

		protected Dictionary<string, GameObject> StatPanelEntries = new Dictionary<string, GameObject>();

		public override bool OpenDialog(GameObject target, float visualDelay = 0f)
		{
			bool retVal = base.OpenDialog(target, visualDelay);
			string cantString;

			// Listeners are removed first because the dialog object is reused; without this each
			// open would add another handler and one click would fire several times.
			CancelButton.GetComponent<Button>().onClick.RemoveAllListeners();
			CancelButton.GetComponent<Button>().onClick.AddListener(delegate {
				OnCancelButtonPressed();
			});

			cantString = AStringTable.Instance.GetString("UI-SocialFabricPanel-Cancel");

			AcceptButton.GetComponent<Button>().onClick.RemoveAllListeners();
			AcceptButton.GetComponent<Button>().onClick.AddListener(delegate {
				OnAcceptButtonPressed();
			});

			cantString = AStringTable.Instance.GetString("UI-SocialFabricPanel-Accept");
			// Hidden until Refresh finds at least one meter with pending points.
			AcceptButton.SetActive(false);

			CloseButton.GetComponent<Button>().onClick.RemoveAllListeners();
			CloseButton.GetComponent<Button>().onClick.AddListener(delegate {
				OnCancelButtonPressed();
			});

			string titleString = AStringTable.Instance.GetString("UI-SocialFabricPanel-Title");
			TitleTextObj.GetComponent<TextMeshProUGUI>().text = titleString;

			APlayer player = target.GetComponent<APlayer>();
			ViewedPlayer = player;
			AGameData gamedata = player.GetComponent<AGameData>();
			PointsToSpend = gamedata.GetFloatValueAsInt(APlayer.cResSocialFabricWildcardPoints, 0);
			PointsSpent.Clear();

			// Rows from a previous open are destroyed and rebuilt so they match the current
			// player's meter list and carry fresh click handlers.
			foreach (string key in StatPanelEntries.Keys)
			{
				Destroy(StatPanelEntries[key]);
			}
			StatPanelEntries.Clear();
			List<string> socialStats = player.GetSocialFabricMeterTypes();
			foreach (string key in socialStats)
			{
				CreateStatEntry(key);
			}

			HelpTextObj.GetComponent<TextMeshProUGUI>().text = AStringTable.Instance.GetString("UI-SocialFabricPanel-HelpText");

			// Refresh indexes StatPanelEntries directly by meter key, so it must run only after
			// every key from GetSocialFabricMeterTypes has a row.
			Refresh();

			return retVal;
		}

		public void Refresh()
		{
			APlayer player = ViewedPlayer;
			List<string> socialStats = player.GetSocialFabricMeterTypes();

			bool showAcceptButton = false;
			AGameData gamedata = player.GetComponent<AGameData>();

			foreach (string key in socialStats)
			{
				ASocialStatEntry entry = StatPanelEntries[key].GetComponent<ASocialStatEntry>();

				// begin with "lock" panel and work up
				entry.ButtonMinus.SetActive(false);
				entry.ButtonPlus.SetActive(false);

				// Example: a stored value of 6.7 with 2 pending gives curStat 8. With a max of 10
				// the text reads "8 / 10" and the meter fills to 0.8.
				int stateSpent = GetPointsSpent(key);
				// figure out how many points we currently have
				int curStat = Mathf.FloorToInt(player.GetSocialFabricValue(key, false)) + stateSpent;
				// how many the most we can have
				int maxStat = player.GetGameValueInt(APlayer.cGameValueSocialFabricMaxValue, false);

				// can we increment?
				if ((PointsToSpend > 0)
						&& (curStat < maxStat))
				{
					entry.ButtonPlus.SetActive(true);
				}

				// Any meter with pending points enables its own minus button and, through
				// showAcceptButton, the shared Accept button.
				if (stateSpent > 0)
				{
					entry.ButtonMinus.SetActive(true);
					showAcceptButton = true;
				}

				string displayString = string.Format("{0} / {1}", curStat, maxStat);
				entry.StatValText.GetComponent<TextMeshProUGUI>().text = displayString;

				TextMeshProUGUI descriptionText = entry.StatDescriptionText.GetComponent<TextMeshProUGUI>();
				string descriptionString = player.GetSocialFabricMeterEffectText(key, curStat);
				descriptionText.text = descriptionString;

				Image imageFillMeter = entry.StatFillMeter.GetComponent<Image>();
				float fillPct = (float)curStat / (float)maxStat;
				imageFillMeter.fillAmount = fillPct;

				bool showMaxMeter = false;
				if (curStat == maxStat)
				{
					showMaxMeter = true;
				}
				entry.MaxMeterGlow.SetActive(showMaxMeter);
			}

			if (showAcceptButton)
			{
				AcceptButton.SetActive(true);
			}
			else
			{
				AcceptButton.SetActive(false);
			}

			// fill in points banked
			string pointString = string.Format(AStringTable.Instance.GetString("UI-SocialFabricPanel-PointsFormat"), PointsToSpend);
			var pointText = PointsTextObj.GetComponent<TextMeshProUGUI>();
			pointText.text = pointString;
			// Grey text marks an empty bank; every plus button is already hidden in that case.
			if (PointsToSpend <= 0)
			{
				pointText.color = Color.grey;
			}
			else
			{
				pointText.color = Color.white;
			}
		}

		protected int GetPointsSpent(string statKey)
		{
			if (PointsSpent.ContainsKey(statKey))
			{
				return PointsSpent[statKey];
			}

			return 0;
		}

		/// <summary>
		/// Builds a three-line tooltip: the localized per-stat text after replacement strings, the
		/// floored current value against the max, and the effect text computed from the unfloored
		/// stored value. Pending points are not included.
		/// </summary>
		public static string GetTooltipText(string statKey, APlayer forPlayer)
		{
			string statFormatString = string.Format("UI-SocialFabricPanel-StatFormat-{0}", statKey);
			string displayString = AStringTable.Instance.GetString(statFormatString);

			string fullString = AGame.Instance.ApplyReplacementStrings(displayString, null);
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(fullString);

			float rawStatValue = forPlayer.GetSocialFabricValue(statKey);
			int maxStatValue = forPlayer.GetGameValueInt(APlayer.cGameValueSocialFabricMaxValue, false);

			string curStatString = AStringTable.Instance.GetString("UI-SocialFabricPanel-CurrentPoints");
			sb.AppendLine(string.Format(curStatString, Mathf.FloorToInt(rawStatValue), maxStatValue));
			string effectString = forPlayer.GetSocialFabricMeterEffectText(statKey, rawStatValue);
			sb.AppendLine(effectString);
			return sb.ToString();
		}

		/// <summary>
		/// Registers the row under its key first so Refresh can find it. The click lambdas capture
		/// statKey and send +1 or -1 for this meter. The button states set here are overwritten by
		/// the Refresh that OpenDialog runs afterwards.
		/// </summary>
		protected void CreateStatEntry(string statKey)
		{
			var newStat = Instantiate(StatPanelPrefab, StatPanel.transform);
			StatPanelEntries.Add(statKey, newStat);
			ASocialStatEntry entry = newStat.GetComponent<ASocialStatEntry>();

			string tooltipText = GetTooltipText(statKey, ViewedPlayer);

			entry.StatIcon.GetComponent<Image>().sprite = AGame.LoadIcon(AGame.cGameDataResourcePrefix + statKey);
			entry.TooltipPanel.GetComponent<ATooltip>().RawText = tooltipText;

			string displayName = AGame.Instance.GetSocialFabricDisplayName(statKey);
			entry.StatDisplayName.GetComponent<TextMeshProUGUI>().text = displayName;

			entry.ButtonPlus.GetComponent<Button>().onClick.AddListener(delegate {
				OnStatAdjustButtonClicked(statKey, 1);
			});
			entry.ButtonMinus.GetComponent<Button>().onClick.AddListener(delegate {
				OnStatAdjustButtonClicked(statKey, -1);
			});

			entry.ButtonMinus.SetActive(false);
			entry.ButtonPlus.SetActive(true);
		}

		/// <summary>
		/// Creates the key on first use and clamps the result at zero with a warning, so the
		/// pending map never holds a negative count.
		/// </summary>
		protected void AdjustPendingPoints(string statKey, int deltaVal)
		{
			if (!PointsSpent.ContainsKey(statKey))
			{
				PointsSpent.Add(statKey, 0);
			}

			int newVal = PointsSpent[statKey] + deltaVal;
			if (newVal < 0)
			{
				ALogger.LogWarning(string.Format("Adjusted points in {0} is {1}!", statKey, newVal));
				newVal = 0;
			}
			PointsSpent[statKey] = newVal;
		}

		public void OnCancelButtonPressed()
		{
			CloseDialog();
		}

		public void OnAcceptButtonPressed()
		{
			ACommandManager.Instance.CommandSocialFabricPoints(PointsSpent);
			CloseDialog();
		}

		public void OnStatAdjustButtonClicked(string statKey, int deltaVal)
		{
			// Clicks are ignored unless the viewed player is the one being visualized, so another
			// player's sheet cannot be changed.
			if (ViewedPlayer.PlayerNum != AGame.Instance.GetVisualizedPlayerNum())
				return;

			if (deltaVal > 0)
			{
				APlayer player = ViewedPlayer;
				int curStat = Mathf.FloorToInt(player.GetSocialFabricValue(statKey)) + GetPointsSpent(statKey);
				int maxStat = player.GetGameValueInt(APlayer.cGameValueSocialFabricMaxValue, false);

				// can't just check 'if CanPay(key)' - this is a conditional payment
				if ((PointsToSpend >= deltaVal)
						&& (curStat + deltaVal <= maxStat))
				{
					// Example: bank 3, curStat 9, max 10, delta 1. The check 9 + 1 <= 10 passes,
					// so the bank drops to 2 and pending rises by 1; at curStat 10 the click
					// changes nothing.
					PointsToSpend -= deltaVal;
					AdjustPendingPoints(statKey, deltaVal);
				}
			}
			else
			{
				// Refund path: with 2 pending and delta -1 the bank gains 1 and pending becomes 1.
				// With 0 pending, delta is clamped to 0, so nothing changes.
				int pointsSpent = GetPointsSpent(statKey);
				if (pointsSpent + deltaVal < 0)
				{
					deltaVal = pointsSpent;
				}
				PointsToSpend -= deltaVal;
				AdjustPendingPoints(statKey, deltaVal);
			}

			
			// The sound and the redraw run even when the click changed nothing.
			ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXBasicButton);

			Refresh();
		}


	}

}
