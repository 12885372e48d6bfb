/*
 * Fills a dialog with one row per real religion in the world, ordered by global follower count.
 * Opening rewires the close button and calls Refresh, which destroys the previous rows and creates
 * new ones from the game's global religion data. The static GetReligionTooltipAndLocalizedText
 * resolves a religion's display name, birthplace city and controlling nation, falling back to a
 * localized none text. It also builds a multi-line tooltip, and the non-summary format adds global
 * followers and a per-nation breakdown for nations holding it as state religion.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class AReligionOverviewDialog : ADialogBase
    {
        public GameObject CloseButton;
        public GameObject ReligionEntryPrefab;
        public GameObject ReligionEntryContainer;

        protected List<GameObject> ReligionEntries = new List<GameObject>();

        /// <summary>
        /// Listeners are cleared before one is added so repeated opens do not stack close
        /// callbacks. The rows are rebuilt on every open.
        /// </summary>
        public override bool OpenDialog(GameObject target, float visualDelay = 0f)
        {
            bool success = base.OpenDialog(target, visualDelay);

            CloseButton.GetComponent<Button>().onClick.RemoveAllListeners();
            CloseButton.GetComponent<Button>().onClick.AddListener(
                () =>
                {
                    CloseDialog();
                });

            Refresh();

            return success;
        }

        /// <summary>
        /// Rebuilds the rows from scratch on every call, so no old row survives a refresh.
        /// </summary>
        public void Refresh()
        {
            foreach (GameObject entry in ReligionEntries)
            {
                GameObject.Destroy(entry);
            }
            ReligionEntries.Clear();


            // Get global populations by religion.
            Dictionary<string, float> globalRelPops = AGame.Instance.GetGlobalReligionPopulation(false, false);

            List<string> keys = new List<string>();
            keys.AddRange(globalRelPops.Keys);

            // Sorts in descending order of population. Equal populations compare as 0, and
            // List.Sort is not stable, so tied religions may appear in either order.
            keys.Sort(
            delegate (string keyA, string keyB)
            {
                float popsinfoA = globalRelPops[keyA];
                float popsinfoB = globalRelPops[keyB];
                if (popsinfoA > popsinfoB)
                {
                    return -1;
                }
                else if (popsinfoA < popsinfoB)
                {
                    return 1;
                }
                return 0;
            });

            // The first flag differs from the earlier call. These values are read with the same
            // keys and multiplied by 100 in the tooltip, so this dictionary must hold every key of
            // globalRelPops or the indexer throws.
            Dictionary<string, float> globalRelFracs = AGame.Instance.GetGlobalReligionPopulation(true, false);

            foreach (string religionIndex in keys)
            {
                // IDs that fail this check still take part in the sort but get no row.
                if (ACity.IsReligionReal(religionIndex))
                {
                    AReligionInfo infoInterp;
                    AGame.Instance.GetReligionInfo(religionIndex, out infoInterp);

                    // Floors the count; for example, 1234.9 shows as 1234.
                    int religionPop = Mathf.FloorToInt(globalRelPops[religionIndex]);
                    float religionFrac = globalRelFracs[religionIndex];

                    string tooltipText = GetReligionTooltipAndLocalizedText(religionIndex, religionPop, religionFrac,
                        out string religionDisplayName, out string controllerNationText, out string birthplaceName, ToolTipFormat.TTF_Normal);
                    // Resolved again here because the tooltip method returns only text, and the
                    // flag needs the player.
                    int controllerPlayer = AGame.Instance.GetReligionController(religionIndex, out AEntityTile birthLoc);
                    APlayer controller = AGame.Instance.GetPlayer(controllerPlayer);
                    // This fallback affects only the flag; the controller text already uses the
                    // localized none string.
                    if (controller == null)
                    {
                        // Fallback to player 0.
                        controller = AGame.Instance.GetPlayer(0);
                    }

                    GameObject newEntry = GameObject.Instantiate(ReligionEntryPrefab, ReligionEntryContainer.transform);
                    AReligionOverviewEntry entryObj = newEntry.GetComponent<AReligionOverviewEntry>();

                    ReligionEntries.Add(newEntry);

                    entryObj.ReligionIcon.GetComponent<Image>().sprite = infoInterp.LoadSprite();
                    entryObj.ReligionNameText.GetComponent<TMPro.TextMeshProUGUI>().text = religionDisplayName;
                    entryObj.ControllerText.GetComponent<TMPro.TextMeshProUGUI>().text = controllerNationText;
                    entryObj.ControllerFlag.GetComponent<Image>().sprite = controller.GetFlagSprite();
                    entryObj.BirthplaceText.GetComponent<TMPro.TextMeshProUGUI>().text = birthplaceName;
                    entryObj.FollowersText.GetComponent<TMPro.TextMeshProUGUI>().text = religionPop.ToString();
                    entryObj.TooltipPanel.GetComponent<ATooltip>().RawText = tooltipText.ToString();
                }
            }
        }

        public static string cNoneStringKey = "UI-Misc-None";
        /// <summary>
        /// Birthplace comes from the city on the religion's birth tile and controller from the
        /// controlling player's nation name. Either becomes the localized none text when missing,
        /// and for the birthplace also when the name is empty.
        /// </summary>
        public static string GetReligionTooltipAndLocalizedText(string religionID, int relPops, float popFrac,
            out string relDisplayName, out string controllerNationText, out string birthplaceName, ToolTipFormat format)
        {
            int controllerPlayer = AGame.Instance.GetReligionController(religionID, out AEntityTile birthLoc);
            relDisplayName = AGame.Instance.GetReligionDisplayName(religionID);
            birthplaceName = "";
            if (birthLoc != null)
            {
                ACity birthCity = birthLoc.GetCity(false);
                if (birthCity != null)
                {
                    birthplaceName = birthCity.GetDisplayName();
                }
            }
            if (string.IsNullOrEmpty(birthplaceName))
            {
                birthplaceName = AStringTable.Instance.GetString(cNoneStringKey);
            }

            controllerNationText = "";
            APlayer controller = AGame.Instance.GetPlayer(controllerPlayer);
            if (controller != null)
            {
                controllerNationText = controller.GetNationName(true);
            }
            else
            {
                controllerNationText = AStringTable.Instance.GetString(cNoneStringKey);
            }

            // The first three lines are always name, birthplace and controller; only the
            // non-summary format adds the lines below.
            StringBuilder tooltipStr = new StringBuilder();
            string birthplaceStr = string.Format(AStringTable.Instance.GetString("UI-ReligionOverview-TooltipBirthplaceFormat"), birthplaceName);
            string controllerStr = string.Format(AStringTable.Instance.GetString("UI-ReligionOverview-TooltipControllerFormat"), controllerNationText);
            // Converts the fraction to a percentage, so 0.253 is passed as 25.3.
            string globalPopsStr = string.Format(AStringTable.Instance.GetString("UI-ReligionOverview-GlobalFollowersFormat"), 
                relPops.ToString(), (popFrac * 100));
            tooltipStr.AppendLine(relDisplayName);
            tooltipStr.AppendLine(birthplaceStr);
            tooltipStr.AppendLine(controllerStr);
            if (format != ToolTipFormat.TTF_Summary)
            {
                tooltipStr.AppendLine(globalPopsStr);

                List<int> playersWithStateReligion = AGame.Instance.GetPlayersWithStateReligion(religionID);
                if (playersWithStateReligion != null && playersWithStateReligion.Count > 0)
                {
                    tooltipStr.AppendLine("<sprite name=\"IconLineBreak\">");

                    // Counts are floored per player. Players that GetPlayer cannot resolve get no
                    // entry and sort as 0.
                    Dictionary<int, int> relPopByFollower = new Dictionary<int, int>();
                    List<int> playerIndices = new List<int>();
                    playerIndices.AddRange(playersWithStateReligion);

                    foreach (int playerIdx in playersWithStateReligion)
                    {
                        APlayer player = AGame.Instance.GetPlayer(playerIdx);
                        if (player != null)
                        {
                            player.GetPopulationByReligion(religionID, true, out float popPos, out float popNeg);
                            int relPopsInt = Mathf.FloorToInt(popPos);
                            relPopByFollower.Add(playerIdx, relPopsInt);
                        }
                    }

                    // Sorts by follower count in ascending order, with the player index breaking
                    // ties. Example: players 3 (50), 1 (200) and 2 (50) sort as 2, 3, 1.
                    playerIndices.Sort((plrA, plrB) =>
                    {
                        int relPopsPlrA = 0, relPopsPlrB = 0;
                        if (relPopByFollower.ContainsKey(plrA))
                        {
                            relPopsPlrA = relPopByFollower[plrA];
                        }
                        if (relPopByFollower.ContainsKey(plrB))
                        {
                            relPopsPlrB = relPopByFollower[plrB];
                        }

                        if (relPopsPlrA < relPopsPlrB)
                        {
                            return -1;
                        }
                        else if (relPopsPlrA > relPopsPlrB)
                        {
                            return 1;
                        }
                        return plrA.CompareTo(plrB);
                    });

                    // Whatever the listed nations do not account for goes to the final line.
                    // Example: 1000 global followers minus 50, 50 and 200 leaves 700.
                    int remainingRelPops = relPops;
                    foreach (int playerIdx in playerIndices)
                    {
                        APlayer player = AGame.Instance.GetPlayer(playerIdx);
                        if (player != null)
                        {
                            // Reading the indexer directly works because only players that passed
                            // the same null check were added above.
                            int relPopsInt = relPopByFollower[playerIdx];
                            remainingRelPops -= relPopsInt;
                            string controllerFollowers = string.Format(AStringTable.Instance.GetString("UI-ReligionOverview-NationFollowersFormat"),
                                player.GetNationName(true), relPopsInt.ToString());
                            tooltipStr.AppendLine(controllerFollowers);
                        }
                    }

                    string otherFollowers = string.Format(AStringTable.Instance.GetString("UI-ReligionOverview-OtherNationsFormat"),
                        remainingRelPops);
                    tooltipStr.AppendLine(otherFollowers);
                }
            }
            return tooltipStr.ToString();
        }
    }
}
