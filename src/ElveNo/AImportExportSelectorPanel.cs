using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// Picks the goods to import into or export from a city for one trade entry.
	/// </summary>
	public class AImportExportSelectorPanel : ADialogBase
	{
		// Holds one button (GoodsButtonPrefab) per good to pick
		public GameObject GoodsContainer;
		public GameObject GoodsButtonPrefab;
		public GameObject TitleText;

		protected ACity City;
		protected int TradeEntryIndex = -1;
		protected bool ForImport;
		protected List<GameObject> GoodsButtons = new List<GameObject>();

		public void Setup(List<string> possibleGoods, bool forImport, ACity city, int tradeEntryIndex)
		{
			City = city;
			ForImport = forImport;
			TradeEntryIndex = tradeEntryIndex;
			AUIHelpers.SetUIText(TitleText, AStringTable.Instance.GetString(forImport ? "UI-Trade-SelectImport" : "UI-Trade-SelectExport"));
			foreach (GameObject old in GoodsButtons)
			{
				if (old != null)
				{
					Destroy(old);
				}
			}
			GoodsButtons.Clear();
			if (GoodsContainer == null || GoodsButtonPrefab == null)
			{
				return;
			}
			foreach (string goods in possibleGoods)
			{
				// The exports come as the region's goods resources ("Goods<ID>"); the trade entry
				// holds the goods ID
				string picked;
				string displayName = AGame.Instance.GetGoodsDisplayName(goods, out picked);
				GameObject buttonObj = Instantiate(GoodsButtonPrefab, GoodsContainer.transform);
				buttonObj.name = picked;
				buttonObj.SetActive(true);
				AUIHelpers.SetFirstChildTMPTextOrTextRecursively(buttonObj.transform, displayName);
				Button button = buttonObj.GetComponent<Button>();
				if (button != null)
				{
					button.onClick.AddListener(() => OnGoodsPicked(picked));
				}
				GoodsButtons.Add(buttonObj);
			}
		}

		public void OnGoodsPicked(string goodsID)
		{
			if (City == null)
			{
				return;
			}
			ACommandManager.Instance.CommandSetImportExportGood(City, TradeEntryIndex, goodsID);
			CloseDialog();
		}
	}
}
