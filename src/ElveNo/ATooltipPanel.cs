/*
 * Sizes and fills a tooltip panel and tracks goods-chain sub-panels. The text is measured on a
 * hidden text copy and each goods chain on a hidden copy of the prefab; a second copy is placed
 * under the visible anchor. SizeContent returns the measured size for the caller to apply. Reset
 * and ClearGoodsPanels destroy every spawned copy and hide the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    public class ATooltipPanel : MonoBehaviour
    {
        [Header("Presentation Pieces")]
        public GameObject ObjectToResize;
        public GameObject ObjectToTestInsideAgainst;
        public GameObject AlphaGroup;
        public GameObject GoodsChainAnchor;
        public TextMeshProUGUI Text;

        [Header("Prefabs")]
        public GameObject GoodsChainPanelPrefab;
        /// <summary>
        /// Copies spawned only for measuring. They are kept so ClearGoodsPanels can destroy them
        /// along with the visible copies.
        /// </summary>
        protected List<GameObject> HiddenGoodsPanels = new List<GameObject>();
        protected List<GameObject> DisplayedGoodsPanels = new List<GameObject>();
        public VerticalLayoutGroup VLG;
        public GameObject Shadow;
        public GameObject BG;

        [Header("Hidden Sizing Pieces")]
        public GameObject HiddenGoodsChainAnchor;
        public TMP_Text HiddenText;

        [Header("Lock Pieces")]
        public Animator LockAnimation;
        public string AnimParam_bLocked = "bLock";
        public string AnimParam_bCountdown = "bCountdown";
        public string AnimParam_fSpeed = "fSpeed";
        public float CountdownAnimBaseSeconds = 0.25f;

		/// <summary>
		/// Uses the index as the Canvas sorting order, so a higher index draws on top. Does nothing
		/// if there is no Canvas on this object.
		/// </summary>
		public void Initialize(int layerIndex)
		{
			Canvas canvas = GetComponent<Canvas>();
			if (null!=canvas)
			{
				canvas.sortingOrder = layerIndex;
			}
		}

		/// <summary>
		/// Does nothing if the panel is already inactive. Otherwise it returns the panel to a fixed
		/// 450 by 125 size, empties both texts, destroys spawned goods panels and then deactivates
		/// the panel.
		/// </summary>
		public void Reset(int debugLevel, int panelIndex)
        {
            if (gameObject.activeSelf)
            {
				if (debugLevel>0)
					ALogger.Log($"TC: Resetting P{panelIndex}");

                RectTransform objRectTransform = ObjectToResize.GetComponent<RectTransform>();
                objRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 450f);
                objRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 125f);

                Text.text = "";
                // Rebuilding the mesh now keeps later size queries from reading the old glyphs.
                Text.ForceMeshUpdate();
                HiddenText.text = "";
                HiddenText.ForceMeshUpdate();
                ClearGoodsPanels();
                if (null!=GoodsChainAnchor)
                    GoodsChainAnchor.SetActive(false);

                if (null!=VLG)
                    VLG.CalculateLayoutInputHorizontal();

                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns false when the camera or the RectTransform is missing.
        /// </summary>
        public bool IsScreenPointInside(Vector2 screenPt, Camera camera)
        {
            if (null!=camera)
            {
                if (null==ObjectToTestInsideAgainst)
                {
                    // The first call with no target set falls back to this panel's own object and
                    // keeps it for later calls.
                    ObjectToTestInsideAgainst = gameObject;
                }

                RectTransform testAgainst = ObjectToTestInsideAgainst.GetComponent<RectTransform>();
                if (null!=testAgainst)
                {
                    return RectTransformUtility.RectangleContainsScreenPoint(testAgainst, screenPt, camera);
                }
            }

            return false;
        }

        /// <summary>
        /// updateSize is true only when the hidden text had to change. For example, a text with
        /// preferred width 600 and maxTextWidth 400 gives 400. A goods panel 450 wide then raises
        /// it to 450, and its heights are added to the text height.
        /// </summary>
        public Vector2 SizeContent(ATooltipContent content, float maxTextWidth, out bool updateSize)
        {
            Vector2 ResultSize = Vector2.zero;
            updateSize = false;

            if (null!=HiddenText)
            {
                // The hidden text is rewritten only when it differs, so unchanged content skips
                // the mesh rebuild.
                if (HiddenText.text!=content.Text)
                {
                    updateSize = true;
                    HiddenText.text = content.Text;
                    HiddenText.ForceMeshUpdate();
                }
                ResultSize = HiddenText.GetPreferredValues();
                if (ResultSize.x>maxTextWidth)
                    ResultSize.x = maxTextWidth;
            }

            Text.text = content.Text;
            // A zero width, from a missing HiddenText or empty content, falls back to measuring
            // the visible text.
            if (ResultSize.x==0f)
            {
                ResultSize = Text.GetPreferredValues();
                if (ResultSize.x>maxTextWidth)
                    ResultSize.x = maxTextWidth;
            }

            if ((null!=content.GoodChainData) && (null!=GoodsChainPanelPrefab))
            {
                // Only one goods chain is shown at a time, so earlier copies are destroyed first.
                ClearGoodsPanels();

                if (null!=GoodsChainAnchor)
                    GoodsChainAnchor.SetActive(true);
                GameObject hiddenGoods = Instantiate(GoodsChainPanelPrefab, HiddenGoodsChainAnchor.transform);
                HiddenGoodsPanels.Add(hiddenGoods);
                AGoodsChainPanel hiddenPanel = hiddenGoods.GetComponent<AGoodsChainPanel>();
                if (null!=hiddenPanel)
                {
                    Vector2 goodsSize = hiddenPanel.SetContent(content.GoodChainData);
                    if (goodsSize.x>ResultSize.x)
                        ResultSize.x = goodsSize.x;
                    ResultSize.y += goodsSize.y;
                    ResultSize.y += hiddenPanel.GetNeededHeight();

                    if (null!=GoodsChainAnchor)
                    {
                        GameObject actualGoods = Instantiate(GoodsChainPanelPrefab, GoodsChainAnchor.transform);
                        DisplayedGoodsPanels.Add(actualGoods);
                        AGoodsChainPanel actualPanel = actualGoods.GetComponent<AGoodsChainPanel>();
                        // This copy is only filled with content; its returned size is not used
                        // because the hidden copy already gave it.
                        actualPanel.SetContent(content.GoodChainData);
                    }
                }
            }

            return ResultSize;
        }

        protected void ClearGoodsPanels()
        {
            foreach (GameObject go in HiddenGoodsPanels)
            {
                GameObject.Destroy(go);
            }
            HiddenGoodsPanels.Clear();

            foreach (GameObject go in DisplayedGoodsPanels)
            {
                GameObject.Destroy(go);
            }
            DisplayedGoodsPanels.Clear();
        }
    }
}
