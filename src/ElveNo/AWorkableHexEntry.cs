/*
 * Shows and edits the workers of one group of tiles that share a worker code in a city. Setup
 * stores the code, tiles and city, wires the add, remove and lock buttons and the click panel to
 * this entry, builds the work-effect overlays from the first tile, then calls Refresh. Refresh
 * recounts workers, capacity and blocked slots over all tiles, then redraws the count text, worker
 * boxes, title, hex icon, output overlays, alert icon and lock state. Worker changes go out as
 * commands through ACommandManager, while the lock is set on the city directly.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 618

namespace ElveNo
{
	public class AWorkableHexEntry : MonoBehaviour
	{
		public GameObject HexIcon;
		public GameObject HexIconOverlay;
		public GameObject AddWorkerButton;
		public GameObject RemoveWorkerButton;
		public GameObject WorkersAllocatedText;
		public GameObject LockButton;
		public GameObject HexTitleText;
		public GameObject WorkerBoxPanel;
		public GameObject WorkerBoxPanelFrame;
		public string WorkerBoxPrefab;

		public GameObject WorkEffectPanel;
		public GameObject OutputPanel;
		public string OutputBoxPrefab;

		public bool ShowOutput;

		public GameObject DataOverlayPrefab;
		public GameObject AlertIcon;

		public AUILayoutHelper WorkerBoxLayoutHelper = new AUILayoutHelper();
		/// <summary>
		/// Refilled by every RefreshOutput with the summed output of the overlays that show a
		/// positive amount.
		/// </summary>
		public AResourceManifest TotalOutput = new AResourceManifest();

		// data
		private List<GameObject> WorkerBoxes = new List<GameObject>();
		private List<GameObject> OutputDisplays = new List<GameObject>();
		private List<GameObject> EffectDisplays = new List<GameObject>();

		private bool mInit = false; // for delayed initialization when first opened
		private ACity City;
		private List<AEntityTile> Tiles;
		public string WorkerCode;

		protected void SafeSetup()
		{
			// should only be done once
			if (mInit)
				return;
			mInit = true;
		}

		// called after instantiation
		public void Setup(string workerCode, List<AEntityTile> tiles, ACity forCity)
		{
			SafeSetup();

			WorkerCode = workerCode;
			Tiles = tiles;
			City = forCity;

			// Setup input action listeners.
			AddWorkerButton.GetComponent<Button>().onClick.AddListener(() => { OnAdjustWorkerCount(1); });
			RemoveWorkerButton.GetComponent<Button>().onClick.AddListener(() => { OnAdjustWorkerCount(-1); });
			LockButton.GetComponent<Button>().onClick.AddListener(() => { OnLockButtonClicked(); });
			// Lets clicks on the worker box panel adjust this entry's worker count.
			WorkerBoxPanel.GetComponent<AWorkerBoxPanel>().WorkableHexEntry = this;

			// setup Work Effect UI
			SetupWorkEffects();

			Refresh();
		}

		public void Refresh()
		{
			// Worker Counting
			int totalCapacity = 0;
			int workers = 0;
			int blockedCount = 0;
			foreach (AEntityTile tile in Tiles)
			{
				if (tile.IsWorked(out int w))
				{
					workers += w;
				}

				if (tile.IsBlocked(false)) ++blockedCount;

				int cap = tile.GetTotalWorkerCapacity();
				totalCapacity += cap;
			}

			// Blocked slots are subtracted from capacity: 3 workers, capacity 6 and 1 blocked tile
			// shows "3 / 5".
			WorkersAllocatedText.GetComponent<Text>().text = string.Format("{0} / {1}", workers, totalCapacity - blockedCount);

			RefreshWorkerBoxes(workers, totalCapacity, blockedCount);

			// State update
			HexTitleText.GetComponent<TextMeshProUGUI>().text = City.GetTitleTextFromWorkerCode(WorkerCode);

			// The representative tile is either an empty tile or the first tile we grabbed.
			AEntityTile representativeTile = null;
			// Tiles must hold at least one tile, because the fallback below reads Tiles[0]; a tile
			// with the empty worker code is preferred as the representative.
			foreach (AEntityTile tile in Tiles)
			{
				if (tile.TypeID == AEntityTile.cEmptyWorkerCode)
				{
					representativeTile = tile;
					break;
				}
			}

			if (representativeTile == null)
			{
				representativeTile = Tiles[0];
			}

			Sprite tileSprite = representativeTile.TileSprite;
			// Falls back to the tile's HexIcon when it has no TileSprite.
			if (tileSprite == null)
			{
				tileSprite = representativeTile.HexIcon;
			}
			HexIcon.GetComponent<Image>().sprite = tileSprite;
			// Hidden first, so the overlay disappears when the tile has no improvement or the
			// first improvement has no icon.
			HexIconOverlay.SetActive(false);
			// TempImprovementList is reused as the buffer for this query; only the icon of the
			// first returned building is drawn.
			List<AEntityBuilding> buildings = representativeTile.GetTileImprovements(TempImprovementList, false, false);
			if (buildings.Count > 0)
			{
				// Only checking for workable improvement
				Sprite improvementSprite = buildings[0].IconSprite;
				if (improvementSprite != null)
				{
					Image overlayImage = HexIconOverlay.GetComponent<Image>();
					overlayImage.sprite = improvementSprite;
                    overlayImage.color = Color.white;
					HexIconOverlay.SetActive(true);
				}
			}

			RefreshOutput(workers);
			RefreshAlertIndicator();

			if (City.GetWorkerCodeLockStatus(WorkerCode))
			{
				// LockButton needs children named LockedImage and UnlockedImage; exactly one of
				// them is shown, matching the city's lock status.
				LockButton.transform.Find("LockedImage").gameObject.SetActive(true);
				LockButton.transform.Find("UnlockedImage").gameObject.SetActive(false);
			}
			else
			{
				LockButton.transform.Find("LockedImage").gameObject.SetActive(false);
				LockButton.transform.Find("UnlockedImage").gameObject.SetActive(true);
			}

		}


		protected void RefreshOutput(int currWorkers)
		{
			// Output display
			foreach (GameObject go in OutputDisplays)
			{
				// Every refresh destroys the previous displays and clears TotalOutput before
				// rebuilding from the overlay keys of the first tile.
				Destroy(go);
			}
			OutputDisplays.Clear();
			TotalOutput.Clear();

			AEntityTile tile = Tiles[0];
			List<string> keys = tile.GenerateDataOverlayKeys(false);
			foreach (string key in keys)
			{
				GameObject go = Instantiate(DataOverlayPrefab, OutputPanel.transform);
				ADataOverlay dataOverlay = go.GetComponent<ADataOverlay>();
				dataOverlay.SetStat(key, tile.gameObject);
				dataOverlay.ShowInputs(false);
				dataOverlay.SetCappedScale(currWorkers);
				dataOverlay.Init();

				// don't show if this is 0
				if (dataOverlay.GetTotalAmount() > 0)
				{
					if (ShowOutput)
					{
						go.SetActive(true);
						go.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
					}
					// Positive amounts are summed into TotalOutput even when ShowOutput is off.
					dataOverlay.AddToManifest(TotalOutput);
				}
				if (ShowOutput)
				{
					OutputDisplays.Add(go);
				}
				else
				{
					// With ShowOutput off, the overlay exists only long enough to add its amount
					// to TotalOutput.
					Destroy(go);
				}
			}
		}

		protected void RefreshAlertIndicator()
		{
			ACityPanel cityPanel = AUIManager.Instance.CityPanel.GetComponent<ACityPanel>();
			// The alert shows when the city panel reports unmet demand for any input of the
			// work-effect overlays.
			bool showAlert = false;
			foreach (string input in GetWorkEffectInputs())
			{
				if (cityPanel.HasAnyUnmetDemand(input))
				{
					showAlert = true;
					break;
				}
			}
			AlertIcon.SetActive(showAlert);
		}

		protected void RefreshWorkerBoxes(int currWorkers, int maxWorkers, int blockedWorkers)
		{
			// Worker display
			if (WorkerBoxes.Count != maxWorkers)
			{
				// Create new Worker Boxes
				foreach (GameObject go in WorkerBoxes)
				{
					// Boxes are rebuilt only when capacity changes; otherwise the existing boxes
					// are kept and only restyled.
					Destroy(go);
				}
				WorkerBoxes.Clear();

				for (int i = 0; i < maxWorkers; ++i)
				{
					GameObject go = AUIHelpers.CreateUIPrefab(WorkerBoxPrefab, WorkerBoxPanelFrame, i, WorkerBoxLayoutHelper, "");
					WorkerBoxes.Add(go);
				}
			}

			for (int i = 0; i < maxWorkers; ++i)
			{
				AWorkableHexWorkerBox workerBox = WorkerBoxes[i].GetComponent<AWorkableHexWorkerBox>();

				bool worker = false;
				bool blocked = false;
				// Slots fill in order: blocked first, then workers, then empty. With 5 slots, 1
				// blocked and 2 workers, slot 0 is blocked, slots 1 and 2 hold workers, and slots
				// 3 and 4 are empty.
				if (i < blockedWorkers)
				{
					blocked = true;
				}
				else if (i < currWorkers + blockedWorkers)
				{
					worker = true;
				}
				workerBox.ShowWorker(worker, blocked);
			}
		}

		public void SetupWorkEffects()
		{
			AEntityTile tile = Tiles[0];
			List<string> keys = tile.GenerateDataOverlayKeys(false);
			int count = 0;
			foreach (string key in keys)
			{
				// Every overlay is kept in EffectDisplays, including those with a zero amount, so
				// GetWorkEffectInputs reads all of their input keys.
				GameObject go = Instantiate(DataOverlayPrefab, WorkEffectPanel.transform);
				ADataOverlay dataOverlay = go.GetComponent<ADataOverlay>();
				dataOverlay.SetStat(key, tile.gameObject);
				dataOverlay.Init();

				// don't show if this is 0
				if (dataOverlay.GetTotalAmount() > 0)
				{
					go.SetActive(true);
					go.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, count, 0);
				}
				EffectDisplays.Add(go);
			}
		}

		private List<string> GetWorkEffectInputs()
		{
			List<string> results = new List<string>();
			foreach (GameObject go in EffectDisplays)
			{
				// Overlays without an input key are skipped.
				string inputKey = go.GetComponent<ADataOverlay>().GetInputStatKey();
				if (!string.IsNullOrEmpty(inputKey))
				{
					results.Add(inputKey);
				}
			}
			return results;
		}

		public void OnAdjustWorkerCount(int deltaWorkerCount)
		{
			// The change is sent as a command, and this entry is not refreshed here.
			ACommandManager.Instance.CommandAdjustWorkerCount(City, WorkerCode, deltaWorkerCount);
		}

		protected void OnLockButtonClicked()
		{
			bool lockStatus = City.GetWorkerCodeLockStatus(WorkerCode);
			City.SetWorkerCodeLockStatus(WorkerCode, !lockStatus);

			// Refresh, just to reflect the change in the button visual.
			Refresh();
		}

		/// <summary>
		/// Reused by Refresh, so GetTileImprovements fills the same list each time.
		/// </summary>
		private List<AEntityBuilding> TempImprovementList = new List<AEntityBuilding>();
	}
}
