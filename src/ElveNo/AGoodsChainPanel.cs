/*
 * Shows where a good comes from and what it turns into as three columns of icons: source goods on
 * the left, the good itself in the middle and products on the right, with an arrow after each side
 * column that gets entries. SetContent fills the columns through PopulateIcons and CreateEntry,
 * which record every instance in Entries. SetContent never removes earlier entries, so Reset must
 * run before the panel is filled again. CalcSize then derives the height from the tallest active
 * column.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/*
	 * Used within Key dialogs to show the goods chain and where it originates/ends up
	 *
	 */
	public class AGoodsChainPanel : MonoBehaviour
	{
		public GameObject Column1;
		public GameObject Column2;
		public GameObject Column3;

		public GameObject Arrow12;
		public GameObject Arrow23;

		public GameObject EntryPrefab;

		// Sizes of icons and space between them in columns and rows
		public float IconSizeX;
		public float IconSizeY;
		public float ColumnSpacingY;

		/// <summary>
		/// Every entry made by CreateEntry, across all three columns. Reset destroys them and
		/// empties this list.
		/// </summary>
		protected List<GameObject> Entries = new List<GameObject>();

		public string GoodsID;

		public void Reset()
		{
			foreach (GameObject oldEntry in Entries)
			{
				// Detaching first makes the column's childCount drop at once. Destroy only takes
				// effect at the end of the frame, so CalcSize would otherwise still count the old
				// icons.
				oldEntry.transform.SetParent(null, false);
				Destroy(oldEntry);
			}

			Entries.Clear();

			if (Column1 != null && Column1.activeSelf == true)
			{
				Column1.SetActive(false);
			}

			if (Column2 != null && Column2.activeSelf == true)
			{
				Column2.SetActive(false);
			}

			if (Column3 != null && Column3.activeSelf == true)
			{
				Column3.SetActive(false);
			}

			Arrow12.SetActive(false);
			Arrow23.SetActive(false);

			// Hides the whole panel. SetContent turns it back on.
			gameObject.SetActive(false);
		}

		// Return size of space needed to display icons
		public Vector2 SetContent(AGoodsChainData goodsChainData)
		{
			GoodsID = goodsChainData.GoodID;

			Arrow12.SetActive(false);
			Arrow23.SetActive(false);

			gameObject.SetActive(true);

			// Left at 0, so CalcSize takes the height only from the active columns' child counts.
			int tallestColumnCount = 0;

			if (goodsChainData.ComesFromSprites != null && goodsChainData.ComesFromSprites.Count > 0)
			{
				PopulateIcons(Column1.transform, goodsChainData.ComesFromSprites, goodsChainData.ComesFromIDs);
				Arrow12.SetActive(true);
			}

			if (goodsChainData.GoodImage != null)
			{
				Column2.SetActive(true);
				// The centre icon gets a null ID, so its tooltip text is left as the prefab has
				// it.
				GameObject newEntry = CreateEntry(goodsChainData.GoodImage, Column2.transform, null);
			}

			if (goodsChainData.TurnsIntoSprites != null && goodsChainData.TurnsIntoSprites.Count > 0)
			{
				PopulateIcons(Column3.transform, goodsChainData.TurnsIntoSprites, goodsChainData.TurnsIntoIDs);
				Arrow23.SetActive(true);
			}

			// Compute size needed for entire layout
            return CalcSize(tallestColumnCount);
		}

		protected void PopulateIcons(Transform parentTransform, List<Sprite> sprites, List<string> iconIDs)
		{
			// Next, add icons
			parentTransform.gameObject.SetActive(true);

			for (int i = 0; i < sprites.Count; i++)
			{
				Sprite iter = sprites[i];
				// IDs pair with sprites by index. With 3 sprites and 2 IDs, the third icon gets
				// null and no tooltip override, and a null list gives null for every icon.
				string useID = iconIDs != null && i < iconIDs.Count ? iconIDs[i] : null;
				GameObject newEntry = CreateEntry(iter, parentTransform, useID);
			}
		}

		protected GameObject CreateEntry(Sprite icon, Transform parentTransform, string iconID)
		{
			GameObject newEntry = Instantiate(EntryPrefab, parentTransform);
			ASimpleDisplayElement displayElem = newEntry.GetComponent<ASimpleDisplayElement>();

			if (displayElem != null)
			{
				displayElem.SetIconSprite(icon);
			}

			if (string.IsNullOrEmpty(iconID) == false)
			{
				ATooltip tooltipElem = newEntry.GetComponent<ATooltip>();

				if (tooltipElem != null)
				{
					// Wraps the ID in the same "(ALT_GoodsInfo:...)" tag that AGoodsDisplayEntry
					// uses for goods with info.
					tooltipElem.RawText = "(ALT_GoodsInfo:" + iconID + ")";
				}
			}

			Entries.Add(newEntry);
			return newEntry;
		}

		/// <summary>
		/// Returns the rect's current height as laid out, not the value CalcSize computes.
		/// </summary>
		public float GetNeededHeight()
		{
			Vector2 retVal = Vector2.zero;
			RectTransform rt = gameObject.GetComponent<RectTransform>();
			retVal.y = rt.rect.height;
			return retVal.y;
		}

        public Vector2 CalcSize(int tallestColumnCount = 0)
        {
			if (Column1.activeSelf == true && Column1.transform.childCount > tallestColumnCount)
			{
				tallestColumnCount = Column1.transform.childCount;
			}

			if (Column2.activeSelf == true && Column2.transform.childCount > tallestColumnCount)
			{
				tallestColumnCount = Column2.transform.childCount;
			}

			if (Column3.activeSelf == true && Column3.transform.childCount > tallestColumnCount)
			{
				tallestColumnCount = Column3.transform.childCount;
			}

			Vector2 retVal = Vector2.zero;
			RectTransform rt = gameObject.GetComponent<RectTransform>();
			retVal.x = rt.rect.width;
			retVal.y = rt.rect.height;
			// Height is n icons plus n-1 gaps. With n = 3, IconSizeY = 40 and ColumnSpacingY = 8
			// it is 120 + 16 = 136. With no active children n is 0 and the result is minus
			// ColumnSpacingY. The width stays the rect's own width, and n counts every child of a
			// column transform.
			retVal.y = (tallestColumnCount * IconSizeY) + ((tallestColumnCount - 1) * ColumnSpacingY);

			return retVal;
        }
	}
}
