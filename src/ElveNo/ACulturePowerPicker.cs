/*
 * A picker for culture powers. It first shows one lens button per domain XP type; once a lens is
 * chosen, it lists the current player's unlocked powers of up to two power types for that domain.
 * Reset runs the one-time SafeInit, sets the lens and calls Refresh. Lens clicks toggle
 * ActivePowerLens and call Refresh, which destroys and rebuilds the power buttons. Buttons past
 * OverflowLimit go to an overflow panel. Clicking a usable power clears its reminder and enters
 * targeting mode. The static tooltip and button-configuration helpers can also be called from
 * outside the picker.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class ACulturePowerPicker : MonoBehaviour
    {
        //assigned in Editor
        public GameObject LensButtonPrefab;
        public GameObject LensButtonPanel;
        public GameObject PowerButtonPrefab;
        public GameObject PowerButtonPanel;
        public GameObject PowerButtonPanelOverflow;
        public GameObject PickerHelpText;
        public GameObject PickerCloseButton;
        /// <summary>
        /// Power buttons numbered 1..OverflowLimit go into PowerButtonPanel, and later ones go into
        /// PowerButtonPanelOverflow.
        /// </summary>
        public int OverflowLimit = 8;

        /// <summary>
        /// An empty string means no lens is selected, so the lens buttons show and no power buttons
        /// exist. Otherwise it holds a full domain type string, matching a LensButtons key.
        /// </summary>
        public string ActivePowerLens;
        /// <summary>
        /// When true, CreateLensButtons builds no lens buttons, so only a lens passed to Reset can
        /// produce power buttons.
        /// </summary>
        public bool LimitedMode = false;
        public CulturePowerType PowerTypeFilter = CulturePowerType.CPT_Culture;
        /// <summary>
        /// A second power type to list after the first. CPT_None skips the second query.
        /// </summary>
        public CulturePowerType PowerTypeFilter2 = CulturePowerType.CPT_None;

        /// <summary>
        /// Keyed by the full domain type string, the same value stored in ActivePowerLens and
        /// passed to OnLensButtonClicked.
        /// </summary>
        Dictionary<string, GameObject> LensButtons = new Dictionary<string, GameObject>();
        List<GameObject> PowerButtons = new List<GameObject>();

        /// <summary>
        /// Makes SafeInit run its body once, so lens buttons and the close listener are not created
        /// twice.
        /// </summary>
        bool HasInitted = false;

        private void SafeInit()
        {
            if (HasInitted)
                return;

            HasInitted = true;

            // Lens buttons must exist before Refresh, which iterates LensButtons.
            CreateLensButtons();
            

            if (PickerHelpText != null)
            {
                TextMeshProUGUI txt = PickerHelpText.GetComponent<TextMeshProUGUI>();
                string desc = AStringTable.Instance.GetString("UI-CommandColumnModuleDomains-PickerHelpText");
                txt.text = desc;
            }

            if (PickerCloseButton != null)
            {
                Button btn = PickerCloseButton.GetComponent<Button>();
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(delegate ()
                {
                    OnPickerCloseButtonClicked(true);
                });
            }
        }

        void CreateLensButtons()
        {
            // Destroys any earlier lens buttons so a rebuild does not duplicate them.
            foreach(GameObject go in LensButtons.Values)
            {
                Destroy(go);
            }
            LensButtons.Clear();
            if(LimitedMode)
            {
                return;
            }
            // One lens button is created for each entry in the current player's DomainXPTypes, in
            // that order.
            ADomainManager dm = AGame.Instance.CurrPlayer.GetComponent<ADomainManager>();
            foreach(string iterDomain in dm.DomainXPTypes)
            {

                GameObject newLensBtnObj = Instantiate(LensButtonPrefab, LensButtonPanel.transform);
                Button btn = newLensBtnObj.GetComponent<Button>();
                btn.onClick.AddListener
                (
                    delegate ()
                    {
                        // iterDomain is the foreach variable, captured per iteration, so each
                        // button reports its own domain.
                        OnLensButtonClicked(iterDomain);
                    }
                );

                // Drops the first cDomainRoot.Length characters: a domain type made of the root
                // followed by X yields X, used in the keys UI-CulturePowerLens-X and
                // UI-CulturePowerLens-X-Tooltip.
                string lensName = iterDomain.Remove(0, ADomainManager.cDomainRoot.Length);

                TextMeshProUGUI text = newLensBtnObj.transform.Find("ButtonText").GetComponent<TextMeshProUGUI>();
                text.text = AStringTable.Instance.GetString("UI-CulturePowerLens-" + lensName);

                ATooltip tip = newLensBtnObj.GetComponent<ATooltip>();
                string tipTag = string.Format("UI-CulturePowerLens-{0}-Tooltip", lensName);
                tip.RawText = AStringTable.Instance.GetString(tipTag);
                LensButtons.Add(iterDomain, newLensBtnObj);
            }
        }

        /// <summary>
        /// The default empty lens returns the picker to the lens view.
        /// </summary>
        public void Reset(string powerLens = "")
        {
            SafeInit();
            ActivePowerLens = powerLens;
            Refresh();
        }

        public void Refresh()
        {
            APlayer p = AGame.Instance.CurrPlayer;

            ADomainManager dm = p.GetComponent<ADomainManager>();

            ClearPowerButtons();
            // Every refresh clears the player's selected culture power and all power buttons
            // before rebuilding.
            p.SetSelectedCulturePower("");


            //no power lens selected
            if (ActivePowerLens == "")
            {
                //enable opening this dialog no matter what for push-to-culture (could have no powers unlocked)

                foreach (string lens in LensButtons.Keys)
                {
                    GameObject btnObj = LensButtons[lens];

                    //unconditionally shows the lens buttons
                    btnObj.SetActive(true);

                    TextMeshProUGUI txt = btnObj.transform.Find("ButtonText").GetComponent<TextMeshProUGUI>();

                    //domain not unlocked, lock up
                    if (!dm.IsDomainUnlocked(lens))
                    {
                        // Locking disables only the Button component and tints it. The object
                        // stays visible, so locked domains still show.
                        Color c = new Color(0.2f, 0.2f, 0.2f, 1f);

                        btnObj.GetComponent<Button>().enabled = false;
                        btnObj.GetComponent<Image>().color = c;
                        txt.color = Color.gray;
                    }
                    else
                    {
                        // Lens buttons persist across refreshes, so this branch re-enables and
                        // resets colors on a domain unlocked since the last refresh.
                        btnObj.GetComponent<Button>().enabled = true;
                        btnObj.GetComponent<Image>().color = Color.white;
                        txt.color = Color.white;
                    }
                }
            }
            //power lens selected, filter
            else
            {
                // With a lens selected, every other lens button is hidden. The active one stays
                // visible so clicking it again deselects it through OnLensButtonClicked.
                CreatePowerButtons(ActivePowerLens);

                foreach (string lens in LensButtons.Keys)
                {
                    GameObject lensBtnObj = LensButtons[lens];

                    if (lens == ActivePowerLens)
                    {
                        lensBtnObj.SetActive(true);
                    }
                    else
                    {
                        lensBtnObj.SetActive(false);
                    }
                }
            }
        }

        void CreatePowerButtons(string forDomain)
        {
            ClearPowerButtons();
            PowerButtonPanel.SetActive(true);
            ACulturePowerManager powerManager = AGame.Instance.CurrPlayer.GetComponent<ACulturePowerManager>();

            APlayer plr = AGame.Instance.CurrPlayer;

            List<string> powerList = new List<string>();
            // The results for PowerTypeFilter come first; powers of PowerTypeFilter2 are appended
            // after them.
            powerManager.GetUnlockedCulturePowers(powerList, forDomain, PowerTypeFilter, CulturePowerType.CPT_None);

            //if 2nd -> None, do not include
            if(PowerTypeFilter2 != CulturePowerType.CPT_None)
            {
                List<string> secondPowerList = new List<string>();
                powerManager.GetUnlockedCulturePowers(secondPowerList, forDomain, PowerTypeFilter2, CulturePowerType.CPT_None);

                //add to first list
                powerList.AddRange(secondPowerList);
            }
            // The counter is 1-based. With OverflowLimit 8 and 10 powers, entries 1–8 go to the
            // main panel, and 9 and 10 go to the overflow panel, which is then shown.
            int powerPanelEntryCounter = 0;

            foreach (string iterPower in powerList)
            {
                powerPanelEntryCounter++;

                //which panel? active or overflow
                GameObject buttonContainerToSpawnIn = PowerButtonPanel;

                if(powerPanelEntryCounter>OverflowLimit)
                {
                    buttonContainerToSpawnIn = PowerButtonPanelOverflow;
                }

                GameObject btnObj = Instantiate(PowerButtonPrefab, buttonContainerToSpawnIn.transform);

                //either a direct power button prefab or a plain button setup for this listing

                ADirectPowerButton dpb = null;

                dpb = btnObj.GetComponent<ADirectPowerButton>();

                Button btn = null;

                //proper direct power button setup
                if (dpb != null)
                {
                    // A direct power button configures itself; the out value from Setup is not
                    // used here.
                    dpb.Setup(iterPower, out bool ignore);

                    btn = dpb.PowerButton.GetComponent<Button>();
                }
                //prefab not set up as a direct power button
                else
                {
                    btn = btnObj.GetComponent<Button>();


                    // A plain prefab is configured with no target object, so the tooltip and
                    // colors are built for no specific target.
                    ConfigurePowerButton(btnObj, plr, powerManager.GetCulturePower(iterPower), null);
                }

                if (btn != null)
                {
                    btn.onClick.AddListener
                    (
                        delegate ()
                        {
                            // The power is looked up by ID again at click time and not when the
                            // button was built.
                            OnPowerButtonClicked(powerManager.GetCulturePower(iterPower));
                        }
                    );
                }

                // Tracked so that ClearPowerButtons can destroy it on the next rebuild.
                PowerButtons.Add(btnObj);
            }
            // The overflow panel was hidden by ClearPowerButtons and is shown again only when some
            // entry went past OverflowLimit.
            if(powerPanelEntryCounter>OverflowLimit)
            {
                PowerButtonPanelOverflow.SetActive(true);
            }
        }

        /// <summary>
        /// Hides both panels as well. CreatePowerButtons shows the main panel again, and the
        /// overflow panel only when needed.
        /// </summary>
        void ClearPowerButtons()
        {
            foreach(GameObject go in PowerButtons)
            {
                Destroy(go);
            }

            PowerButtons.Clear();
            PowerButtonPanel.SetActive(false);
            PowerButtonPanelOverflow.SetActive(false);
        }

        /// <summary>
        /// Clicking the active lens clears it; clicking any other lens selects it and plays the
        /// selection sound. Refresh then rebuilds either view.
        /// </summary>
        void OnLensButtonClicked(string domainType)
        {
            ClearPowerButtons();

            //deselect
            if (ActivePowerLens.CompareTo(domainType) == 0)
            {
                ActivePowerLens = "";
            }
            //select
            else
            {
                ActivePowerLens = domainType;

                ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXPowerPickerLensSelected);
            }

            Refresh();
        }

        void OnPowerButtonClicked(ACulturePower clickedPower)
        {
            //this was a click to set a reminder for this button
            if (AInputHandler.GetHotkey(HotkeyType.SetReminder))
            {
                return;
            }

            // Even when the power is not usable, the click does nothing beyond the early checks;
            // targeting starts only when the power can be used.
            APlayer plr = AGame.Instance.GetVisualizedPlayer();

            if (plr.CanUseCulturePower(clickedPower))
            {
                //remove any alert for this power
                string alertFindStr = plr.GetReminderKey(PlayerReminderType.PRT_DirectPower, clickedPower.ID);

                // The reminder alert and reminder status for this direct power are cleared before
                // targeting starts, so a used power leaves no pending reminder.
                AAlertManager.Instance.ClearMatchingAlertTypeByParam(AGameAlertType.GAT_PlayerReminder, alertFindStr, plr.PlayerNum);
                plr.SetReminderStatus(alertFindStr, PlayerReminderStatus.PRS_None);

                AUIManager.Instance.EnterPowerTargetingMode(clickedPower.ID);
            }
        }

        public void OnPickerCloseButtonClicked(bool playSound = false)
        {
            if(playSound)
                ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXPowerPickerClosed);

            // Hidden first, then Reset with an empty lens, so the next time the picker opens it
            // starts on the lens view with no power buttons.
            gameObject.SetActive(false);
            Reset();
        }

        //Builds the tooltip shown on power buttons, also used by direct power button prefabs
        public static void GetPowerButtonTooltip(StringBuilder powerTooltipSB, APlayer plr, ACulturePower forPower, GameObject targetObj, 
            out bool isOnCooldown, out bool canPay)
        {
            // canPay stays true unless some cost cannot be paid. isOnCooldown is set only when
            // CheckPowerCooldown fails.
            canPay = true;
            isOnCooldown = false;

            ACulturePowerManager powerManager = plr.GetComponent<ACulturePowerManager>();

            string powerTooltipStr = forPower.GetTooltip(powerManager, plr, targetObj, ToolTipFormat.TTF_Verbose);
            // Target markup is resolved without a card, so the text reads without a target
            // context.
            if (ATextVariableResolver.HasTargetMarkup(powerTooltipStr))
            {
                powerTooltipStr = ATextVariableResolver.ResolveVariablesWithoutCard(powerTooltipStr);
            }
            powerTooltipSB.AppendLine(powerTooltipStr);

            powerTooltipSB.AppendLine();


            #region cooldown
            //Cooldown
            if (!plr.CheckPowerCooldown(forPower, out int cooldownRemaining))
            {
                string tooltipFormat = "Game-Misc-PowerCooldownTooltip";

                string tooltipStr = AStringTable.Instance.GetString(tooltipFormat);

                powerTooltipSB.AppendLine(string.Format(tooltipStr, cooldownRemaining));
                isOnCooldown = true;
            }
            //Cooldown for power
            else if (forPower.Cooldown != 0)
            {
                powerTooltipSB.AppendLine(string.Format(AStringTable.Instance.GetString("UI-CulturePower-Cooldown-Tooltip"), forPower.Cooldown));
            }
            #endregion


            //CanUseCulturePower errors
            if (!plr.CanUseCulturePower(forPower))
            {
                // The failure text is appended for any reason CanUseCulturePower rejects the
                // power, independent of the cooldown and cost checks.
                string canUsePowerFailureText = plr.GetCanUseCulturePowerFailureText(forPower);
                powerTooltipSB.AppendLine(canUsePowerFailureText);
            }

            #region expiration age
            //Expiration age
            int daysRemaining = forPower.ParamHelper.GetFloatParamAsInt(ACulturePowerManager.cExpirationAge);
            // Zero or negative means no expiration, so no line is added.
            if (daysRemaining > 0)
            {
                string daysLeftText = AStringTable.Instance.GetString("Game-Culture-ExpirationAgeFormat");
                string ageLeftText = AUIHelpers.GetAgeText(daysRemaining);
                string completeText = string.Format(daysLeftText, ageLeftText);
                powerTooltipSB.AppendLine(completeText);
            }
            #endregion


            // Cost lines appear only when GetCostsForCulturePower returns true.
            if (powerManager.GetCostsForCulturePower(forPower.ID, plr, out List<AResourceEntry> costs))
            {
                foreach (AResourceEntry iterCost in costs)
                {
                    bool success = plr.CanPay(iterCost, false);
                    string colorOverride = "";
                    string colorEndOverride = "";
                    // An unaffordable cost is wrapped in red color tags. The format string
                    // receives the open tag, the cost markup and the close tag as arguments 0, 1
                    // and 2.
                    if (!success)
                    {
                        canPay = false;
                        colorOverride = "<color=\"red\">";
                        colorEndOverride = "</color>";
                    }

                    powerTooltipSB.AppendLine(string.Format(AStringTable.Instance.GetString("UI-CulturePower-Cost-Tooltip"), colorOverride,
                        iterCost.GetDisplayWithMarkup(true), colorEndOverride));
                }
            }

            // Only direct powers get the reminder-hotkey hint, which matches the SetReminder check
            // in OnPowerButtonClicked.
            if (forPower.PowerType == CulturePowerType.CPT_Direct)
            {
                powerTooltipSB.AppendLine("");
                powerTooltipSB.AppendLine(AOptionsManager.GetFormatedStringForHotkey("UI-Tooltip-ReminderAction", HotkeyType.SetReminder));
            }
        }

        /// <summary>
        /// Sets the button's tooltip, tint, enabled state and icon or label from the same checks
        /// the tooltip uses.
        /// </summary>
        public static void ConfigurePowerButton(GameObject buttonObj, APlayer plr, ACulturePower forPower, GameObject targetObj)
        {
            ACulturePowerManager powerManager = plr.GetComponent<ACulturePowerManager>();

            StringBuilder powerTooltipSB = new StringBuilder();
            string textStrFormat = "Game-Culture-" + forPower.ID + "-DisplayName";

            string powerDisplayStr = AStringTable.Instance.GetString(textStrFormat);

            #region tooltip creation
            GetPowerButtonTooltip(powerTooltipSB, plr, forPower, targetObj, out bool isOnCooldown, out bool canPay);
            #endregion

            #region feedback/disabling
            //button = disable/alert | text = feedback about why its disabled

            if (isOnCooldown)
            {
                // A cooldown tints the button and icon blue and disables the button. The red check
                // below runs afterward, so a power that is both cooling down and unusable or
                // unaffordable ends up red.
                Color cooldown = AGame.GetColorFromHex("#00B1FF");

                buttonObj.GetComponent<Image>().color = cooldown;
                buttonObj.transform.Find("IconImage").GetComponent<Image>().color = cooldown;

                buttonObj.GetComponent<Button>().enabled = false;
            }

            bool canUsePower = plr.CanUseCulturePower(forPower);
            Color textColor = Color.white;

            //cannot pay/other disable
            if (!canPay || !canUsePower)
            {
                Color alert = Color.red;

                buttonObj.GetComponent<Image>().color = alert;
                buttonObj.transform.Find("IconImage").GetComponent<Image>().color = alert;

                buttonObj.GetComponent<Button>().enabled = false;

                textColor = Color.red;
            }
            #endregion

            #region icon configuration
            //feedback - icons
            TextMeshProUGUI text = buttonObj.transform.Find("ButtonText").GetComponent<TextMeshProUGUI>();

            // Without an icon, the display name is shown in the text color chosen above. With an
            // icon, the text is hidden, so the red text color has no visible effect.
            Sprite forPowerIcon = powerManager.GetIconForPower(forPower.ID);

            if (forPowerIcon == null)
            {
                text.text = powerDisplayStr;
                text.color = textColor;
            }
            else
            {
                text.gameObject.SetActive(false);

                Transform iconTransform = buttonObj.transform.Find("IconImage");
                if (iconTransform != null)
                {
                    iconTransform.gameObject.SetActive(true);
                    iconTransform.GetComponent<Image>().sprite = forPowerIcon;
                }

            }
            #endregion

            ATooltip powerTT = buttonObj.GetComponent<ATooltip>();
            powerTT.RawText = powerTooltipSB.ToString();
        }

    }
}
