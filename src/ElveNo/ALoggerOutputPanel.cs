/*
 * Shows log entries as coloured text rows in a scrolling panel and removes each row after it has
 * been shown for a set time. AddLoggerEntry builds a row from EntryPrefab under TextContentsPanel,
 * sizes it to its text and records it in ActiveEntries. Update scans that list once per interval
 * and destroys expired rows. After any add or removal, ComputeViewportSize resizes the content
 * panel to the summed row heights. ForceRefresh can make the next scan run at once, or make it
 * expire every row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
namespace ElveNo
{
	public class ALoggerOutputPanel : MonoBehaviour
	{
		public List<ALogDisplayEntry> ActiveEntries = new List<ALogDisplayEntry>();
		/// <summary>
		/// Makes the first Update scan and size the viewport whatever NextUpdateScanTime holds.
		/// </summary>
		bool FirstUpdate = true;
		float ScanInterval = 1.0f; // One second should be fine, as all entries don't need to be scanned constantly.
		float NextUpdateScanTime;
		/// <summary>
		/// Seconds a row stays visible, counted in Time.fixedTime from its OriginTimestamp.
		/// </summary>
		float DisplayExpirationTime = 30.0f;
		float MaxEntryCount = 200;

		/// <summary>
		/// Reused buffer of expired rows; rows are gathered first and removed afterwards, because
		/// ActiveEntries cannot be changed while the foreach enumerates it.
		/// </summary>
		List<ALogDisplayEntry> TempRemoveList = new List<ALogDisplayEntry>();

		public GameObject TextContentsPanel;
		public GameObject EntryPrefab;

		public void Update()
		{
			float curTime = Time.fixedTime;
			if (FirstUpdate || curTime >= NextUpdateScanTime)
			{
				ALogger.LogSpamStatus("UPDATE LATEBEGIN ALoggerOutputPanel");
				if (FirstUpdate)
				{
					ComputeViewportSize();
					FirstUpdate = false;
				}
				NextUpdateScanTime = curTime + ScanInterval;
				//
				// Go over all active entries and remove those which are expired
				//
				TempRemoveList.Clear();
				foreach (ALogDisplayEntry curEntry in ActiveEntries)
				{
					// Example: a row added at fixedTime 10 is removed by the first scan at or
					// after fixedTime 40.
					float curExpiration = curEntry.OriginTimestamp + DisplayExpirationTime;
					if (curTime >= curExpiration)
					{
						TempRemoveList.Add(curEntry);
					}
				}
				if (TempRemoveList.Count > 0)
				{
					foreach (ALogDisplayEntry curRemoveEntry in TempRemoveList)
					{
						Destroy(curRemoveEntry.Display);
						ActiveEntries.Remove(curRemoveEntry);
					}
					ComputeViewportSize();
				}
				else
				{
					ALogger.LogSpamStatus("UPDATE END B ALoggerOutputPanel");
					// Nothing expired, so the viewport size is left as it was.
					return;
				}
				TempRemoveList.Clear();
				ALogger.LogSpamStatus("UPDATE END C ALoggerOutputPanel");
			}
		}


		public void AddLoggerEntry(ALoggerEntry logEntry)
		{
			ALogDisplayEntry newEntry = new ALogDisplayEntry();
			newEntry.OriginTimestamp = Time.fixedTime;
			newEntry.Entry = logEntry;
			GameObject newEntryDisplay = Instantiate(EntryPrefab, TextContentsPanel.transform);
			TextMeshProUGUI newEntryText = newEntryDisplay.GetComponent<TextMeshProUGUI>();
			newEntry.Display = newEntryDisplay;
			newEntryText.text = logEntry.DisplayText;
			Color newColor = Color.white;
			// Warnings are yellow, exceptions red and every other severity white.
			if (logEntry.Severity == LogSeverity.LS_Warning)
			{
				newColor = Color.yellow;
			}
			else if (logEntry.Severity == LogSeverity.LS_Exception)
			{
				newColor = Color.red;
			}
			newEntryText.color = newColor;
			// Rows are capped at 600 units wide; the preferred height is measured again at that
			// width, so long text gets the height of its wrapped lines.
			float maxWidth = 600.0f;
			Vector2 textSize = newEntryText.GetPreferredValues();
			if (textSize.x > maxWidth)
			{
				textSize.x = maxWidth;
				textSize.y = newEntryText.GetPreferredValues(maxWidth, 0.0f).y;
			}
			RectTransform myTransform = newEntryDisplay.GetComponent<RectTransform>();
			myTransform.sizeDelta = textSize;
			newEntryText.ForceMeshUpdate();
			ActiveEntries.Add(newEntry);
			ComputeViewportSize();
		}

		public void ComputeViewportSize()
		{
			float curTotalHeight = 0.0f;
			int numEntries = 0;
			foreach (ALogDisplayEntry curEntry in ActiveEntries)
			{
				float originalHeight = curEntry.Display.GetComponent<RectTransform>().sizeDelta.y;
				curTotalHeight += originalHeight;
				numEntries++;
				// The count is checked after the height is added, so summing stops once the count
				// passes MaxEntryCount and at most 201 row heights are included.
				if (numEntries > MaxEntryCount)
				{
					break;
				}
			}
			RectTransform ownTransform = TextContentsPanel.GetComponent<RectTransform>();
			float originalWidth = ownTransform.sizeDelta.x;
			Vector2 scaleVec = new Vector2(originalWidth, curTotalHeight);
			// Only the height changes; the panel keeps its current width.
			ownTransform.sizeDelta = scaleVec;
		}

		public void ForceRefresh(bool purgeExisting)
		{
			// Setting the scan time to now makes the next Update run an expiry scan.
			NextUpdateScanTime = Time.fixedTime;
			if (purgeExisting)
			{
				foreach(ALogDisplayEntry curEntry in ActiveEntries)
				{
					// With DisplayExpirationTime 30 the expiry becomes -970, which any
					// non-negative fixedTime passes, so that scan removes every current row.
					curEntry.OriginTimestamp = -1000.0f;
				}
			}
		}
	}
}
