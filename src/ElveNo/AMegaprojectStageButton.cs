/*
 * Represents one stage button of a megaproject. It stores the project and stage IDs, shows the
 * stage's icon and label, and fills up to two faction reward badges. It also keeps a row of player
 * flags under FlagAnchor. AddFlag tracks each flag it creates in CreatedFlags so that
 * RemoveAllFlags can destroy them. Calling AddFlag again without RemoveAllFlags adds more flags
 * instead of replacing them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace ElveNo
{
    public class AMegaprojectStageButton : MonoBehaviour
    {
        public string ProjectID;
        public string StageID;
        public GameObject ButtonObj;
        public GameObject Icon;
        public GameObject Label;
        public GameObject LockObj;
        public GameObject UnlockObj;

        public GameObject FactionReward1;
        public GameObject FactionReward2;
        public GameObject FlagPrefab;
        public GameObject FlagAnchor;

        /// <summary>
        /// Holds every flag instance created under FlagAnchor until RemoveAllFlags destroys it.
        /// </summary>
        protected List<GameObject> CreatedFlags = new List<GameObject>();

        public void Setup(string projectID, string stageID, bool isStageUnlocked, Sprite stageIconSprite, string stageLabelText)
        {
            ProjectID = projectID;
            StageID = stageID;
            Label.GetComponent<TextMeshProUGUI>().text = stageLabelText;

            SetStageIcon(stageIconSprite);
        }

        public void SetStageIcon(Sprite stageIconSprite)
        {
            Icon.GetComponent<Image>().sprite = stageIconSprite;
        }

        /// <summary>
        /// rewardIndex 0 fills FactionReward1 and 1 fills FactionReward2. The displayed ordinal is
        /// rewardIndex + 1, so index 0 reads as the first. An empty faction government hides icon
        /// slot 3; otherwise the faction sprite goes into slot 0 and slot 3 is shown. The tooltip
        /// joins the ordinal with the nation name of player number factionPlayerNum.
        /// </summary>
        public void ShowFactionReward(int rewardIndex, string factionGov, int factionPlayerNum)
        {
            GameObject factionReward = null;

            if (rewardIndex == 0)
                factionReward = FactionReward1;
            else if (rewardIndex == 1)
                factionReward = FactionReward2;

            factionReward.SetActive(true);

            var simpleDisplayElement = factionReward.GetComponent<ASimpleDisplayElement>();
            string ordinalNumber = AGame.GetOrdinalText(rewardIndex + 1);
            simpleDisplayElement.SetText(ordinalNumber);
            
            if (string.IsNullOrEmpty(factionGov))
            {
                simpleDisplayElement.SetIconVisibility(3, false, null, true);
            }
            else
            {
                Sprite factionIcon = AFactionManager.Instance.GetFactionSprite(factionGov);
                simpleDisplayElement.SetIconSprite(factionIcon, 0);
                simpleDisplayElement.SetIconVisibility(3, true, null, true);
            }

            var tooltip = simpleDisplayElement.ButtonRedirector.GetComponent<ATooltip>();
            var factionPlayer = AGame.Instance.GetPlayer(factionPlayerNum);
            string tooltipText = string.Format(AStringTable.Instance.GetString("UI-Megaprojects-FactionRewardTooltipFormat"), ordinalNumber, factionPlayer.GetNationName(true));
            tooltip.RawText = tooltipText;

        }

        public void RemoveAllFlags()
        {
            foreach(GameObject flagObj in CreatedFlags)
            {
                Destroy(flagObj);
            }
            // Clearing the list after destroying the flags keeps it from holding destroyed
            // objects.
            CreatedFlags.Clear();
        }

        public void AddFlag(APlayer forPlayer)
        {
            var createdFlag = Instantiate(FlagPrefab, FlagAnchor.transform);
            var flagSimpleDisplayElem = createdFlag.GetComponent<ASimpleDisplayElement>();
            Sprite flag = forPlayer.GetFlagSprite();
            flagSimpleDisplayElem.SetIconSprite(flag, 0);
            CreatedFlags.Add(createdFlag);
        }
    }
}
