/*
 * Shows one import or export slot of a city's market: either an add button with an empty-slot
 * tooltip, or a single goods entry built from a prefab with its icon and tooltip. Configure is the
 * entry point. It wires the inner button once and stores the city, trade index, direction and
 * worker panel. It then rebuilds or keeps the goods entry. OnMarketAddButtonClicked and the inner
 * button's right-click path read those stored values through GetCity and GetTradeEntryIndex, so
 * Configure must run before any click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;

namespace ElveNo
{
    public class AMarketSlotEntry : MonoBehaviour
    {
        public GameObject AddButton;
        public GameObject AddButtonTooltip;
        public GameObject SlotContainer;
        public GameObject GoodsEntryPrefab;
        public GameObject InnerButton; // Don't set this to inactive based on whether this slot has an import or export. Let clicks go through.

        protected GameObject ExistingGoodsEntry; // null if not existing, otherwise the gameobject
        protected string ExistingGoodsEntryType = ""; // empty if not existing, otherwise good ID
        protected int TradeEntryIndex = -1; // sim-side import/export index being represented by this slot.
        protected bool HasInitted = false;
        protected ACity City;
        /// <summary>
        /// Chooses between the import and export selector panels and tooltip strings; false means
        /// export.
        /// </summary>
        protected bool ForImport = false;
        protected GameObject WorkerPanel;

        /// <summary>
        /// The body runs once per instance and points the inner button back at this GameObject so
        /// its clicks reach this slot. Configure calls it first, so every configured slot is wired.
        /// </summary>
        protected void SafeSetup()
        {
            if (HasInitted == true)
            {
                return;
            }
            HasInitted = true;

            InnerButton.GetComponent<AMarketSlotEntryButton>().SetMarketSlotEntry(gameObject);
        }

        /// <summary>
        /// A null or empty goodsID shows the add button and removes any goods entry. Otherwise a
        /// matching entry is kept as it is, or a new one is built whose icon is white for an active
        /// trade entry and red for an inactive one.
        /// </summary>
        public void Configure(string goodsID, int tradeIndex, bool isForImport, ACity currRegion, GameObject workerPanel, bool isTradeEntryActive)
        {
            SafeSetup();
            TradeEntryIndex = tradeIndex;
            City = currRegion;
            ForImport = isForImport;
            WorkerPanel = workerPanel;

            if (string.IsNullOrEmpty(goodsID) == true)
            {
                AddButton.SetActive(true);
                var tooltip = AddButtonTooltip.GetComponent<ATooltip>();
                if (isForImport == true)
                {
                    tooltip.RawText = AStringTable.Instance.GetString("UI-Tooltip-ImportButtonEmpty");
                }
                else
                {
                    tooltip.RawText = AStringTable.Instance.GetString("UI-Tooltip-ExportButtonEmpty");
                }

                Clear();
                return;
            }


            // If it's already the good type we want, skip creating/destroying it, just keep this one.
            if (ExistingGoodsEntryType.CompareTo(goodsID) == 0)
            {
                return;
            }


            // Clear Existing
            Clear();

            // Create!
            var goodsEntry = (Instantiate(GoodsEntryPrefab, SlotContainer.transform)).GetComponent<AGoodsDisplayEntry>();
            ExistingGoodsEntry = goodsEntry.gameObject;
            ExistingGoodsEntryType = goodsID;
            var icon = goodsEntry.Icon.GetComponent<Image>();
            var sprite = AGoodsManager.Instance.GetGoodsIcon(goodsID);
            icon.sprite = sprite;

            Color col = Color.white;
            if (isTradeEntryActive == false)
            {
                col = Color.red;
            }

            icon.color = col;
            
            var goodsInfo = AGoodsManager.Instance.GetInfo(goodsID);
            // An unknown good keeps its icon but gets no tooltip; only a warning is logged.
            if (goodsInfo == null)
            {
                ALogger.LogWarning("Could not set market tooltip for invalid goods ID " + goodsID);
                return;
            }
            

            var tooltipRedirector = goodsEntry.TooltipRedirector.GetComponent<ATooltip>();
            var player = AGame.Instance.GetVisualizedPlayer();

            string building = "";
            if (isForImport == true)
            {
                building = AStringTable.Instance.GetString("UI-Misc-GoodsImportTooltip");
            }
            else
            {
                building = AStringTable.Instance.GetString("UI-Misc-GoodsExportTooltip");
            }

            // For an example good "wood" on an export slot, the text becomes
            // "(ALT_GoodsInfo:wood)" followed by the export tooltip string.
            tooltipRedirector.RawText = "(ALT_GoodsInfo:" + goodsID + ")" + building;
        }


        /// <summary>
        /// Resetting the type to empty means a later Configure with the same good builds a fresh
        /// entry instead of returning early.
        /// </summary>
        public void Clear()
        {
            if (ExistingGoodsEntry != null)
            {
                Destroy(ExistingGoodsEntry);
                ExistingGoodsEntry = null;
                ExistingGoodsEntryType = "";
            }
        }

        /// <summary>
        /// Opens the selector that matches this slot's direction and fills it with the goods
        /// allowed for that direction. It also passes the city and trade index so the choice
        /// applies to this slot. Any open import/export panel is closed before the selector opens.
        /// </summary>
        public void OnMarketAddButtonClicked()
        {
            var pw = WorkerPanel.GetComponent<ACityPanelWorkers>();

            GameObject selectorPanel = null;

            if (ForImport == true)
            {
                selectorPanel = pw.ImportSelectorPanel;
            }
            else
            {
                selectorPanel = pw.ExportSelectorPanel;
            }

            var sel = selectorPanel.GetComponent<AImportExportSelectorPanel>();

            pw.CloseImportExport();

            sel.OpenDialog(null, 0.0f);

            var possibleGoods = ACityPanelWorkers.GetPossibleImportExportGoods(ForImport);
            sel.Setup(possibleGoods, ForImport, City, TradeEntryIndex);
        }

        public ACity GetCity()
        {
            return City;
        }

        public int GetTradeEntryIndex()
        {
            return TradeEntryIndex;
        }
    }
}
