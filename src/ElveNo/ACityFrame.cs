/*
 * Draws the frame shown over a city in the world: name, population, flag, religion, status icons
 * and icons for units deployed there, all rebuilt from the city's current state. SetCity binds the
 * frame to a city, anchors it to the city's location when an AWorldOverlay is present, wires a
 * click to select the city, then calls Refresh. Refresh is the single redraw path. It hides every
 * status icon, re-enables each one only when its condition holds, then hands off to the flag,
 * religion and deployed-unit helpers. Tooltip text is built from AStringTable format strings
 * filled with values from the city's and the players' game data.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{


    public class ACityFrame : MonoBehaviour
    {
        /// <summary>
        /// Set by SetCity and read by every other member, so SetCity must run before Refresh or any
        /// helper.
        /// </summary>
        public ACity City;
        public GameObject CityNameText;
        public GameObject CityFrameImage;
        public GameObject PopulationDisplayText;
        public GameObject FlagImage;
        public GameObject ReligionDisplay;
        public GameObject DeployedUnitPrefab;
        public GameObject ExtraIconPanel;
        public GameObject ReligionsPanel;
        public GameObject StatusSiege;
        public GameObject StatusDefenderInjured;
        public GameObject StatusCanDoCityAttack;
        public GameObject StatusUnrest;
        public GameObject StatusUnrestDelta1;
        public GameObject StatusUnrestDelta2;
        public GameObject StatusApprenticeClaimed;
        public GameObject StatusOutbreak;
        public GameObject StatusOutbreakSprite;

        /// <summary>
        /// Looked up on this object in SetCity; it stays null when the prefab has no AWorldOverlay,
        /// and the frame is then not anchored to the city's location.
        /// </summary>
        public AWorldOverlay WorldOverlay;

        /// <summary>
        /// Icons created by ConfigureDeployedUnits. This list owns them, and each refresh destroys
        /// and clears them before building new ones.
        /// </summary>
        protected List<GameObject> DeployedUnitIcons = new List<GameObject>();

        /// <summary>
        /// String table keys for the flag tooltip; the chosen format receives the nation name as
        /// argument {0}.
        /// </summary>
        public static string cFlagButtonTooltip_SameNation = "UI-CityFlagButtonTooltip-SameNation";
        public static string cFlagButtonTooltip_OtherNation = "UI-CityFlagButtonTooltip-OtherNation-0";

        /// <summary>
        /// Prefix joined to a game data key to build the per-player key checked before the
        /// apprentice-claimed icon is shown.
        /// </summary>
        public static string cVisualizeRegionStatusRoot = "VisualizeRegionStatus-";



        public void SetCity(ACity c)
        {
            City = c;
            WorldOverlay = GetComponent<AWorldOverlay>();
            if (WorldOverlay != null)
            {
                WorldOverlay.SetWorldAnchor(City.GetLocation());
            }


            // The tile is read once here and captured by the click listener, so a click selects
            // this city's tile and opens it on the Workers tab.
            AEntityTile cityTile = City.GetTile();

            GetComponent<Button>().onClick.AddListener(() =>
            {
                AInputHandler.Instance.DoCitySelection(cityTile, ACityPanelTabMode.CPTM_Workers);
            });

            Refresh();
        }

        public void Refresh()
        {
            AEntityTile tile = City.GetTile();
            TextMeshProUGUI cityNameTMP = CityNameText.GetComponent<TextMeshProUGUI>();

            cityNameTMP.text = tile.GetEntityName();
            // Names the GameObject after the city, which makes frames distinguishable in the scene
            // hierarchy.
            name = "CityFrame: " + cityNameTMP.text;

            int pop = City.GetPopulation(false);
            string popText = "";
            popText = pop.ToString();
            PopulationDisplayText.GetComponent<TextMeshProUGUI>().text = popText;

            string popTooltipText = "";
            // Vassal cities get the integration-progress text with the population breakdown
            // appended, and other cities get only the breakdown. isVassal is reused below to skip
            // the unrest-delta arrows.
            bool isVassal = City.IsVassal();
            if (isVassal)
            {
                popTooltipText = ConfigureVassalTooltip();
            }
            else
            {
                popTooltipText = ConfigurePopulationTooltip();
            }

            // The tooltip component on the frame image is optional; without it, the text is
            // computed and not shown.
            ATooltip popTT = CityFrameImage.GetComponent<ATooltip>();
            if (popTT != null)
            {
                popTT.RawText = popTooltipText;
            }



            ConfigureCityFlag();

            // Every status icon is hidden first and re-enabled below only when its condition
            // holds, so an icon set by an earlier Refresh disappears once its condition ends. The
            // apprentice and outbreak icons are null-checked because those fields may be
            // unassigned.
            StatusSiege.SetActive(false);
            StatusDefenderInjured.SetActive(false);
            StatusCanDoCityAttack.SetActive(false);
            StatusUnrest.SetActive(false);
            StatusUnrestDelta1.SetActive(false);
            StatusUnrestDelta2.SetActive(false);

            if (StatusApprenticeClaimed != null)
            {
                StatusApprenticeClaimed.SetActive(false);
            }

            if (StatusOutbreak != null)
            {
                StatusOutbreak.SetActive(false);
            }



            // The city-attack icon is offered only on cities of the visualized player, and only
            // when the city has the attack building action and an attack is available.
            if (City.PlayerNum == AGame.Instance.GetVisualizedPlayerNum())
            {
                string attackName = ACity.cCityAttackCardName;
                if (City.HasBuildingAction(attackName) && City.HasCityAttackAvailable(true))
                {
                    StatusCanDoCityAttack.SetActive(true);

                    string toolTipText = AStringTable.Instance.GetString("UI-CityFrame-CityAttackAvailable");
                    StatusCanDoCityAttack.GetComponent<ATooltip>().RawText = toolTipText;
                }
            }



            // The city's own game data, read below for the siege buff tooltip and the apprentice
            // flag.
            AGameData localData = City.GetComponent<AGameData>();

            if (City.HasSiegeDebuff())
            {
                StatusSiege.SetActive(true);

                string siegeID = ACity.GetSiegeDebuffID();
                // The siege tooltip comes from the buff stored under the siege debuff ID in the
                // city's game data.
                string flowerText = localData.FindExistingBuff(siegeID).GetTooltipText();

                ATooltip tt = StatusSiege.GetComponent<ATooltip>();
                if (tt != null)
                {
                    tt.RawText = flowerText;
                }
                else
                {
                    ALogger.LogWarning(string.Format("StatusSiege {0} has no ATooltip component!", StatusSiege));
                }
            }

            if (City.HasInjuredDefenders())
            {
                // The tile writes the defender status text into a new builder, and that text
                // becomes the tooltip.
                StringBuilder sb = new StringBuilder();
                tile.AddDefenderStatusTooltipText(sb);

                StatusDefenderInjured.SetActive(true);
                ATooltip tt = StatusDefenderInjured.GetComponent<ATooltip>();
                if (tt != null)
                {
                    tt.RawText = sb.ToString();
                }

            }

            // An unrest level of 0 or below leaves the icon hidden. A positive level picks the
            // city's icon for that level and fills the format with it; for example, level 2 is
            // passed as {0} = 2.
            int unrestLevel = City.GetUnrestLevel();
            if (unrestLevel > 0)
            {
                StatusUnrest.SetActive(true);
                ASimpleDisplayElement unrestDE = StatusUnrest.GetComponent<ASimpleDisplayElement>();

                Sprite unrestSprite = City.GetUnrestIcon(unrestLevel);
                unrestDE.SetIconSprite(unrestSprite);


                string toolTipFormat = AStringTable.Instance.GetString("UI-CityFrame-UnrestFormat");

                ATooltip tt = unrestDE.ButtonRedirector.GetComponent<ATooltip>();
                if (tt != null)
                {
                    tt.RawText = string.Format(toolTipFormat, unrestLevel);
                }
            }


            // The apprentice icon needs two flags to be true: the visualized player's value under
            // cVisualizeRegionStatusRoot plus the apprentice key, and the city's own value under
            // the apprentice key alone. With no visualized player, it stays hidden.
            APlayer localPlayer = AGame.Instance.GetVisualizedPlayer();
            if (localPlayer != null)
            {
                AGameData playerGameData = localPlayer.GetComponent<AGameData>();
                string apprenticeKey = APlayerAI.cApprenticeGenerated;
                string playerKey = cVisualizeRegionStatusRoot + apprenticeKey;
                bool playerValue = playerGameData.GetFloatValueAsBool(playerKey);

                bool hasValue = localData.GetFloatValueAsBool(apprenticeKey);

                if (playerValue && hasValue && StatusApprenticeClaimed != null)
                {
                    // StatusApprenticeClaimed is null-checked here as it is above, since the
                    // prefab may lack it.
                    StatusApprenticeClaimed.SetActive(true);
                }
            }




            // A null sprite means there is no outbreak to show. Otherwise outbreakScale fills the
            // tooltip format, and the sprite goes on the child image before the icon is enabled.
            int outbreakScale;
            Sprite outbreakSprite = City.GetOutbreakSprite(out outbreakScale);
            if (StatusOutbreak != null && outbreakSprite != null)
            {
                string tooltip = string.Format(AStringTable.Instance.GetString("UI-Misc-OutbreakCityFrameTooltipFormat"), outbreakScale);
                StatusOutbreak.GetComponent<ATooltip>().RawText = tooltip;
                StatusOutbreakSprite.GetComponent<Image>().sprite = outbreakSprite;
                StatusOutbreak.SetActive(true);
            }




            // Vassals get no unrest-delta arrows. A delta at or above cUnrestDeltaThresholdHigh
            // shows the second arrow, a positive delta below it shows the first, and zero or a
            // negative delta shows neither. At most one arrow is enabled, and the tooltip is
            // fetched only when one is.
            if (!isVassal)
            {
                float unrestDelta = City.GetUnrestDelta();
                bool show1 = false;
                bool show2 = false;

                if (unrestDelta >= ACity.cUnrestDeltaThresholdHigh)
                {
                    show2 = true;
                }
                else if (unrestDelta > 0)
                {
                    show1 = true;
                }

                string deltaTooltip = "";
                if (show1 || show2)
                {
                    deltaTooltip = City.GetUnrestDeltaTooltip();
                }

                if (show1)
                {
                    StatusUnrestDelta1.SetActive(true);
                    StatusUnrestDelta1.GetComponent<ASimpleDisplayElement>().ButtonRedirector.GetComponent<ATooltip>().RawText = deltaTooltip;
                }
                else if (show2)
                {
                    StatusUnrestDelta2.SetActive(true);
                    StatusUnrestDelta2.GetComponent<ASimpleDisplayElement>().ButtonRedirector.GetComponent<ATooltip>().RawText = deltaTooltip;
                }
            }

            // Religion and deployed units are redrawn on every Refresh, after the status icons.
            ConfigureReligionDisplay();
            ConfigureDeployedUnits();
        }

        /// <summary>
        /// Sets the flag sprite from the owning player, a tooltip whose format depends on whether
        /// that player is the visualized one, and the flag's click handler.
        /// </summary>
        protected void ConfigureCityFlag()
        {
            Image flagImage = FlagImage.GetComponent<Image>();

            APlayer plr = City.GetPlayer();
            flagImage.sprite = plr.GetFlagSprite();

            ATooltip tt = flagImage.GetComponent<ATooltip>();
            if (tt != null)
            {
                string nationName = plr.GetNationName(true);
                bool isSameNation = plr.PlayerNum == AGame.Instance.GetVisualizedPlayerNum();

                string ttFormat = AStringTable.Instance.GetString(isSameNation ? cFlagButtonTooltip_SameNation : cFlagButtonTooltip_OtherNation);
                tt.RawText = string.Format(ttFormat, nationName);
            }

            Button flagButton = FlagImage.GetComponent<Button>();
            if (flagButton != null)
            {
                // Listeners are cleared first because Refresh calls this every time; without the
                // clear, each refresh would add another handler, and one click would open
                // diplomacy several times.
                flagButton.onClick.RemoveAllListeners();
                flagButton.onClick.AddListener(() =>
                {
                    // plr is captured here, so the click acts on the player who owned the city at
                    // the last refresh.
                    OnFlagButtonClicked(plr.PlayerNum);
                });
            }
        }

        /// <summary>
        /// Builds the vassal hover text: integration progress values with an estimate in turns,
        /// followed by the normal population tooltip on a new line.
        /// </summary>
        protected string ConfigureVassalTooltip()
        {
            float curProgress, totalProgress, progressPerTurn;
            City.GetIntegrationProgress(out curProgress, out totalProgress, out progressPerTurn);

            // Turns are total progress divided by progress per turn, rounded up; for example, a
            // total of 10 at 3 per turn gives 4. With no positive progress per turn the count
            // stays 1, which also avoids dividing by zero.
            int numTurns = 1;
            if (progressPerTurn > 0)
            {
                numTurns = Mathf.CeilToInt(totalProgress / progressPerTurn);
            }

            string nTTFormat = "UI-CityFrame-VassalHoverText";
            // Format arguments: {0} is current progress, {1} the total, {2} progress per turn and
            // {3} the turn estimate.
            string popText = string.Format(AStringTable.Instance.GetString(nTTFormat), curProgress, totalProgress, progressPerTurn, numTurns);

            string popBreakdown = ConfigurePopulationTooltip();

            return popText + "\r\n" + popBreakdown;
        }

        /// <summary>
        /// Population breakdown text, with the outbreak chance on a new line when the city reports
        /// one; null or empty outbreak text adds nothing.
        /// </summary>
        protected string ConfigurePopulationTooltip()
        {
            string popTooltipText = City.GetPopulationTooltipText(false);

            string outbreakText = City.GetOutbreakChanceText();
            if (!string.IsNullOrEmpty(outbreakText))
            {
                popTooltipText += "\r\n";
                popTooltipText += outbreakText;
            }

            return popTooltipText;
        }

        protected void ConfigureReligionDisplay()
        {
            // With no religion the display is hidden; otherwise it shows the dominant religion's
            // icon and the presence tooltip.
            if (City.HasAnyReligion())
            {
                ReligionDisplay.SetActive(true);

                ASimpleDisplayElement disp = ReligionDisplay.GetComponent<ASimpleDisplayElement>();
                Sprite iconSprite = City.GetDominantReligionSprite();
                disp.SetIconSprite(iconSprite);

                string tooltipText = City.GetReligionPresenceTooltipText();
                disp.ButtonRedirector.GetComponent<ATooltip>().RawText = tooltipText;
            }
            else
            {
                ReligionDisplay.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds the deployed-unit icons from scratch. Old instances are destroyed and cleared
        /// before the null check, so a city with no deployed units ends up with no icons.
        /// </summary>
        protected void ConfigureDeployedUnits()
        {
            foreach (GameObject icon in DeployedUnitIcons)
            {
                Destroy(icon);
            }
            DeployedUnitIcons.Clear();

            var deployedUnits = City.GetTile().CurrentLoc.GetDeployedUnits(-1);
            if (deployedUnits == null)
            {
                return;
            }

            foreach (var iter in deployedUnits)
            {
                APlayer plr = iter.GetPlayer();

                // Each icon is parented under ExtraIconPanel, tinted with the deploying player's
                // color and given its own tooltip.
                GameObject inst = Instantiate(DeployedUnitPrefab, ExtraIconPanel.transform);
                ASimpleDisplayElement disp = inst.GetComponent<ASimpleDisplayElement>();
                disp.SetIconSprite(iter.IconSprite);
                disp.SetIconSpriteColor(plr.GetPlayerColor(false));
                disp.ButtonRedirector.GetComponent<ATooltip>().RawText = GetDeployedUnitTooltipText(iter);

                DeployedUnitIcons.Add(inst);
            }
        }

        /// <summary>
        /// Builds the tooltip for one deployed unit. It starts with a header naming the unit and
        /// its nation. For units of another player it adds per-resource income lines and the
        /// foreign merchant note. For the city owner's own units it adds prosperity, integration
        /// and goods lines.
        /// </summary>
        protected string GetDeployedUnitTooltipText(AEntityCharacter deployedUnit)
        {
            StringBuilder sb = new StringBuilder();

            APlayer deployPlayer = deployedUnit.GetPlayer();
            APlayer cityPlayer = City.GetPlayer();

            string tooltipFormat = AStringTable.Instance.GetString("UI-Misc-DeployedFormat");
            sb.AppendLine(string.Format(tooltipFormat, deployedUnit.GetDisplayName(), deployPlayer.GetNationName(true)));

            AGameData deployedUnitData = deployedUnit.GetComponent<AGameData>();
            // Each entry key is split on '-' into an ignored leading part, the resource name and
            // the generator type.
            var genEntries = deployedUnitData.FindAllWithPrefix(APlayer.cDeployedResourceGenerator);
            // Format arguments: {3} is the color tag, {0} the sign prefix, {1} the value with up
            // to two decimals and {4} the suffix from the color helper, followed by a space and
            // {2}, the resource name. For example, prefix + and value 1.5 print as +1.5 between
            // the tag and the suffix.
            string detailFormat = "{3}{0}{1:0.##}{4} {2}";

            bool foreognMerchantIncome = false;

            foreach (var iter in genEntries)
            {
                string dummy1, resourceName, generatorType;
                AGame.Split(iter.Key, '-', out dummy1, out resourceName, out generatorType);

                string resourceType = resourceName;
                string valueType = generatorType;
                float val = iter.Value;
                float multiplier = 0;

                bool isPopulationValue = false;

                // Resource lines are written only for foreign units, compared by PlayerNum.
                // Per-population generators are multiplied by the city's population and base
                // generators by 1, so 0.5 per population in a city of 6 shows +3. Any other type
                // leaves the multiplier at 0, so its line shows 0 and does not set the foreign
                // income flag.
                if (deployPlayer.PlayerNum != cityPlayer.PlayerNum)   //Foreign
                {
                    if (valueType == APlayer.cDeployedResourceGeneratorTypePerPopulation)
                    {
                        isPopulationValue = true;
                        multiplier = City.GetPopulation(false);
                    }
                    else if (valueType == APlayer.cDeployedResourceGeneratorTypeBase)
                    {
                        multiplier = 1;
                    }

                    if (multiplier > 0)
                    {
                        foreognMerchantIncome = true;
                    }

                    float actualVal = val * multiplier;
                    // Zero and positive values get an explicit +, while negative values already
                    // carry their minus sign from formatting.
                    string valPrefix = "+";
                    if (actualVal < 0)
                    {
                        valPrefix = "";
                    }

                    string suffix;
                    string colorTag = AUIHelpers.GetColorTagsForValue(actualVal, out suffix);

                    // The resource name is preceded by a TextMeshPro sprite tag built from the
                    // resource's icon name.
                    string resourceDisplayName = "<sprite name=\"" + AGame.Instance.GetIconNameForResource(resourceType) + "\"> " + AGame.Instance.GetGameDataDisplayName(resourceType);
                    sb.AppendFormat(detailFormat, valPrefix, actualVal, resourceDisplayName, colorTag, suffix);
                    // The line ends with either the per-population breakdown (raw value and
                    // population) or the base text.
                    if (isPopulationValue)
                    {
                        string popDetailFormat = AStringTable.Instance.GetString("UI-CityFrame-Deploy-Tooltip-Population");
                        sb.AppendLine(string.Format(popDetailFormat, val, multiplier));
                    }
                    else
                    {
                        sb.AppendLine(AStringTable.Instance.GetString("UI-CityFrame-Deploy-Tooltip-Base"));
                    }

                }
            }

            // The note appears once if any foreign generator had a positive multiplier. The scale
            // is the city owner's game value, or 0.3 when unset, shown as a percentage (0.3
            // becomes 30) together with the owner's nation name.
            if (foreognMerchantIncome)
            {
                string velocityString = AStringTable.Instance.GetString("UI-CityFrame-DeployForeign-Tooltip");
                float modifier;
                if (!cityPlayer.TryGetGameValue(APlayer.cGameValueTradeIncomeScaleFromForeignMerchants, out modifier))
                {
                    //Default parameter
                    modifier = 0.3f;
                }

                string nationName = cityPlayer.GetNationName(true);
                string velocityText = string.Format(velocityString, modifier * 100, nationName );
                sb.AppendLine(velocityText);
            }


            {
                // Domestic lines compare the player objects directly rather than by PlayerNum.
                bool isDomestic = (deployPlayer == City.GetPlayer());
                if (isDomestic)
                {
                    // Prosperity is shown as a percentage. The color tag is chosen from the raw
                    // value, then the value is scaled by 100 and % is put before the suffix, so
                    // 0.05 prints as +5%. A zero value adds no line.
                    float val = deployedUnitData.GetFloatValue(APlayer.cDeployedProsperityGenerator);
                    if (val != 0)
                    {
                        string valPrefix = "+";
                        if (val < 0)
                        {
                            valPrefix = "";
                        }

                        string suffix;
                        string colorTag = AUIHelpers.GetColorTagsForValue(val, out suffix);
                        val *= 100;
                        suffix = "%" + suffix;

                        sb.AppendFormat(detailFormat, valPrefix, val, AGame.Instance.GetGameDataDisplayName(ACity.cStatVassalProsperity), colorTag, suffix);
                        sb.AppendLine(AStringTable.Instance.GetString("UI-CityFrame-Deploy-Tooltip-PerTurn"));
                    }

                    // Integration uses the same line format but is not scaled; a zero value adds
                    // no line.
                    float integrationVal = deployedUnitData.GetFloatValue(AEntityCharacter.cStatDeployedVassalIntegration);
                    if (integrationVal != 0)
                    {
                        string valPrefix = "+";
                        if (integrationVal < 0)
                        {
                            valPrefix = "";
                        }

                        string suffix;
                        string colorTag = AUIHelpers.GetColorTagsForValue(integrationVal, out suffix);

                        sb.AppendFormat(detailFormat, valPrefix, integrationVal, AGame.Instance.GetGameDataDisplayName(ACity.cStatVassalIntegration), colorTag, suffix);
                        sb.AppendLine(AStringTable.Instance.GetString("UI-CityFrame-Deploy-Tooltip-PerTurn"));
                    }

                    // Each goods key is split into an ignored prefix part and the goods type.
                    // Values are floored, so 2.7 goods show as 2.
                    var entries = deployedUnitData.FindAllWithPrefix(ACity.cDeployedGoodsRoot, true);
                    if (entries != null)
                    {
                        foreach (var entry in entries)
                        {
                            string dummy1, goodsType;
                            AGame.Split(entry.Key, '-', out dummy1, out goodsType);
                            int goodsValue = Mathf.FloorToInt(entry.Value);
                            string goodsDisplayName = AGame.Instance.GetGoodsDisplayName(goodsType, true);
                            string goodsReceivedFmt = AStringTable.Instance.GetString("UI-CityFrame-Deploy-Tooltip-Goods");
                            sb.AppendLine(string.Format(goodsReceivedFmt, goodsValue, goodsDisplayName));
                        }
                    }

                }
            }

            return sb.ToString();
        }
        /// <summary>
        /// The attack icon's click: the city's attack is aimed.
        /// </summary>
        public void OnCityAttackClicked()
        {
            AInputHandler.Instance.BeginCityAttack(City);
        }

        /// <summary>
        /// Returns the sprite of the child named "icon" under the city-attack status object, or
        /// null when that child does not exist.
        /// </summary>
        public Sprite GetCityAttackSprite()
        {
            Transform iconTransform = StatusCanDoCityAttack.transform.Find("icon");
            if (iconTransform == null)
            {
                return null;
            }
            Image icon = iconTransform.gameObject.GetComponent<Image>();
            return icon.sprite;
        }

        public Sprite GetSiegeSprite()
        {
            // Reads the Image on the siege status object itself rather than on a child.
            Image icon = StatusSiege.GetComponent<Image>();
            return icon.sprite;
        }

        /// <summary>
        /// Clicking one's own flag opens the diplomacy overview. Any other flag, or any flag when
        /// there is no visualized player, opens diplomacy with that flag's player.
        /// </summary>
        protected void OnFlagButtonClicked(int playerNum)
        {
            APlayer localPlayer = AGame.Instance.GetVisualizedPlayer();
            if (localPlayer != null && localPlayer.PlayerNum == playerNum)
            {
                AUIManager.Instance.OpenDiplomacyOverview();
            }
            else
            {
                AUIManager.Instance.OpenDiplomacyForPlayer(playerNum);
            }
        }
    }

} // namespace ElveNo
