/*
 * Forwards pointer clicks on a market slot to its AMarketSlotEntry. A left click opens the goods
 * selector, and a right click issues a command that clears the city's trade entry at the slot's
 * index; other buttons do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ElveNo
{
    public class AMarketSlotEntryButton : MonoBehaviour, IPointerClickHandler
    {
        public GameObject MarketSlotEntry;

        public void SetMarketSlotEntry(GameObject mse)
        {
            MarketSlotEntry = mse;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            AMarketSlotEntry mse = MarketSlotEntry.GetComponent<AMarketSlotEntry>();

            if (eventData.button == PointerEventData.InputButton.Left)
            {
                mse.OnMarketAddButtonClicked();
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                ACommandManager.Instance.CommandClearImportExportGood(mse.GetCity(), mse.GetTradeEntryIndex());
            }
        }
    }
}
