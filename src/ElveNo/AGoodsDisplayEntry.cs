/*
 * Sets up one goods button with an icon, a quantity label, a tooltip and a row of stacked copies.
 * Configure sizes the stack from the quantity and records the resulting width, which GetWidth
 * returns so AGoodsPanel2 can decide when to wrap a row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
	/*
	 * Setup a button to display goods with count information
	 */
	public class AGoodsDisplayEntry : MonoBehaviour
	{
		public GameObject Icon;
		public GameObject CountText;
		public GameObject TooltipRedirector;
		public GameObject StackContainer;

		public List<GameObject> StackElements = new List<GameObject>();

		public float BaseWidth;
		public float StackWidthDelta;

		/// <summary>
		/// Stays 0 until Configure runs.
		/// </summary>
		protected float UseWidth = 0;

		public void Configure(string goodsID, int quantity, string additionalTooltipText)
		{
			Sprite goodIcon = AGoodsManager.Instance.GetGoodsIcon(goodsID);
			Icon.GetComponent<Image>().sprite = goodIcon;
			CountText.GetComponent<TextMeshProUGUI>().text = quantity.ToString();

			ATooltip tooltipElem = TooltipRedirector.GetComponent<ATooltip>();

			// Goods without an info entry get a tag tooltip that includes additionalTooltipText.
			// Goods with info get the ALT_GoodsInfo tag, and the extra text is not used.
			if (AGoodsManager.Instance.GetInfo(goodsID) == null)
			{
				// No info (probably an industry rather than a real good) -- just display compute tags and description
				string goodTooltip = AGoodsManager.Instance.GetGoodsTagTooltip(goodsID, true, additionalTooltipText);
				tooltipElem.RawText = goodTooltip;
			}
			else
			{
				tooltipElem.RawText = "(ALT_GoodsInfo:" + goodsID + ")";
			}

			UseWidth = BaseWidth;

			for (int i = 0; i < StackElements.Count; i++)
			{
				// Element i shows only when quantity exceeds i+1, so a quantity of 1 shows none. A
				// quantity of 3 with four elements shows two, giving a width of BaseWidth + 2 ×
				// StackWidthDelta.
				if (quantity > i + 1)
				{
					StackElements[i].SetActive(true);

					UseWidth += StackWidthDelta;
				}
				else
				{
					StackElements[i].SetActive(false);
				}
			}
		}

		public float GetWidth()
		{
			return UseWidth;
		}
	}

}
