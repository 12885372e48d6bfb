/*
 * Builds a city's goods panel and its import and export slots. SetupPanel must come first: it
 * stores the manifest, the city and the worker panel, and wires the change-region button. Refresh
 * destroys the previous rows and rebuilds them from the manifest's entries that have a positive
 * count. It lays the entries left to right and starts a new row when the summed width passes
 * ContainerWidth or the next entry's conversion type differs. UpdateImportExport reads the slot
 * counts from the stored city, shows or hides the panels, and recreates one market slot entry per
 * slot, imports first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    /*
	 * Component of city dialog, manages display of import/export/consume/demand goods
	 */
    public class AGoodsPanel2 : MonoBehaviour
    {
        /// <summary>
        /// Rows and goods entries belong to Refresh and are released by ClearDisplays. The two slot
        /// lists below belong to UpdateImportExport and are released by ClearMarketEntries.
        /// </summary>
        private List<GameObject> GoodsRows = new List<GameObject>();
        private List<GameObject> GoodsDisplays = new List<GameObject>();
        private List<GameObject> ImportSlotEntries = new List<GameObject>();
        private List<GameObject> ExportSlotEntries = new List<GameObject>();

        public GameObject GoodsRowPrefab;
        public GameObject GoodsContainer;
        /// <summary>
        /// The width limit that the running sum of entry widths is compared against in Refresh.
        /// </summary>
        public float ContainerWidth;

        public GameObject GoodsEntryPrefabNormal;
        public GameObject GoodsEntryPrefabConsumed;
        public GameObject GoodsEntryPrefabNeeded;
        public GameObject MarketPanel;
        public GameObject ImportPanel;
        public GameObject ExportPanel;
        public GameObject ImportContainer;
        public GameObject ExportContainer;
        public GameObject ExportChangeRegionButton;
        public GameObject ExportRegionNameLabel;
        public GameObject MarketSlotEntryPrefab;

        protected AResourceManifest RawGoods;
        protected ACity CurrRegion;

        protected GameObject WorkerPanel;

        public void Refresh()
        {
            ClearDisplays();

            if (RawGoods == null)
            {
                return;
            }

            // Orders IDs by their sort chain string. Within an equal chain it orders them by
            // ascending value for the current player, with IDs starting with "+" valued at 0. If
            // either chain is missing it returns 0 and treats the pair as equal.
            Comparison<string> sortDel = delegate (string goodA, string goodB)
            {
                string goodASortKey = AGoodsManager.Instance.GetGoodsSortChain(goodA);
                string goodBSortKey = AGoodsManager.Instance.GetGoodsSortChain(goodB);

                // If either is not found, boolean will just order them as is.
                if (goodASortKey == null || goodBSortKey == null)
                {
                    return 0;
                }

                int result = goodASortKey.CompareTo(goodBSortKey);

                if (goodASortKey.CompareTo(goodBSortKey) == 0)
                {
                    // Further order resources of same type by value
                    // Goods denoted with '+' count as zero value
                    float valueA = 0;

                    if (goodA.StartsWith("+") == false)
                    {
                        valueA = AGoodsManager.Instance.GetGoodsValue(goodA, AGame.Instance.CurrPlayer);
                    }

                    float valueB = 0;

                    if (goodB.StartsWith("+") == false)
                    {
                        valueB = AGoodsManager.Instance.GetGoodsValue(goodB, AGame.Instance.CurrPlayer);
                    }

                    if (valueA < valueB)
                    {
                        return -1;
                    }

                    if (valueA > valueB)
                    {
                        return 1;
                    }

                    return 0;
                }

                // Order resource entries by type
                return result;
            };

            // List.Sort works in place on the list that GetContentIDs returns. It is not a stable
            // sort, so IDs that compare equal may change their relative order.
            RawGoods.GetContentIDs().Sort(sortDel);

            // A first row always exists, even when no good has a positive count.
            GameObject newRow = Instantiate(GoodsRowPrefab, GoodsContainer.transform);
            GoodsRows.Add(newRow);

            GameObject rowObj = newRow;
            float currWidth = 0;
            float containerWidth = ContainerWidth;

            // Only show goods that are actually in use, in slot number order
            List<AResourceEntry> usedGoods = new List<AResourceEntry>();

            foreach (AResourceEntry goodsIter in RawGoods.Contents)
            {
                if (goodsIter.Count > 0)
                {
                    usedGoods.Add(goodsIter);
                }
            }

            for (int i = 0; i < usedGoods.Count; i++)
            {
                AResourceEntry goodsIter = usedGoods[i];
                // Fractional counts are floored, so a Count of 0.5 passes the filter above but
                // yields 0 displays and no entry.
                int numDisplays = Mathf.FloorToInt(goodsIter.Count);

                // Always add displays for first good in a row even if there's not enough room to fit.
                float newElemWidth = 0;

                if (numDisplays > 0)
                {
                    GameObject entryPrefab = GoodsEntryPrefabNormal;
                    string extraTooltipText = "";

                    // Consumed and demanded goods get their own prefab and an extra tooltip line.
                    // Every other conversion type uses the normal prefab with no extra text.
                    if (goodsIter.ConvType == ResourceConversionType.RCT_Consumed)
                    {
                        entryPrefab = GoodsEntryPrefabConsumed;
                        extraTooltipText = AStringTable.Instance.GetString("UI-Misc-GoodsConsumedTooltip");
                    }
                    else if (goodsIter.ConvType == ResourceConversionType.RCT_Demand)
                    {
                        entryPrefab = GoodsEntryPrefabNeeded;
                        extraTooltipText = AStringTable.Instance.GetString("UI-Misc-GoodsDemandTooltip");
                    }

                    GameObject goodsEntry = Instantiate(entryPrefab, rowObj.transform);

                    AGoodsDisplayEntry newEntry = goodsEntry.GetComponent<AGoodsDisplayEntry>();
                    newEntry.Configure(goodsIter.ID, Mathf.FloorToInt(goodsIter.Count), extraTooltipText);
                    newElemWidth = newEntry.GetWidth();

                    // The width is added after the entry is placed, so the entry that crosses the
                    // limit stays in the current row. With a limit of 300 and widths of 120 each,
                    // the third entry brings the sum to 360 and the next good starts a new row.
                    currWidth += newElemWidth;
                    GoodsDisplays.Add(goodsEntry);
                }

                bool changeCategories = false;
                int nextCounter = i + 1;

                if (nextCounter < usedGoods.Count)
                {
                    AResourceEntry nextResource = usedGoods[nextCounter];

                    // Every entry in usedGoods has a positive count, so this check reduces to a
                    // change of conversion type between neighbours.
                    if (nextResource.Count > 0 && nextResource.ConvType != goodsIter.ConvType)
                    {
                        changeCategories = true;
                    }
                }

                // This also runs after the last good, so an overflowing final entry still appends
                // an empty row.
                if (currWidth > containerWidth || changeCategories)
                {
                    // Create a new row, width finished
                    GameObject newRow2 = Instantiate(GoodsRowPrefab, GoodsContainer.transform);
                    rowObj = newRow2;

                    GoodsRows.Add(newRow2);
                    currWidth = 0;
                }
            }
        }

        /// <summary>
        /// Entries are children of rows, so destroying a row removes its entries as well. Both
        /// lists are emptied so the next Refresh starts from nothing.
        /// </summary>
        private void ClearDisplays()
        {
            foreach (GameObject row in GoodsRows)
            {
                Destroy(row);
            }

            GoodsRows.Clear();

            foreach (GameObject display in GoodsDisplays)
            {
                Destroy(display);
            }

            GoodsDisplays.Clear();
        }

        public void SetupPanel(AResourceManifest rawGoodsParam, ACity useCity, GameObject workerPanelObj)
        {
            CurrRegion = useCity;
            WorkerPanel = workerPanelObj;

            RawGoods = rawGoodsParam;

            Button buttonElem = ExportChangeRegionButton.GetComponent<Button>();
            // Clearing the listeners keeps repeated SetupPanel calls from stacking click handlers.
            buttonElem.onClick.RemoveAllListeners();
            buttonElem.onClick.AddListener(() => { OnInternalTradeButtonClicked(); });
        }

        public void UpdateImportExport(ACity useRegion)
        {
            // Reads the slot counts from the city stored by SetupPanel, so that call must come
            // first.
            CurrRegion.GetTradeSlots(out int imports, out int exports);

            if (imports == 0)
            {
                ImportPanel.SetActive(false);
            }
            else
            {
                ImportPanel.SetActive(true);
            }

            if (exports == 0)
            {
                ExportPanel.SetActive(false);
            }
            else
            {
                ExportPanel.SetActive(true);

                TextMeshProUGUI regionLabelObj = ExportRegionNameLabel.GetComponent<TextMeshProUGUI>();
                // The export label shows the linked city's name, or a "not set" string when no
                // city is linked.
                ACity linkedCity = CurrRegion.GetLinkedCity();
                string exportDestinationText = "";

                if (linkedCity == null)
                {
                    exportDestinationText = AStringTable.Instance.GetString("UI-ImportExport-InternalTradeDestinationNotSet");
                }
                else
                {
                    exportDestinationText = linkedCity.GetDisplayName();
                }

                regionLabelObj.text = exportDestinationText;
            }

            // With no slots at all the market panel is hidden and the method returns before
            // ClearMarketEntries, so earlier slot entries stay under the hidden panel.
            if (imports == 0 && exports == 0)
            {
                MarketPanel.SetActive(false);
                return;
            }

            MarketPanel.SetActive(true);

            ClearMarketEntries();

            // One index runs across both loops. With 2 imports and 1 export, the imports use trade
            // entries 0 and 1 and the export uses entry 2.
            int tradeIndex = 0;

            for (int i = 0; i < imports; i++)
            {
                ATradeEntry iterEntry = CurrRegion.GetTradeEntry(tradeIndex);
                CreateImportExportButton(iterEntry, true, tradeIndex);

                tradeIndex++;
            }

            for (int i = imports; i < imports + exports; i++)
            {
                ATradeEntry iterEntry = CurrRegion.GetTradeEntry(tradeIndex);
                CreateImportExportButton(iterEntry, false, tradeIndex);
                tradeIndex++;
            }
        }

        protected GameObject CreateImportExportButton(ATradeEntry iterEntry, bool forImport, int tradeEntryIndex)
        {
            GameObject useContainer = null;

            if (forImport)
            {
                useContainer = ImportContainer;
            }
            else
            {
                useContainer = ExportContainer;
            }

            GameObject newEntry = Instantiate(MarketSlotEntryPrefab, useContainer.transform);
            AMarketSlotEntry component = newEntry.GetComponent<AMarketSlotEntry>();

            string tradeGoodType = "";
            bool slotInUse = true;

            // A null trade entry is configured with an empty goods type and counts as in use.
            if (iterEntry != null)
            {
                tradeGoodType = iterEntry.GoodsType;
                slotInUse = iterEntry.Active;
            }
            
            component.Configure(tradeGoodType, tradeEntryIndex, forImport, CurrRegion, WorkerPanel, slotInUse);

            if (forImport)
            {
                ImportSlotEntries.Add(newEntry);
            }
            else
            {
                ExportSlotEntries.Add(newEntry);
            }

            return newEntry;
        }

        protected void ClearMarketEntries()
        {
            foreach (GameObject iter in ImportSlotEntries)
            {
                Destroy(iter);
            }

            ImportSlotEntries.Clear();

            foreach (GameObject iter in ExportSlotEntries)
            {
                Destroy(iter);
            }

            ExportSlotEntries.Clear();
        }

        /// <summary>
        /// Opens the city link picker for this city's tile. It is wired to the export button in
        /// SetupPanel.
        /// </summary>
        public void OnInternalTradeButtonClicked()
        {

            AEntityTile cityTile = CurrRegion.GetTile();
            AUIManager.Instance.ShowCityLinkPickerDialog(cityTile);
        }
    }

}
