/*
 * Fills one selectable action row of a megaproject stage: its toggle, action text, signed chance
 * modifier, optional reward icon and first cost. GetToggleState reads back whether the row is
 * checked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace ElveNo
{
    public class AMegaprojectStageActionEntry : MonoBehaviour {

        public int ChoiceIndex = 0;
        public GameObject ToggleObj;
        public GameObject ToggleObjInner;
        public GameObject ActionText;
        public GameObject ChanceText;
        public GameObject CostIcon;
        public GameObject CostText;
        public GameObject AdditionalRewardIcon;

        public bool GetToggleState()
        {
            var toggle = ToggleObj.GetComponent<Toggle>();
            // Reports unchecked when the object has no Toggle component.
            if (toggle == null)
            {
                return false;
            }

            return toggle.isOn;
        }

        /// <summary>
        /// chanceModifier is a fraction: 0.125 shows as "+12.5%", 0 as "+0%" and -0.05 as "-5%".
        /// Negative values already carry their minus sign, so only non-negative ones get a "+".
        /// </summary>
        public void SetText(string actionText, float chanceModifier)
        {
            ActionText.GetComponent<TextMeshProUGUI>().SetText(actionText, true);
            string sign = "+";
            if (chanceModifier < 0.0f)
                sign = "";
            string modifierText = string.Format("{0}{1:0.##}%", sign, chanceModifier * 100.0f);
            ChanceText.GetComponent<TextMeshProUGUI>().SetText(modifierText, true);
        }

        public void SetChanceColor(Color c)
        {
            ChanceText.GetComponent<TextMeshProUGUI>().color = c;
        }

        public void SetTextColor(Color c)
        {
            ActionText.GetComponent<TextMeshProUGUI>().color = c;
        }

        public void SetAdditionalRewardIcon(Sprite s)
        {
            // Rows without a reward icon object ignore the call; a null sprite hides the icon.
            if (AdditionalRewardIcon == null)
                return;

            if (s == null)
            {
                AdditionalRewardIcon.SetActive(false);
            }
            else
            {
                AdditionalRewardIcon.GetComponent<Image>().sprite = s;
                AdditionalRewardIcon.SetActive(true);
            }
        }

        /// <summary>
        /// Only the card choice's first cost is shown, looked up for the visualized player with no
        /// entity or UI parent. When there is no cost, both cost objects are hidden.
        /// </summary>
        public void SetupCardCosts(ACardChoice cc)
        {
            AEntity c = null;
            APlayer p = AGame.Instance.GetVisualizedPlayer();
            GameObject uiParent = null;
                
            AResourceEntry costResource = cc.GetFirstCost(c, p, uiParent, true);
            if (costResource == null)
            {
                CostIcon.SetActive(false);
                CostText.SetActive(false);
                return;
            }


            CostIcon.SetActive(true);
            Sprite icon = AGame.LoadIcon(costResource.ID);
            CostIcon.GetComponent<Image>().sprite = icon;
            CostText.SetActive(true);
            CostText.GetComponent<TextMeshProUGUI>().text = costResource.Count.ToString();
        }

    }
}
