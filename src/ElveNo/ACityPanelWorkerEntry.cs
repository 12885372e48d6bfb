/*
 * Builds one worker type's row. Configure walks the given tiles and counts their workable slots
 * and worked ones. It sums the tiles' workable yield into one manifest, averages it per tile into
 * Outputs, and writes the title, count and output texts. It then hands Outputs and the worked
 * count to the owning workers panel so the panel's totals include this row. OnAdjustWorkerCount
 * later sends a change for the stored worker code and region as a command.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One worker type's entry in the city panel's workers tab, with its worker boxes.
	/// </summary>
	public class ACityPanelWorkerEntry : MonoBehaviour
	{
		public GameObject TitleText;
		// "worked / slots"
		public GameObject CountText;
		// What one worker here makes
		public GameObject OutputText;

		protected string WorkerCode;
		protected ACity Region;
		protected List<AWorkerEntryEconElement> Outputs = new List<AWorkerEntryEconElement>();

		public void Configure(string workerCode, List<AEntityTile> workableEntries, AWorkerFrameType frameType, ACity region, APlayer player, GameObject workersPanel)
		{
			WorkerCode = workerCode;
			Region = region;

			// Only slots that report CanWork count toward slots; worked counts only the worked
			// slots among them.
			int worked = 0;
			int slots = 0;
			AResourceManifest yield = new AResourceManifest();
			foreach (AEntityTile tile in workableEntries)
			{
				if (tile == null || tile.TileSlots == null)
				{
					continue;
				}
				int tileWorked = 0;
				foreach (ATileSlot slot in tile.TileSlots)
				{
					if (slot == null || !slot.CanWork())
					{
						continue;
					}
					slots++;
					if (slot.IsWorked())
					{
						tileWorked++;
					}
				}
				worked += tileWorked;
				// Each tile adds its yield into the same manifest, so the sum covers all tiles
				// before averaging.
				tile.GetWorkableYield(yield);
			}
			// Max with 1 keeps the divisor positive for an empty tile list; with three tiles
			// yielding 6 food in total, one worker shows 2.
			int tileCount = Mathf.Max(1, workableEntries.Count);

			// The output of one worker: a tile's yield (the average over the code's tiles)
			Outputs.Clear();
			foreach (AResourceEntry entry in yield.Contents)
			{
				AWorkerEntryEconElement element = null;
				// Entries with the same ID merge into one element, so repeated resources in the
				// manifest add together.
				foreach (AWorkerEntryEconElement have in Outputs)
				{
					if (have.ID == entry.ID)
					{
						element = have;
						break;
					}
				}
				if (element == null)
				{
					element = new AWorkerEntryEconElement();
					element.ID = entry.ID;
					// IDs starting with the goods prefix are flagged as goods.
					element.IsGoods = entry.ID.StartsWith(AGame.cGameDataGoodsPrefix);
					Outputs.Add(element);
				}
				element.Quantity += entry.Count / tileCount;
			}

			AUIHelpers.SetUIText(TitleText, region.GetTitleTextFromWorkerCode(workerCode));
			AUIHelpers.SetUIText(CountText, string.Format("{0}/{1}", worked, slots));
			StringBuilder sb = new StringBuilder();
			foreach (AWorkerEntryEconElement element in Outputs)
			{
				sb.AppendLine(string.Format("{0} {1:0.##}", AGame.Instance.GetGameDataDisplayName(element.ID), element.Quantity));
			}
			AUIHelpers.SetUIText(OutputText, sb.ToString().TrimEnd());

			ACityPanelWorkers panel = (workersPanel != null) ? workersPanel.GetComponent<ACityPanelWorkers>() : null;
			if (panel != null)
			{
				panel.AddToTotalOutput(Outputs, worked);
			}
		}

		public void OnAdjustWorkerCount(int delta)
		{
			if (Region == null)
			{
				return;
			}
			ACommandManager.Instance.CommandAdjustWorkerCount(Region, WorkerCode, delta);
		}
	}
}
