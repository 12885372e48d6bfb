/*
 * Handles several per-player jobs: help and game alerts, persistent action cards, the player's
 * religion and its spread, the six social fabric meters, and AI tile picking. Most state lives in
 * the AGameData component under prefixed keys. Prefix searches reuse shared scratch lists such as
 * TempActionGameDataStringList, so those searches must not be nested. ReligionSources is filled by
 * AddOrUpdateReligionSource and used up by PulseReligionSources, which clears it. Tile picking
 * runs in a fixed order: FindBestTileStack builds path parameters, gets the reachable coordinates
 * from the map, and passes them to FindBestTile to score and choose one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using DomainData = System.Collections.Generic.List<System.Tuple<string, float>>;
using System.Linq;

using Random = System.Random;

namespace ElveNo {
    public partial class APlayer : MonoBehaviour, IPhaseUpdater {

        #region INCOME CHANGE ALERTS
        /// <summary>
        /// Acts only on data keys under the domain XP root. A government XP change raises one help
        /// alert per purchasable reward tagged for help alerts in the first chosen domain. Any
        /// other domain XP key raises the generic any-domain help alert. After that, every domain
        /// XP change looks for usable Direct or Regional culture powers that carry the show-help
        /// parameter. It raises one alert per power found.
        /// </summary>
        public void CheckForIncomeHelpAlerts(string dataName) {

            // Domain(XP) changes 
            if (dataName.StartsWith(ADomainManager.cResDomainXPRoot)) {
                ADomainManager dm = GetComponent<ADomainManager>();

                // Any domain xp change
                if (dataName == ADomainManager.cResDomainXPGovernment) {
                    string laborDomain = dm.GetFirstChosenDomain(true);
                    // TempDomainRewardQueryList is a shared scratch list. It holds these reward
                    // labels and is filled again by the power query further down.
                    dm.GetPurchasableRewards(TempDomainRewardQueryList, laborDomain, cCardTagRewardPurchasableHelpAlert);
                    if (TempDomainRewardQueryList.Count > 0) {
                        foreach (string labelSub in TempDomainRewardQueryList) {
                            // Help topic keys use '_' where labels use '-'. A label "Foo-Bar"
                            // becomes the key root + "Foo_Bar".
                            string fixedLabelSub = labelSub.Replace('-', '_');
                            string helpKey = cHelpTopicTaggedSpecializationRewardRoot + fixedLabelSub;
                            CheckHelpAlert(helpKey);
                        }
                    }
                } else {
                    CheckHelpAlert(cHelpTopicAnyDomainXP);
                }

                // Power avail change
                ACulturePowerManager cpm = GetComponent<ACulturePowerManager>();
                string checkParam = ACulturePowerManager.cPowerParamShowHelpAlert;
                // The domain part of the XP key limits the power query to powers tied to the
                // domain whose XP changed.
                string partialDataName = dm.GetDomainFromXPKey(dataName);
                cpm.GetUsablePowers(
                    TempDomainRewardQueryList,
                    partialDataName,
                    this,
                    checkParam,
                    CulturePowerType.CPT_Direct,
                    CulturePowerType.CPT_Regional);
                if (TempDomainRewardQueryList.Count > 0) {
                    foreach (string labelSub in TempDomainRewardQueryList) {
                        string fixedLabelSub = labelSub.Replace('-', '_');
                        string helpKey = cHelpTopicPowerAvailRoot + fixedLabelSub;
                        CheckHelpAlert(helpKey);
                    }
                }
            }
        }
        #endregion

        #region SOCIAL FABRIC
        /// <summary>
        /// Counts meters at or above the max as complete and meters at or above half the max as
        /// half complete. Both counts are stored in game data, and the complete count is returned.
        /// The half value uses integer division, so a max of 25 gives a half value of 12. Example:
        /// max 10 with meter values 10, 6 and 4 gives complete 1 and half 2.
        /// </summary>
        protected int UpdateCompletedSocialFabricTrackCount() {

            int maxValue = GetGameValueInt(cGameValueSocialFabricMaxValue);
            int halfValue = maxValue / 2;

            Dictionary<string, float> currentVals = GetSocialFabricValues();

            int countComp = 0;
            int countHalf = 0;

            foreach (string curType in currentVals.Keys) {
                float curVal = currentVals[curType];
                if (curVal >= maxValue) {
                    ++countComp;
                }
                // This is a separate check, not an else-if, so a completed meter also counts
                // toward the half-completed total.
                if (curVal >= halfValue) {
                    ++countHalf;
                }
            }

            // track count
            AGameData gameData = GetComponent<AGameData>();
            gameData.SetBaseValue(cSocialFabricTracksCompleted, countComp);
            gameData.SetBaseValue(cSocialFabricTracksHalfCompleted, countHalf);

            return countComp;
        }

        /// <summary>
        /// Asks the player to spend wildcard points only while the fabric is active, some meter is
        /// still below max, and more than zero points are held.
        /// </summary>
        protected void GenerateSocialFabricWildcardAlert() {
            if (GetSocialFabricActive() && !IsSocialFabricMaxedOut()) {
                AGameData gameData = GetComponent<AGameData>();
                float wc = gameData.GetFloatValue(cResSocialFabricWildcardPoints);
                if (wc > 0f) {
                    AAlertManager.Instance.AddPendingGameAlert(
                        AGameAlertSeverity.GAS_Required,
                        AGameAlertType.GAT_SocialFabricWildcard,
                        PlayerNum);
                }
            }
        }

        public void GenerateCityAttackAlerts() {

            // Existing alerts of this type are cleared first and then rebuilt from the current
            // cities. Without this, a city that can no longer attack would keep its old alert.
            AAlertManager.Instance.ClearMatchingAlertType(
                        AGameAlertType.GAT_CityAttackAvailable, PlayerNum);

            foreach (ACity city in GetAllCities()) {
                if (city.HasCityAttackAvailable()) {
                    // Each city that can attack gets its own required alert, which points at that
                    // city's tile.
                    AAlertManager.Instance.CreateGameAlert(
                        AGameAlertSeverity.GAS_Required,
                        AGameAlertType.GAT_CityAttackAvailable,
                        PlayerNum, true, false).TargetEntity = city.GetTile();
                }
            }
        }

        public void GenerateDomainSpecializationAlerts() {

            // A national spirit (due in ages 2, 4, ...) or a government of the age reached is
            // asked for until it is picked: its alert is raised when missing, cleared once picked
            ADomainManager domains = GetComponent<ADomainManager>();
            int age = GetAgeNumber();
            int spiritAge = domains.GetNextRequiredDomainAge();
            // A value of zero or less means no spirit is due, and a larger value than the current
            // age means the next one is still to come. In both cases the alert is removed.
            if (spiritAge <= 0 || spiritAge > age) {
                AAlertManager.Instance.ClearMatchingAlertType(AGameAlertType.GAT_SpecializationAvailable, PlayerNum);
            } else if (AAlertManager.Instance.GetAllAlertsOfType(AGameAlertType.GAT_SpecializationAvailable, PlayerNum).Count == 0) {
                AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_SpecializationAvailable, PlayerNum).TargetParam = spiritAge;
            }
            // The government alert is cleared once any specialization is chosen for this age, or
            // when none is unlocked to choose from. Otherwise a pending alert is added.
            if (domains.GetDomainSpecializations(DomainSelectState.DSS_Chosen, true, age).Count > 0 || domains.GetDomainSpecializations(DomainSelectState.DSS_Unlocked, true, age).Count == 0) {
                AAlertManager.Instance.ClearMatchingAlertType(AGameAlertType.GAT_GovernmentAvailable, PlayerNum);
            } else {
                AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_GovernmentAvailable, PlayerNum, true, true);
            }
        }

        /// <summary>
        /// Returns true if any stored string under the trigger prefix equals dataName exactly. With
        /// no stored triggers it returns false.
        /// </summary>
        protected bool CheckPersistentActionDataTrigger(string dataName) {

            AGameData gameData = GetComponent<AGameData>();
            List<AGameDataStringEntry> triggerEntries = gameData.FindAllStringsWithPrefix(
                TempPersistentTriggerGameDataStringList,
                cPersistentActionDataTrigger);

            foreach (AGameDataStringEntry sde in triggerEntries) {

                // If our matching pattern, we had it!
                if (dataName == sde.Value) {
                    return true;
                }
            }
            // Didn't find
            return false;
        }

        /// <summary>
        /// Returns the stored persistent action card names, skipping empty entries. It returns null
        /// rather than an empty list when nothing is left, so callers must check for null.
        /// </summary>
        public List<string> GetPersistentActions(bool filterHidden) {

            // Should not return 'hidden' actions in list
            AGameData gameData = GetComponent<AGameData>();
            List<AGameDataStringEntry> actionEntries = gameData.FindAllStringsWithPrefix(TempActionGameDataStringList, cPersistentActionCard);

            List<string> retval = null;
            foreach (AGameDataStringEntry sde in actionEntries) {

                if (String.IsNullOrEmpty(sde.Value)) {
                    continue;
                }

                string cn = sde.Value;
                // Hidden filtering skips stored action names with no definition card, as
                // CheckPersistentActions does.
                if (filterHidden &&
                    ADeckManager.Instance.FindCardAuto(cn, DeckZone.DZ_Definition)
                        ?.CardTags.HasTag(cCardTagHiddenAction) != false) {
                    continue;
                }
                // The list is created on the first kept name only, which is why an empty result
                // comes back as null.
                if (retval == null) {
                    retval = new List<string>();
                }
                retval.Add(cn);
            }
            return retval;
        }

        /// <summary>
        /// Does an exact name match against GetPersistentActions and treats its null result as no
        /// match.
        /// </summary>
        public bool HasPersistentAction(string cardName, bool filterHidden) {

            List<string> actions = GetPersistentActions(filterHidden);
            if (actions == null) {
                return false;
            }

            return actions.Contains(cardName);
        }

        /// <summary>
        /// Plays each stored persistent action card whose play check passes. Entries with a
        /// per-region key play on every city tile that passes, and all other entries play once with
        /// no tile. An action that ran at least once, and lacks the auto-repeat tag, is removed
        /// along with its trigger entries. An action that could not play stays stored and is tried
        /// on the next call.
        /// </summary>
        protected void CheckPersistentActions() {

            AGameData gameData = GetComponent<AGameData>();
            List<AGameDataStringEntry> actionEntries = gameData.FindAllStringsWithPrefix(TempActionGameDataStringList, cPersistentActionCard);

            List<string> keysToRemove = null;

            foreach (AGameDataStringEntry sde in actionEntries) {

                if (String.IsNullOrEmpty(sde.Value)) {
                    continue;
                }
                string actionName = sde.Value;
                ACard c = ADeckManager.Instance.FindCardAuto(actionName, DeckZone.DZ_Definition);
                if (c == null) {
                    // A stored name with no definition card is logged and left in place, not
                    // removed.
                    ALogger.LogWarning($"Could not find persistent action card {actionName} on player {PlayerNum} from key {sde.Key}");
                    continue;
                }

                bool didExec = false;

                // If the persistent action is applied per region, must play it separately on *each* city
                // instead of doing it once globally
                if (sde.Key.StartsWith(cPersistentActionCardPerRegion)) {
                    foreach (ACity city in GetAllCities()) {
                        AEntityTile tileLoc = city.GetTile();
                        if (c.CanPlay(tileLoc, true, null, true, this) == CanPlayResult.CPR_CanPlay) {
                            c.PlayPassive(tileLoc, this, false, true);
                            didExec = true;
                        }
                    }
                } else {
                    if (c.CanPlay(null, true, null, true, this) == CanPlayResult.CPR_CanPlay) {
                        c.PlayPassive(null, this, false, true);
                        didExec = true;
                    }
                }

                // Auto-repeat cards stay stored after playing, so they run again on every call.
                if (didExec == true && !c.CardTags.HasTag(cCardTagPersistentActionAutoRepeat)) {

                    // Keys are only collected here and removed after the loop, so game data is not
                    // changed while its entries are being walked.
                    if (keysToRemove == null) {
                        keysToRemove = new List<string>();
                    }

                    keysToRemove.Add(sde.Key);

                    // Trigger action remove
                    // We know key/datakey prefix in dict so replace post key
                    AGame.Split(sde.Key, '-', out string prefixDontCare, out string fixupKey);

                    string searchPrefix = String.Format("{0}-{1}", cPersistentActionDataTrigger, fixupKey);

                    List<AGameDataStringEntry> trigKeys = gameData.FindAllStringsWithPrefix(TempTriggerGameDataStringList, searchPrefix);
                    foreach (AGameDataStringEntry tkEntry in trigKeys) {
                        keysToRemove.Add(tkEntry.Key);
                    }
                }
            }

            if (keysToRemove != null) {
                foreach (string key in keysToRemove) {
                    gameData.RemoveStringValue(key);
                }
            }
        }
        #endregion

        /// <summary>
        /// Sends any key starting with the city faith resource to the player's religion faith key,
        /// so faith is pooled per player and not per city. Without a real religion the key comes
        /// back unchanged.
        /// </summary>
        public string ResKeyFixup(string resKey) {

            // Change city faith to player religion faith, so each city is not independant!
            // This also means we have to duplicate/not duplicate some work depending on context
            if (resKey.StartsWith(ACity.cResCityFaith)) {
                if (GetReligionResource(out string fixupKey)) {
                    return fixupKey;
                }
            }

            return resKey;
        }

        /// <summary>
        /// A null or empty stored religion is reported as ACity.cReligionNone, so callers can
        /// compare against that constant.
        /// </summary>
        public string GetReligion() {

            AGameData gameData = GetComponent<AGameData>();
            string religion = gameData.GetStringValue(cPlayerReligion);

            if (string.IsNullOrEmpty(religion)) {
                return ACity.cReligionNone;
            }
            return religion;
        }

        /// <summary>
        /// Builds the faith resource key as cResCityFaith + "-" + religion. When the religion is
        /// not real, it outputs "" and returns false, and ResKeyFixup then keeps the city key.
        /// </summary>
        public bool GetReligionResource(out string relRes) {

            string playerRel = GetReligion();

            if (string.IsNullOrEmpty(playerRel) ||
                ACity.IsReligionReal(playerRel) == false) {
                relRes = "";
                return false;
            }

            relRes = ACity.cResCityFaith + "-" + playerRel;
            return true;
        }

        /// <summary>
        /// The value is stored before the on-set card plays, so the card sees the new religion. The
        /// card plays only for a real religion. Income buffs and city projections are recomputed
        /// every time, including when the religion is cleared.
        /// </summary>
        public void SetReligion(string religionID) {
            AGameData gameData = GetComponent<AGameData>();
            gameData.SetBaseValue(cPlayerReligion, religionID);

            // Check religion set cards
            if (ACity.IsReligionReal(religionID)) {
                ACard onSet = ADeckManager.Instance.FindCardAuto(cOnReligionSetCard, DeckZone.DZ_Definition);
                if (onSet != null) {
                    onSet.Play(null, null, this);
                }
            }

            UpdateIncomeBuffs();
            UpdateResourceProjectionsInAllCities(true);
        }

        /// <summary>
        /// Merges a source into ReligionSources by adding its Value to the first existing entry
        /// that IsMatch reports equal. Two matching sources of 3 and 2 become one entry of 5. An
        /// unmatched source object is appended as it is.
        /// </summary>
        public void AddOrUpdateReligionSource(AReligionSource rs) {
            for (int i = 0; i < ReligionSources.Count; ++i) {
                AReligionSource oldRs = ReligionSources[i];
                if (oldRs.IsMatch(rs)) {
                    oldRs.Value += rs.Value;
                    return;
                }
            }

            // If we got here, we didn't match, so add a new one
            ReligionSources.Add(rs);
        }

        /// <summary>
        /// Secularism above zero blocks founding. Founding is also blocked when the game-wide
        /// founded count has reached the player's maximum, so with a max of 5 and 5 founded, this
        /// returns false.
        /// </summary>
        public bool CanCreateNewReligion() {

            // Player has secularism, can't do it!
            float secVal = GetGameValue(ACity.cGameValueReligionSecularism);
            if (secVal > 0f) {
                return false;
            }

            // Too many religions?
            int numReligions = AGame.Instance.GetFoundedReligionCount();
            int maxReligions = GetGameValueInt(cGameValMaxReligionCount);
            if (numReligions >= maxReligions) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Spreads pressure from every queued source to non-outpost cities within the spread
        /// distance, then clears the queue, so each source acts on one pulse only. Scale = 1 -
        /// dist^exponent * factor, capped at 1. Example: exponent 2 and factor 0.1 give scale 0.6
        /// at distance 2, so a source of 10 adds 6. At distance 4 the scale is -0.6 and the city is
        /// skipped.
        /// </summary>
        public void PulseReligionSources() {

            bool showRelgionOverlay = AMapOverlayManager.Instance.IsReligionOverlayVisible();

            float fallOffFactor = GetGameValue(ACity.cGameValueReligionFalloffByDistance);
            float fallOffExponent = GetGameValue(ACity.cGameValueReligionFalloffDistanceExponent);
            int maxRange = GetGameValueInt(ACity.cGameValueReligionSpreadDistance);

            // Apply religion pressure from all sources
            foreach (AReligionSource rs in ReligionSources) {

                AMapController mc = AMapController.Instance;
                List<ACity> citiesInRange = mc.FindAllCitiesInRadius(rs.FromCoord, maxRange);

                foreach (ACity city in citiesInRange) {

                    if (city.IsOutpost()) {
                        continue;
                    }

                    ATileCoord cityCoord = city.GetTile().CurrentLoc.TileCoord;
                    float dist = cityCoord.TileDistance(rs.FromCoord);

                    // A city at distance 0, on the source tile itself, gets no pressure from that
                    // source.
                    if (dist == 0) {
                        continue;
                    }

                    float falloff = Mathf.Pow(dist, fallOffExponent);
                    float fallScale = 1.0f - (falloff * fallOffFactor);

                    if (fallScale <= 0) {
                        continue;
                    }
                    // The cap keeps a negative falloff factor from raising pressure above the
                    // source's own value.
                    if (fallScale > 1f) {
                        fallScale = 1f;
                    }

                    float pressureGain = rs.Value * fallScale;

                    // A source with a Value of zero or less adds nothing, even when the scale is
                    // positive.
                    if (pressureGain <= 0) {
                        continue;
                    }

                    city.AdjustReligionPoints(rs.ReligionID, pressureGain, true, rs.FromCoord);
                }
            }

            ReligionSources.Clear();
        }

        /// <summary>
        /// Faith needs apply only to a real religion choice: empty, none and secular all return
        /// false.
        /// </summary>
        public bool CanHaveFaithNeed() {

            string myRelig = GetReligion();
            if (string.IsNullOrEmpty(myRelig)) {
                return false;
            }
            if (myRelig.CompareTo(ACity.cReligionNone) == 0) {
                return false;
            }
            if (myRelig.CompareTo(ACity.cReligionSecular) == 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds rich text. None and secular return a single localized label. Otherwise the text
        /// gives the religion's name, its controlling nation or a no-controller line, and then the
        /// world population of each religion.
        /// </summary>
        public string GetReligionTooltip() {

            string rel = GetReligion();
            if (rel.CompareTo(ACity.cReligionNone) == 0) {
                return AStringTable.Instance.GetString("UI-Religion-None");
            }
            if (rel.CompareTo(ACity.cReligionSecular) == 0) {
                return AStringTable.Instance.GetString("UI-Religion-Secular");
            }

            AGame.Instance.GetReligionInfo(rel, out AReligionInfo relInfo);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(relInfo.DisplayName);

            // Controller
            int owningPlayer = AGame.Instance.GetReligionController(rel, out AEntityTile dc);
            // A controller number of zero or less is read as no controlling player.
            if (owningPlayer <= 0) {
                sb.AppendLine(AStringTable.Instance.GetString("UI-Religion-NoController"));
            } else {
                string controllerFormat = AStringTable.Instance.GetString("UI-Religion-ControllerFormat");
                APlayer controlPlayer = AGame.Instance.GetPlayer(owningPlayer);
                string cpText = string.Format(controllerFormat, controlPlayer.GetNationName());

                sb.AppendLine(cpText);
            }

            sb.AppendLine("");
            sb.AppendLine(AStringTable.Instance.GetString("UI-Religion-GlobalPopTooltipHeader"));
            Dictionary<string, float> globalPops = AGame.Instance.GetGlobalReligionPopulation(false);
            List<string> keys = new List<string>();
            keys.AddRange(globalPops.Keys);

            // Sorts in descending order of population, so the largest religion is listed first.
            keys.Sort(delegate (string keyA, string keyB) {
                float valA = globalPops[keyA];
                float valB = globalPops[keyB];
                if (valA > valB) {
                    return -1;
                }
                if (valA < valB) {
                    return 1;
                }
                return 0;
            });

            foreach (string key in keys) {
                string dn = AGame.Instance.GetReligionDisplayName(key);
                // Populations are floored for display, so 9.8 shows as 9.
                int floorval = Mathf.FloorToInt(globalPops[key]);

                string prependBold = "";
                string appendBold = "";
                if (key.CompareTo(rel) == 0) {
                    prependBold = "<b>";
                    appendBold = "</b>";
                }
                // The argument order puts the bold tags around the whole line. The player's own
                // religion shows as "<b>Name: 9</b>" and others as "Name: 9".
                string view = String.Format("{2}{0}: {1}{3}", dn, floorval, prependBold, appendBold);
                sb.AppendLine(view);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sums share times population over cities that hold the religion. A city of 8 population
        /// with a 0.25 share adds 2. Cities where GetReligions returns null are skipped.
        /// </summary>
        public float GetTotalReligionWeight(string religionID) {
            List<ACity> cities = GetAllCities();
            float retval = 0f;
            foreach (ACity city in cities) {
                Dictionary<string, float> cityRels = city.GetReligions(true);
                if (cityRels != null && cityRels.ContainsKey(religionID)) {
                    int pop = city.GetPopulation();
                    float relPer = cityRels[religionID];
                    retval += (relPer * pop);
                }
            }
            return retval;
        }

        /// <summary>
        /// Adds up the raw per-city values that GetReligions(false) returns for each religion,
        /// without scaling them by population. totalPop includes every city, even cities with no
        /// religion data.
        /// </summary>
        public Dictionary<string, float> GetAllReligionWeight(out int totalPop) {
            totalPop = 0;
            Dictionary<string, float> popTotals = new Dictionary<string, float>();
            List<ACity> cities = GetAllCities();
            foreach (ACity city in cities) {
                Dictionary<string, float> cityRels = city.GetReligions(false);
                if (cityRels != null) {
                    foreach (var entry in cityRels) {
                        if (!popTotals.ContainsKey(entry.Key)) {
                            popTotals.Add(entry.Key, 0);
                        }
                        popTotals[entry.Key] += entry.Value;
                    }
                }

                totalPop += city.GetPopulation();
            }
            return popTotals;
        }

        /// <summary>
        /// Falls back to the localized none label when the info is missing or its DisplayName is
        /// empty.
        /// </summary>
        public string GetReligionDisplayName(string religionID) {
            AGame.Instance.GetReligionInfo(religionID, out AReligionInfo relInfo);
            string retval = AStringTable.Instance.GetString("UI-Religion-None");
            if (relInfo != null &&
                !string.IsNullOrEmpty(relInfo.DisplayName)) {
                retval = relInfo.DisplayName;
            }
            return retval;
        }

        /// <summary>
        /// Returns false while the player has no real religion, whatever is asked. cReligionAny
        /// then matches any real religion, and any other ID must equal the player's religion.
        /// </summary>
        public bool HasReligion(string religionID) {
            string myReligion = GetReligion();
            if (!ACity.IsReligionReal(myReligion)) {
                return false;
            }

            if (religionID.CompareTo(ACity.cReligionAny) == 0) {
                return true;
            }
            if (myReligion.CompareTo(religionID) == 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists the numbers of real, discovered, non-eliminated other players whose relationship
        /// with this player equals dr. It returns null rather than an empty list when none match.
        /// </summary>
        public List<int> GetOtherPlayersByDiplomaticRelationship(DiplomaticRelationship dr) {
            List<int> retval = null;
            List<APlayer> otherPlayers = AGame.Instance.Players;
            foreach (APlayer p in otherPlayers) {
                if (p.IsReal() &&
                    p.PlayerNum != PlayerNum &&
                    HasDiscoveredPlayer(p.PlayerNum, out int discoveredAge) &&
                    !p.GetIsEliminated()) {
                    DiplomaticRelationship pRel = GetDiplomaticRelationship(p.PlayerNum);
                    if (pRel == dr) {
                        if (retval == null) {
                            retval = new List<int>();
                        }
                        retval.Add(p.PlayerNum);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Returns an empty string when no player matches. Otherwise headerText is appended with no
        /// line break, followed by each nation name on its own line with a six-space indent.
        /// </summary>
        public string GetNationTextForOtherPlayersRelationship(string headerText, DiplomaticRelationship dr) {

            StringBuilder sb = new StringBuilder();
            List<int> pnumList = GetOtherPlayersByDiplomaticRelationship(dr);
            if (pnumList == null ||
                pnumList.Count == 0) {
                return sb.ToString();
            }

            sb.Append(headerText);
            foreach (int pnum in pnumList) {
                APlayer p = AGame.Instance.GetPlayer(pnum);
                if (p == null) {
                    continue;
                }
                sb.AppendLine("      " + p.GetNationName());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Always returns a list, which may be empty. Unlike
        /// GetOtherPlayersByDiplomaticRelationship, it keeps eliminated players, and it checks
        /// discovery only when hasMetOnly is set.
        /// </summary>
        public List<APlayer> GetAllOtherPlayers(bool hasMetOnly=false) {

            List<APlayer> retval = new List<APlayer>();

            List<APlayer> otherPlayers = AGame.Instance.Players;
            foreach (APlayer p in otherPlayers) {
                if (p.IsReal() &&
                    p.PlayerNum != PlayerNum) {
                    if (!hasMetOnly ||
                        HasDiscoveredPlayer(p.PlayerNum, out int discoveredAge)) {
                        retval.Add(p);
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// A null entity gives "" and false and does not reach the type lookup.
        /// </summary>
        public bool GetDisplayNameOverrideForEntity(AEntity e, out string overrideName) {
            if (e == null) {
                overrideName = "";
                return false;
            }
            return GetDisplayNameOverrideForEntityType(e.TypeID, out overrideName);
        }

        /// <summary>
        /// An unknown type ID is logged and gives "??" with false, so callers that show the name
        /// anyway show a visible marker.
        /// </summary>
        public bool GetDisplayNameOverrideForEntityType(string entityTypeID, out string overrideName) {

            AEntityInfo ei = AEntityInfoManager.Instance.Get(entityTypeID);
            if (ei == null) {
                ALogger.LogWarning($"Could not get display name override for invalid entity info type {entityTypeID}");
                overrideName = "??";
                return false;
            }

            return GetDisplayNameOverrideForEntityType(ei, out overrideName);
        }

        /// <summary>
        /// Overrides apply only to entity types tagged for religion name overrides, and only while
        /// the player has a real religion. The name then comes from that religion's override table
        /// for the type's ID, and "" stays when the table has no entry.
        /// </summary>
        public bool GetDisplayNameOverrideForEntityType(AEntityInfo ei, out string overrideName) {

            overrideName = "";

            if (!ei.HasTag(AEntityCharacter.cTagReligionNameOverride)) {
                return false;
            }

            // Player must have a real religion
            string rel = GetReligion();
            if (!ACity.IsReligionReal(rel)) {
                return false;
            }

            // Get religion override info if exists, otherwise none
            AGame.Instance.GetReligionInfo(rel, out AReligionInfo relInfo);
            if (relInfo.TryGetReligiousNameOverride(ei.ID, out overrideName)) {
                return true;
            }

            return false;
        }


        #region SOCIAL FABRIC

        /// <summary>
        /// Meter values are stored under "&lt;cSocialFabricValue&gt;-&lt;meter&gt;". Asking for the
        /// value relative to the start subtracts the start game value, so a stored 8 with a start
        /// of 5 reads as 3.
        /// </summary>
        public float GetSocialFabricValue(string socialMeterType, bool relativeToStartingValue = false) {

            AGameData gameData = GetComponent<AGameData>();
            string fabKey = String.Format("{0}-{1}", cSocialFabricValue, socialMeterType);
            float retval = gameData.GetFloatValue(fabKey);
            if (relativeToStartingValue) {
                float startingVal = GetGameValue(cGameValueSocialFabricStartValue);
                retval -= startingVal;
            }

            return retval;
        }

        /// <summary>
        /// The change goes through the card game-data effect path as an ADD of deltaVal, not a
        /// direct write, so it is handled the same way as card effects on the meter. Telemetry is
        /// sent only for human players.
        /// </summary>
        public void AdjustSocialFabricValue(string socialMeterType, float deltaVal) {

            AGameData gameData = GetComponent<AGameData>();
            string fabKey = String.Format("{0}-{1}", cSocialFabricValue, socialMeterType);

            ACardOperatorInfo opInfo = new ACardOperatorInfo();
            opInfo.Data = fabKey;
            opInfo.Op = EffectOperator.ADD;
            opInfo.Val = deltaVal;

            ACardEffects.ExecuteEffectAdjustGameData(gameData, opInfo, gameObject, null, false);

            if (PlayerType == APlayerType.PT_Human) {
                ATelemetryManager.Instance.OnSocialFabric(socialMeterType, deltaVal);
            }
        }

        /// <summary>
        /// Sets each of the six meters to the start value with a floor of 0, and stores its cap
        /// under the meter key plus AGameData.cCapMax. This must run before meters are adjusted for
        /// the cap to be in place.
        /// </summary>
        public void InitSocialFabric() {

            AGameData gameData = GetComponent<AGameData>();

            List<string> ignoreMeters = GetSocialFabricMeterTypes();
            float defVal = GetGameValue(cGameValueSocialFabricStartValue);
            float maxVal = GetGameValue(cGameValueSocialFabricMaxValue);
            foreach (string meter in ignoreMeters) {
                string fabKey = String.Format("{0}-{1}", cSocialFabricValue, meter);
                gameData.SetBaseValueWithMinimum(fabKey, defVal, 0);
                gameData.SetBaseValue(fabKey + AGameData.cCapMax, maxVal);
            }
        }

        /// <summary>
        /// Reports completion only while the fabric is active and every meter is at or above the
        /// max. IsSocialFabricMaxedOut makes the same meter check without requiring the fabric to
        /// be active.
        /// </summary>
        public bool GetIsSocialFabricCompleted() {

            if (!GetSocialFabricActive()) {
                return false;
            }

            Dictionary<string, float> socialVals = GetSocialFabricValues();

            if (socialVals.Keys.Count <= 0) {
                return false;
            }


            float maxVal = GetGameValue(cGameValueSocialFabricMaxValue);
            foreach (string key in socialVals.Keys) {
                if (socialVals[key] < maxVal) {
                    return false;
                }
            }

            return true;
        }

        public bool GetSocialFabricActive() {
            AGameData gameData = GetComponent<AGameData>();
            return gameData.GetFloatValueAsBool(cSocialFabricActive);
        }

        /// <summary>
        /// Joins the floored meter values with " / ", for example "5 / 7 / 3 / 4 / 6 / 2", and
        /// shows no names.
        /// </summary>
        public string GetSocialFabricSummaryText() {

            Dictionary<string, float> socialVals = GetSocialFabricValues();

            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (string key in socialVals.Keys) {
                int intVal = Mathf.FloorToInt(socialVals[key]);
                if (!first) {
                    sb.Append(" / ");
                }
                sb.Append($"{intVal}");
                first = false;
            }

            return sb.ToString();
        }

        public bool IsSocialFabricMaxedOut() {

            List<string> meterTypes = GetSocialFabricMeterTypes();
            float maxVal = GetGameValue(cGameValueSocialFabricMaxValue);
            foreach (string mt in meterTypes) {
                float curVal = GetSocialFabricValue(mt);
                if (curVal < maxVal) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a new six-entry list on each call, so callers may change it freely. This list
        /// sets which meters exist everywhere else in this class.
        /// </summary>
        public List<string> GetSocialFabricMeterTypes() {
            List<string> retval = new List<string>() {
                ADomainManager.cDomainGovernment,
                ADomainManager.cDomainExploration,
                ADomainManager.cDomainWarfare,
                ADomainManager.cDomainEngineering,
                ADomainManager.cDomainDiplomacy,
                ADomainManager.cDomainArts };

            return retval;
        }

        public Dictionary<string, float> GetSocialFabricValues() {

            Dictionary<string, float> retval = new Dictionary<string, float>();
            GetSocialFabricValues(retval);
            return retval;
        }

        /// <summary>
        /// Uses Dictionary.Add, so the dictionary passed in must not already hold any meter name.
        /// An existing key makes Add throw.
        /// </summary>
        public void GetSocialFabricValues(Dictionary<string, float> retval) {

            List<string> meterTypes = GetSocialFabricMeterTypes();
            foreach (string meterName in meterTypes) {
                float meterVal = GetSocialFabricValue(meterName);
                retval.Add(meterName, meterVal);
            }
        }

        /// <summary>
        /// Maps the meter to its game value. Government, exploration, warfare and engineering are
        /// percent reductions, and diplomacy and arts are flat per-point values. Percent values are
        /// multiplied by 100 for display. A negative overrideVal uses the meter's value relative to
        /// the start. Example: an engineering value of 0.02 at relative value 3, for display, gives
        /// 0.02 * 100 * 3 = 6. An unknown meter logs a warning and returns 0.
        /// </summary>
        public float GetSocialFabricMeterEffectStrength(string meterType, float overrideVal, bool canUsePercentageDisplay) {

            bool isPercentBased = true;
            string effectValKey = "";
            if (meterType == ADomainManager.cDomainGovernment) {
                effectValKey = cGameValueSocialFabricExpansionCostReduction;

            } else if (meterType == ADomainManager.cDomainExploration) {
                effectValKey = cGameValueSocialFabricTechCostReduction;

            } else if (meterType == ADomainManager.cDomainWarfare) {
                effectValKey = cGameValueSocialFabricUnitUpkeepCostReduction;

            } else if (meterType == ADomainManager.cDomainEngineering) {
                effectValKey = cGameValueSocialFabricImprovementCostReduction;

            } else if (meterType == ADomainManager.cDomainDiplomacy) {
                effectValKey = cGameValueSocialFabricBonusIncomePerPoint;
                isPercentBased = false;

            } else if (meterType == ADomainManager.cDomainArts) {
                effectValKey = cGameValueSocialFabricUnrestReduction;
                isPercentBased = false;

            } else {
                ALogger.LogWarning("Invalid social fabric type " + meterType);
                return 0f;
            }

            float rawEffectVal = GetGameValue(effectValKey);
            if (canUsePercentageDisplay && isPercentBased) {
                rawEffectVal *= 100f;
            }

            float socialVal = overrideVal;
            if (overrideVal < 0) {
                // Only a negative override reads the live meter. An override of 0 or more,
                // including the absolute value the tooltip passes, is used exactly as given.
                socialVal = GetSocialFabricValue(meterType, true);
            }

            float retval = socialVal * rawEffectVal;
            return retval;
        }

        public string GetSocialFabricMeterEffectText(string meterType, float meterVal) {

            float relStart = GetGameValue(cGameValueSocialFabricStartValue);

            // The format string is looked up per meter, as
            // "UI-SocialFabricPanel-ResultFormat-<meter>", and its first placeholder receives the
            // effect strength.
            string fmtKey = String.Format("UI-SocialFabricPanel-ResultFormat-{0}", meterType);
            string fmtText = AStringTable.Instance.GetString(fmtKey);

            float eft = GetSocialFabricMeterEffectStrength(meterType, meterVal, true);

            return String.Format(fmtText, eft); // Might not receive input and just print %, still OK
        }

        /// <summary>
        /// Diplomacy pays coin. Every other meter pays the resource named by the game-data resource
        /// prefix plus the meter name.
        /// </summary>
        public string GetSocialFabricMeterRewardType(string meterType) {

            if (meterType == ADomainManager.cDomainDiplomacy) {
                return cResCoin;
            }

            return AGame.cGameDataResourcePrefix + meterType;
        }

        /// <summary>
        /// Writes one line per meter as "Name: value". The effect text is added in brackets only
        /// when the value is above zero and the formatted effect is not empty.
        /// </summary>
        public string GetSocialFabricTooltip() {

            StringBuilder sb = new StringBuilder();
            Dictionary<string, float> allVals = GetSocialFabricValues();
            foreach (string key in allVals.Keys) {

                string displayName = AGame.Instance.GetSocialFabricDisplayName(key);

                float val = allVals[key];
                string dispVal = "";
                if (val > 0) {
                    dispVal = GetSocialFabricMeterEffectText(key, val);
                }
                string outLine = "";
                if (String.IsNullOrEmpty(dispVal)) {
                    outLine = String.Format("{0}: {1}",
                        displayName,
                        val);
                } else {
                    outLine = String.Format("{0}: {1} ({2})",
                        displayName,
                        val,
                        dispVal);
                }

                sb.AppendLine(outLine);
            }

            string retval = sb.ToString();
            return retval;
        }

        /// <summary>
        /// Adds up, over meters below the start value, the deficit times the per-point penalty.
        /// With a start of 5, a meter at 2 and a penalty of 0.5, that meter adds 1.5, and meters at
        /// or above the start add nothing.
        /// </summary>
        public float GetSocialFabricUnrestPenalty() {
            float retval = 0f;
            float relStart = GetGameValue(cGameValueSocialFabricStartValue);
            Dictionary<string, float> allVals = GetSocialFabricValues();
            foreach (string key in allVals.Keys) {
                float curTotal = allVals[key] - relStart;
                if (curTotal < 0) {
                    float pen = -1f * curTotal * GetGameValue(cGameValueSocialFabricPenaltyIncomePerPoint);
                    retval += pen;
                }
            }
            return retval;
        }

        #endregion

        /// <summary>
        /// Reads the music era tag from the base tech of the current age and falls back to "1" when
        /// the tag is missing or empty.
        /// </summary>
        public string GetMusicEra() {

            string curAge = GetAge();
            ACard techForAge = ATechManager.Instance.GetBaseTechFromAge(curAge);
            string retval = "1";

            // Should be a tag from the 'start tech' for this age
            string musicEraTag = techForAge.CardTags.ParseTagAsParam(cMusicEraTag, true);
            if (string.IsNullOrEmpty(musicEraTag)) {
                return retval;
            }

            return musicEraTag;
        }


        /// <summary>
        /// Clears the tile yield cache of every city the player owns, so yields are worked out
        /// again on next use.
        /// </summary>
        public void ClearTileYieldCache() {
            foreach (ACity city in GetAllCities()) {
                city.ClearTileYieldCache();
            }
        }

        /// <summary>
        /// Upkeep is computed again after an undo because the undone actions may have changed what
        /// it depends on.
        /// </summary>
        public void OnUndoApplied() {
            ComputeUpkeep();
        }

        /// <summary>
        /// Does nothing when no AUndoManager component is attached.
        /// </summary>
        public void ClearUndo() {
            AUndoManager um = GetComponent<AUndoManager>();
            if (um != null) {
                um.Clear();
            }
        }

        /// <summary>
        /// Resolves the stack's first unit as the pathing unit and returns an invalid coordinate
        /// for a null or empty stack. A transport move type is passed on only when transport
        /// loading has been unlocked, and MT_None otherwise.
        /// </summary>
        public ATileCoord FindBestTileStack(TileScoreDelegate tsd, AArmyStack useStack, float moveCostRange, float minScore, AParamHelper paramHelper, Random randOverride = null) {

            if (useStack == null) {
                ALogger.LogWarning("FindBestTileStack called on null stack!");
                return ATileCoord.MakeInvalid();
            }

            AEntityCharacter pathUnit = useStack.GetFirstUnit(true);
            if (pathUnit == null) {
                ALogger.LogWarning($"FindBestTileStack - stack at {useStack.TileCoord} has no units!");
                return ATileCoord.MakeInvalid();
            }

            bool transportUnlock = GetComponent<AGameData>().GetFloatValueAsBool(cTransportLoadAbilityUnlocked);
            MovementType transMtype = MovementType.MT_None;
            if (transportUnlock) {
                transMtype = pathUnit.GetPlayer().GetTransportLoadType();
            }
            return FindBestTileStack(
                tsd,
                pathUnit,
                useStack,
                moveCostRange,
                minScore,
                paramHelper,
                transMtype,
                randOverride);
        }

        /// <summary>
        /// Sets up the path search: reachable cost is capped at moveCostRange, and the search may
        /// cross unexplored map without treating it as clear. It may not pass through enemies.
        /// Borders are ignored only when every unit in the group has the peaceful-territory tag.
        /// Land units with a transport type may cross into other transport regions at a transport
        /// cost of 20.
        /// </summary>
        public ATileCoord FindBestTileStack(TileScoreDelegate tsd, AEntityCharacter pathUnit, AArmyStack useStack, float moveCostRange, float minScore, AParamHelper paramHelper, MovementType transportMoveType, Random randOverride = null) {

            if (pathUnit == null) {
                ALogger.LogWarning("FindBestTileStack called with null pathing unit!");
                return ATileCoord.MakeInvalid();
            }

            APathParams pathParams = new APathParams(PlayerNum);

            // Movement range
            pathParams.MaxCost = moveCostRange;

            // Paths
            pathParams.BlackMapPathAsClear = false;
            pathParams.AllowPathThroughBlackmap = true;
            pathParams.AllowPathThroughEnemies = false;
            pathParams.AllowMultipleTransportRegions = false;

            // Movement types
            pathParams.MoveType = pathUnit.GetMovementType();

            // Check if unit has any tags for the stack: maybe ignores international borders
            List<AEntityCharacter> armyUnits = new List<AEntityCharacter>();
            if (useStack != null) {
                useStack.GetArmy(armyUnits);
            } else {
                // With no stack, the group is taken from the normal unit layer on the pathing
                // unit's own tile.
                pathUnit.CurrentLoc.GetArmyUnits(AGame.cUnitLayerNormal, armyUnits, false);
            }
            if (AEntityCharacter.HasTagForAllInGroup(armyUnits, AEntityCharacter.cTagEnterPeacefulTerritory)) {
                pathParams.RespectBorders = false;
            }

            // Transport
            if ((transportMoveType != MovementType.MT_None) && (pathUnit.MoveType == MovementType.MT_Land)) {
                pathParams.AllowMultipleTransportRegions = true;
                pathParams.TransportMoveCost = 20;
                pathParams.TransportMoveType = transportMoveType;
            }

            // A contained unit has no tile of its own, so its container's tile is used. A unit
            // with neither stays at an invalid coordinate.
            ATileCoord stackCoord = ATileCoord.MakeInvalid();
            if (pathUnit.CurrentLoc != null) {
                stackCoord = pathUnit.CurrentLoc.TileCoord;
            } else if (pathUnit.IsContained()) {
                stackCoord = pathUnit.GetContainerUnit().CurrentLoc.TileCoord;
            }

            List<ATileCoord> movementTiles = AMapController.Instance.GetTileCoordsByMovementCost(pathUnit, stackCoord, pathParams);
            // No region is passed, so score functions get a null region for stack moves.
            return FindBestTile(tsd, movementTiles, useStack, stackCoord, null, minScore, paramHelper, randOverride);
        }

        /// <summary>
        /// Scores every candidate tile and keeps only scores above zero, keyed by coordinate hash
        /// and decoded back with FromHash. evalCoords must hold distinct coordinates, because
        /// Dictionary.Add throws on a repeated hash. Debug output is recorded only when the current
        /// debug node starts with "FindBestTile".
        /// </summary>
        public ATileCoord FindBestTile(TileScoreDelegate tsd, List<ATileCoord> evalCoords, AArmyStack evalStack, ATileCoord stackCoord, ACity evalRegion, float minScore, AParamHelper paramHelper, Random randOverride = null) {

            AHierarchicalDebugCollection dbg = LastTurnDebug;
            bool recordDebug = LastTurnDebug != null && LastTurnDebug.Current.GetContents().StartsWith("FindBestTile");
            if (!recordDebug) {
                dbg = null;
            }

            dbg?.AddMessage("All Tiles").Push();

            Dictionary<int, float> allScores = new Dictionary<int, float>();
            foreach (ATileCoord tc in evalCoords) {
                float scoreVal = tsd(evalStack, stackCoord, evalRegion, tc, paramHelper);

                dbg?.AddAIScoreAtCoord(scoreVal, tc);
                if (scoreVal > 0) {
                    allScores.Add(tc.GetHashCode(), scoreVal);
                }
            }
            dbg?.Pop();

            // Scan for max score
            float maxScore = -1f;
            List<ATileCoord> maxCoords = new List<ATileCoord>();
            // Tracks the highest score and every tile that ties with it. Scores of 3, 5 and 5
            // leave two tied coordinates at 5.
            foreach (int hashKey in allScores.Keys) {
                ATileCoord tc = ATileCoord.FromHash(hashKey);
                if (allScores[hashKey] == maxScore) {
                    maxCoords.Add(tc);
                } else if (allScores[hashKey] > maxScore) {
                    maxScore = allScores[hashKey];
                    maxCoords.Clear();
                    maxCoords.Add(tc);
                }
            }
            if (dbg != null) {
                foreach (ATileCoord tc in maxCoords) {
                    dbg.AddAIScoreAtCoord(maxScore, tc, "BEST COORD");
                }
            }

            // Checked before the tie break, so an empty or all-nonpositive tile set returns an
            // invalid coord.
            if (maxScore < minScore || maxCoords.Count == 0) {
                dbg?.AddMessage("No tile above minScore");
                return ATileCoord.MakeInvalid();
            }
            if (maxCoords.Count == 1) {
                return maxCoords[0];
            }

            // Ties are broken at random, using randOverride when given and the game's shared
            // random source otherwise, so a caller can use a separate random source.
            int randInd;
            if (randOverride == null) {
                randInd = AMath.GetRandomRangeInt(AGame.Instance.GameRand, 0, maxCoords.Count);
            } else {
                randInd = AMath.GetRandomRangeInt(randOverride, 0, maxCoords.Count);
            }
            dbg?.AddMessage($"Picked {maxCoords[randInd]} at random");
            return maxCoords[randInd];
        }

        public void AddTrackingTimeAccumulation(DateTime phaseTimeA) {
        }
    } // class APlayer
} // namespace
