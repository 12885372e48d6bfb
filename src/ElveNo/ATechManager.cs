/*
 * Answers rule questions about tech cards and the sequence of chosen ages, and computes a player's
 * research cost for each tech. Age lookups rest on naming: a base age tech ID with the TECHAGE
 * prefix and -BASE suffix names its deck once the suffix is stripped. That deck holds the age's
 * techs, and each age-advance tech in it points at the base tech of the age it leads to, through
 * the ResearchTech effect of its single choice. The ordered chosen ages live in
 * AGame.Instance.ChosenAges, where an entry's index is its 0-based age number, and AddChosenAge is
 * the only method here that appends to them. GetCostForTech multiplies ACostReduction entries,
 * gathered from tags and player game values, into the tagged base cost, and GetTechCostTooltip
 * reuses that list for display; Awake must run before Instance is read, and the scratch lists kept
 * as fields are overwritten by each check that uses them.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    /// <summary>
    /// Keeps no game state beyond Instance and its scratch lists: chosen ages, players and decks
    /// are read from AGame, ADeckManager and each APlayer on every call, so results follow changes
    /// made elsewhere at once.
    /// </summary>
    public class ATechManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it stays null until this component has awoken; a second
        /// ATechManager waking later replaces the first.
        /// </summary>
        public static ATechManager Instance;

        public void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Cost = tagged base × the product of (1 − ReductionValue) over every collected reduction,
        /// floored at 1. Unless allowZeroRemainingCost is set or the tech is already completed, it
        /// is then raised to one point above the player's progress. Example: base 100 with
        /// reductions 0.1 and 0.2 gives 100 × 0.9 × 0.8 = 72, not 70, because reductions compound.
        /// A negative ReductionValue raises the cost. A non-null appliedReductions is cleared and
        /// refilled with exactly the reductions used.
        /// </summary>
        public float GetCostForTech(ACard techCard, APlayer plr, List<ACostReduction> appliedReductions, bool allowZeroRemainingCost = false)
        {
            // A tech without a TechCostBase tag, or with an empty one, costs 1; it gets no
            // reductions and no progress floor, and appliedReductions is left untouched.
            List<string> techCostParams = techCard.CardTags.ParseTagAsParams(cCardTagTechCostBase);
            if (techCostParams == null || techCostParams.Count == 0)
            {
                return 1.0f;
            }
            float techCostBase = 1.0f;

            // Invariant culture makes a value such as 1.5 parse the same under any machine locale.
            // An unparseable base also returns 1 before any reduction is collected.
            if (!float.TryParse(techCostParams[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out techCostBase))
            {
                ALogger.LogWarningFormat("Tech card {0} has unparseable cost  {1}", techCard.ID, techCostParams[0]);
                return 1.0f;
            }

            // Age-advance techs and ordinary techs draw on different discount sources; the social
            // fabric and tech-specific discounts further down apply to both kinds.
            bool ageAdvance = techCard.CardTags.HasTag(cCardTagAgeAdvance);
            List<ACostReduction> reductions = new List<ACostReduction>();

            if (ageAdvance) // Age advance techs
            {
                // Discount per tech researched beyond the requirement.
                List<string> techCostAdjustAgeAdvParams = techCard.CardTags.ParseTagAsParams(cCardTagTechCostAdjustPerTechWithReq);
                if (techCostAdjustAgeAdvParams != null && techCostAdjustAgeAdvParams.Count > 0)
                {
                    // Needs exactly two params: the per-tech discount, and the base tech that
                    // counted techs must list as their requirement. Any other count logs and skips
                    // only this discount; the other age-advance discounts still apply.
                    if (techCostAdjustAgeAdvParams.Count != 2)
                    {
                        ALogger.LogWarningFormat("For {0} expected 2 params, found {1}", cCardTagTechCostAdjustPerTechWithReq, techCostAdjustAgeAdvParams.Count);
                    }
                    else
                    {
                        // param[0] is the discount per tech, param[1] is the base tech the counted techs require.
                        float techPerTechCostAdjust = 0;

                        // The parse result is not checked; float.TryParse leaves the value at 0 on
                        // failure, and entries of 0 do not change the cost.
                        float.TryParse(techCostAdjustAgeAdvParams[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out techPerTechCostAdjust);

                        string researchedTechName = techCostAdjustAgeAdvParams[1];

                        // Counts the player's researched techs whose first requirement param
                        // equals this base tech, searching the deck named by the base tech's ID
                        // prefix.
                        int researchedTechCountFromBase = GetResearchedTechCountFromBase(researchedTechName, plr);

                        // param 3 of the tech requirement - how many techs are required.
                        string techRequirement = techCard.CardTags.ParseTagAsParam(cCardTagTechRequirement, true);
                        // The requirement tag is read as one raw string and split on commas; its
                        // third part is the required count, the same param CheckTechRequirement
                        // reads as the count for CountTechsWithReq.
                        string requirementParam1; string requirementParam2; string requirementParam3;
                        AGame.Split(techRequirement, ',', out requirementParam1, out requirementParam2, out requirementParam3);

                        int techRequirementCount = 0;
                        // On a failed parse int.TryParse leaves the count at 0, so every
                        // qualifying researched tech counts as extra.
                        if (!int.TryParse(requirementParam3, out techRequirementCount))
                        {
                            ALogger.LogWarning("Could not properly parse required tech count " + requirementParam3 + " in " + techRequirement + " for " + techCard.ID + "!");
                        }

                        // Techs researched beyond the required count.
                        int techsMissed = -1 * techRequirementCount;
                        // Extra techs = researched − required. Example: 3 required and 5
                        // researched gives 2, so two discount entries are added; 3 or fewer
                        // researched adds none.
                        techsMissed += researchedTechCountFromBase;
                        if (techsMissed >= 1)
                        {
                            // Award a flat discount for every extra tech.
                            for (int i = 0; i < techsMissed; ++i)
                            {
                                // One entry per extra tech, so the entries compound: two entries
                                // of 0.1 multiply the cost by 0.9 × 0.9 = 0.81. The tag name
                                // doubles as the reduction key for the tooltip string.
                                reductions.Add(new ACostReduction(techPerTechCostAdjust, cCardTagTechCostAdjustPerTechWithReq));
                            }
                        }
                    }
                }

                bool playerHasResearchedThisAgeAdvance = plr.HasCompletedTech(techCard);
                // Applies when the game's latest chosen age number is ahead of the player's own
                // age number, meaning some player has already opened a later age, or when the
                // player has already completed this advance.
                if ((GetLatestChosenAgeNumber() - plr.GetAgeNumber(true) > 0) ||
                   playerHasResearchedThisAgeAdvance)
                {
                    // Added even when the game value is 0, so it can show in the tooltip as a 0%
                    // line.
                    float advAgeDiscountFromRes = plr.GetGameValue(APlayer.cGameValAgeAdvanceDiscount);
                    reductions.Add(new ACostReduction(advAgeDiscountFromRes, "AgeAdvanceDiscount"));
                }

                // Also apply standard tech discounts in case this is a standard tech.
                float plrStandardTechSpeedAgeDiscountBonus = plr.GetGameValue(APlayer.cGameValTechSpeedReductionStandard);
                // Zero is skipped: it would leave the cost unchanged but still appear as a tooltip
                // line built from appliedReductions.
                if (plrStandardTechSpeedAgeDiscountBonus != 0)
                {
                    reductions.Add(new ACostReduction(plrStandardTechSpeedAgeDiscountBonus, "StandardTechSpeedDiscount"));
                }                
            }
            else // Non-age advance techs
            {
                // Handle tech cost / number of people who have the tech research first.
                float plrTechDiscountOtherPlayers = plr.GetGameValue(APlayer.cGameValTechDiscountFromOtherPlayers);
                // GetPlayersWithTech already keeps only real players who completed the tech; the
                // loop also drops the asking player, so only rivals are counted.
                List<APlayer> playersWithThisTech = GetPlayersWithTech(techCard);
                int numPlayersWithTech = 0;
                foreach (APlayer p in playersWithThisTech)
                {
                    if (p.IsReal() && p.PlayerNum != plr.PlayerNum)
                    {
                        numPlayersWithTech += 1;
                    }
                }
                // The first rival grants nothing, and each further rival adds one compounding
                // entry. Example: 3 rivals give 2 entries, so a value of 0.1 multiplies the cost
                // by 0.81.
                if (numPlayersWithTech >= 2)
                {
                    for (int i = 1; i < numPlayersWithTech; ++i) // This is base 1, not 0.
                    {
                        reductions.Add(new ACostReduction(plrTechDiscountOtherPlayers, "OtherPlayerDiscount"));
                    }
                }

                // The tech's age value, read from the AgeTech tag of the base tech it requires,
                // minus one is compared with the player's age number. Example: age value 2 gives
                // 1, and a player at age 3 has a differential of 2. That player earns base ×
                // 2^exponent, so base 0.05 and exponent 1.5 give about 0.141. A differential of 0
                // or less earns nothing.
                int techEraOfRequires = GetAgeForTech(techCard) - 1;
                int currentAge = plr.GetAgeNumber(true);
                int ageDifferential = currentAge - techEraOfRequires;
                if (ageDifferential >= 1)
                {
                    float plrTechDiscountAgeBase = plr.GetGameValue(APlayer.cGameValTechAgeDiscountBase);
                    float plrTechDiscountAgeExponent = plr.GetGameValue(APlayer.cGameValTechAgeDiscountExponent);
                    
                    float ageTechDiscount = Mathf.Pow(ageDifferential, plrTechDiscountAgeExponent) * plrTechDiscountAgeBase;
                    reductions.Add(new ACostReduction(ageTechDiscount, "AgeTechDiscount"));
                }
                float plrTechSpeedAgeDiscountBonus = plr.GetGameValue(APlayer.cGameValTechSpeedReductionAges);
                // Skipped at zero for the same tooltip reason as the standard tech speed discount.
                if (plrTechSpeedAgeDiscountBonus != 0)
                {
                    reductions.Add(new ACostReduction(plrTechSpeedAgeDiscountBonus, "AgeTechSpeedDiscount"));
                }
            }

            // Doesn't matter which sections of the game each tech belongs to, these should work identically.
            // Since the function signature is the same, once all the ACostReductions are added to the final list it should all work the same.
            if (plr.GetSocialFabricActive())
            {
                // Only while social fabric is active: the player's social fabric cost value is
                // scaled by the player's exploration domain value, and a product of 0 is skipped.
                float socialFabricDomainValue = plr.GetSocialFabricValue(ADomainManager.cDomainExploration);                
                float techCostReductionFromPassiveFactor = plr.GetGameValue(APlayer.cGameValueSocialFabricTechCostReduction) * socialFabricDomainValue;

                if (techCostReductionFromPassiveFactor != 0)
                {
                    reductions.Add(new ACostReduction(techCostReductionFromPassiveFactor, "SocialFabricDiscount"));
                }
            }

            // Check specific techs in case.        
            int NumSources = plr.GetTechSpecificDiscounts(techCard.ID, TempPlayerTechSpecificDiscountSources, TempPlayerTechSpecificDiscountValues);

                // GetTechSpecificDiscounts fills the two reused field buffers and returns how many
                // entries are valid; only indices below NumSources are read.
                if (NumSources > 0)
                {
                    float valuePerDiscount = plr.GetGameValue(APlayer.cGameValTechSpecificTechDiscount);
                    for (int i = 0; i < NumSources; ++i)
                    {
                        // Every source uses the player's single per-discount value and adds its
                        // stored count of identical entries, keyed by the source name. Example: a
                        // count of 2 at 0.05 multiplies the cost by 0.95 × 0.95.
                        int numTimes = TempPlayerTechSpecificDiscountValues[i];
                        string sourceName = TempPlayerTechSpecificDiscountSources[i];
                        for (int j = 0; j < numTimes; ++j)
                        {
                            reductions.Add(new ACostReduction(valuePerDiscount, sourceName));
                        }            
                    }
                }
            

            // Copied out before the multiplication so the caller receives the list that produced
            // the cost; Clear keeps leftovers from the caller's earlier use of the list out of it.
            if (appliedReductions != null)
            {
                appliedReductions.Clear();
                appliedReductions.AddRange(reductions);
            }

            for (int i = 0; i < reductions.Count; ++i)
            {
                ACostReduction r = reductions[i];
                // A reduction of 1 or more drives the running cost to zero or below; the floor
                // that follows brings it back to 1.
                techCostBase *= (1.0f - r.ReductionValue);
            }

            // Clamp
            if (techCostBase < 1.0f)
            {
                // Floor of one point for every tech, whatever the reductions.
                techCostBase = 1.0f;
            }

            // A tech still in progress always needs at least one more point: with 40 points of
            // progress and a computed cost of 35, the cost becomes 41. Completed techs and callers
            // passing allowZeroRemainingCost skip this, so their cost can be at or below the
            // progress.
            if (!allowZeroRemainingCost && !plr.HasCompletedTech(techCard))
            {
                float progress = plr.GetTechPointsForTech(techCard);
                float minimumRemainingProgress = progress + 1;
                if (techCostBase < minimumRemainingProgress)
                    techCostBase = minimumRemainingProgress;
            }

            return techCostBase;
        }

        public ADeck FindDeckForTech(string techID)
        {
            // The deck name is the tech ID up to its first '-': TECHAGE3-BASE maps to deck
            // TECHAGE3.
            string deckName = AGame.Split(techID, '-')[0];
            return ADeckManager.Instance.GetDeck(deckName);
        }

        public List<ACard> GetAllTechs(ADeck techDeck)
        {
            List<ACard> techs = new List<ACard>();
            // Keeps tech-subtype cards from the deck's Definition that lack the TechHidden tag; no
            // other tag excludes a card.
            foreach (ACard card in techDeck.Definition)
            {
                if (card.IsSubtype(CardSubtype.CST_Tech) && 
                    !card.CardTags.HasTag(cCardTagTechHidden))
                {
                    techs.Add(card);
                }
            }

            return techs;
        }

        public List<ACard> GetAllTechs()
        { 
            List<ACard> allTechs = new List<ACard>();
            // Gathers visible techs from every chosen age's deck, in chosen-age order; ages not
            // chosen contribute nothing.
            List<string> chosenAges = GetChosenAges();
            foreach (string chosenAge in chosenAges)
            {
                ADeck ageDeck = GetAgeDeckFromTechName(chosenAge);
                List<ACard> ageTechs = GetAllTechs(ageDeck);
                allTechs.AddRange(ageTechs);
            }
            return allTechs;
        }

        public string GetTechRequirement(ACard checkTech)
        {
            // Only the first requirement param is returned. For special requirements this is the
            // SpecialRequirement marker rather than a tech name. With no tag it is an empty
            // string.
            List<string> reqList = checkTech.CardTags.ParseTagAsParams(cCardTagTechRequirement);
            if (reqList == null || reqList.Count == 0)
            {
                return "";
            }
            return reqList[0];
        }

        public bool CheckTechRequirement(ACard iterTech, APlayer plr)
        {
            // A tech with no requirement tag never passes. A plain first param names a tech the
            // player must have researched. A first param of SpecialRequirement-CountTechsWithReq
            // is followed by a base tech and a count, and it passes when at least that many of the
            // player's researched techs require that base tech.
            List<string> reqList = iterTech.CardTags.ParseTagAsParams(cCardTagTechRequirement);
            if (reqList == null || reqList.Count == 0)
            {
                return false;
            }

            // Special requirement!
            if (reqList[0].StartsWith(cSpecialRequirement))
            {
                // Splits into the shared TechReqSplitStrings field; the marker must split on '-'
                // into exactly two parts, the prefix and the requirement type.
                AGame.Split(TechReqSplitStrings, reqList[0], '-');
                if (TechReqSplitStrings.Count != 2)
                {
                    ALogger.LogWarningFormat("Malformed special requirement {0}", reqList[0]);
                }
                else
                {
                    string reqType = TechReqSplitStrings[1];
                    if (reqType == cSpecialReqCountTechsWithReq)
                    {
                        if (reqList.Count != 3)
                        {
                            ALogger.LogWarningFormat("Using {0} requires exactly 3 params, have {1}", cSpecialReqCountTechsWithReq, reqList.Count);
                        }
                        else
                        {
                            int numResearched = GetResearchedTechCountFromBase(reqList[1], plr);
                            int reqCount = 1;
                            // int.TryParse sets reqCount to 0 when the text does not parse, and
                            // any researched count then meets it.
                            int.TryParse(reqList[2], out reqCount);
                            if (numResearched >= reqCount)
                            {
                                return true;
                            }
                            return false;
                        }
                    }
                    else
                    {
                        ALogger.LogWarningFormat("Unknown special requirement type {0}", reqType);
                    }
                }

                // Malformed markers, wrong param counts and unknown types all fall through to
                // false after their warning.
                return false;
            }

            if (plr.HasResearched(reqList[0]))
            {
                return true;
            }
            return false;
        }

        public bool DoesTechHaveBaseRequirement(ACard iterTech, string baseTech)
        {
            // Exact ordinal match on the first requirement param only, so special-requirement
            // markers never equal a tech name here.
            List<string> reqList = iterTech.CardTags.ParseTagAsParams(cCardTagTechRequirement);
            if (reqList == null || reqList.Count == 0)
            {
                return false;
            }

            if (reqList[0] == baseTech)
            {
                return true;
            }
            return false;
        }

        public int GetResearchedTechCountFromBase(string baseTech, APlayer plr)
        {
            // Only the deck named by the base tech's prefix is scanned, so techs in other decks
            // that require the same base tech are not counted. Hidden techs are dropped by
            // GetAllTechs and are not counted either.
            ADeck ageDeck = FindDeckForTech(baseTech);
            List<ACard> allTechs = GetAllTechs(ageDeck);
            int numResearched = 0;
            foreach (ACard iterTech in allTechs)
            {
                if (DoesTechHaveBaseRequirement(iterTech, baseTech))
                {
                    // Check all techs with this requirement, to see how many the player has gotten.
                    if (plr.HasResearched(iterTech))
                    {
                        numResearched += 1;
                    }
                }
            }
            return numResearched;
        }

        public bool CheckChosenAgeRequirement(ACard techCard)
        {
            string ageName = techCard.CardTags.ParseTagAsParam(cCardTagChosenAgeRequirement);
            // No RequireChosenAge tag means no restriction; otherwise the named age must already
            // be in the chosen list.
            if (string.IsNullOrEmpty(ageName))
            {
                return true;
            }

            return IsChosenAge(ageName);
        }

        public string  GetSpecialStatusText(ACard techCard, APlayer plr, int ageToShow, bool includeLockedMessage = true)
        {
            // Builds up to three lines: age-advance availability, a shortfall for
            // CountTechsWithReq requirements, and a locked notice. Returns null when the tech has
            // no requirement tag, and an empty string when none of the lines apply.
            List<string> reqList = techCard.CardTags.ParseTagAsParams(cCardTagTechRequirement);
            if (reqList == null || reqList.Count == 0)
            {
                return null;
            }

            // One CanPlay result, evaluated for plr, drives both the availability line and the
            // locked line.
            CanPlayResult canPlayResult = techCard.CanPlay(null, true, null, true, plr);

            // Age advance available check goes first.
            string ageAdvanceAvailableLine = "";
            if (techCard.CardTags.HasTag(ACrisisManager.cCardTagCrisisAgeAdvance))
            {
                ACard ageTech = GetAgeTechFromAdvanceTech(techCard);
                // Crisis age-advance techs get the availability line only when ageToShow equals
                // the latest chosen age number.
                if (GetLatestChosenAgeNumber() == ageToShow)
                {
                    if (canPlayResult == CanPlayResult.CPR_CanPlay)
                    {
                        ageAdvanceAvailableLine = AStringTable.Instance.GetString("UI-TechTree-CrisisAgeAvailable");
                    }
                    else
                    {
                        ageAdvanceAvailableLine = AStringTable.Instance.GetString("UI-TechTree-CrisisAgeUnavailable");
                    }
                }
            }

            string techReqLine = "";
            // Needs at least three params and the CountTechsWithReq type. The line appears only
            // while the player is short; for example, 2 of 3 researched fills the format with 2
            // and 3.
            if (reqList.Count >= 3 && reqList[0].StartsWith(cSpecialRequirement))
            {
                List<string> specialReqSplit = AGame.Split(reqList[0], '-');
                if (specialReqSplit.Count >= 2 && specialReqSplit[1] == cSpecialReqCountTechsWithReq)
                {
                    int numResearched = GetResearchedTechCountFromBase(reqList[1], plr);
                    int reqCount = 1;
                    int.TryParse(reqList[2], out reqCount);
                    if (numResearched < reqCount)
                    {
                        techReqLine = string.Format(AStringTable.Instance.GetString("UI-TechTree-RequiredTechsFormat"), numResearched, reqCount);
                    }
                }
            }

            string ageLockedLine = "";
            // Any result other than CPR_CanPlay adds the locked line, unless the caller turned it
            // off.
            if (canPlayResult != CanPlayResult.CPR_CanPlay && includeLockedMessage)
            {
                ageLockedLine = AStringTable.Instance.GetString("UI-TechTree-AgeLocked");
            }

            StringBuilder concatLinesToString = new StringBuilder();
            if (!string.IsNullOrEmpty(ageAdvanceAvailableLine))
                concatLinesToString.AppendLine(ageAdvanceAvailableLine);
            if (!string.IsNullOrEmpty(techReqLine))
                concatLinesToString.AppendLine(techReqLine);
            if (!string.IsNullOrEmpty(ageLockedLine))
                concatLinesToString.AppendLine(ageLockedLine);

            // AppendLine leaves a newline after the last line, and it is trimmed so callers get no
            // blank tail.
            string trimmedString = AGame.TrimTrailingWhitespace(concatLinesToString, false);
            return trimmedString;
        }

        public string GetAgeDeckName(string ageTech)
        {
            // Both the TECHAGE prefix and the -BASE suffix are required: TECHAGE3-BASE gives deck
            // name TECHAGE3, and anything else logs and returns an empty string.
            if (!ageTech.EndsWith(cTechBaseSuffix) ||
              !ageTech.StartsWith(cTechBasePrefix))
            {
                ALogger.LogWarningFormat("GetAgeDeckName has invalid age tech {0}!", ageTech);
                return "";
            }
            string ageDeckName = ageTech.Remove(ageTech.Length - cTechBaseSuffix.Length, cTechBaseSuffix.Length);
            return ageDeckName;
        }

        public ADeck GetAgeDeckFromTechName(string ageTech)
        {
            string deckName = GetAgeDeckName(ageTech);
            return ADeckManager.Instance.GetDeck(deckName);
        }

        public string GetChosenAge(int ageNumber)
        {
            List<string> chosenAges = GetChosenAges();
            // Indexed by 0-based age number; out-of-range numbers, which is every number when no
            // age is chosen, give an empty string.
            if (ageNumber < 0 || ageNumber >= chosenAges.Count)
            {
                return "";
            }

            return chosenAges[ageNumber];
        }

        public int GetChosenAgeNumber(string ageTech)
        {
            List<string> chosenAges = GetChosenAges();
            // Returns the first index whose entry equals ageTech exactly, or -1 when the age is
            // not chosen.
            int num = 0;
            foreach (string s in chosenAges)
            {
                if (s == ageTech)
                {
                    return num;
                }
                num += 1;
            }
            return -1;
        }

        public int GetMaxChosenAge()
        {
            // Highest valid index, or -1 while no age is chosen.
            return GetChosenAges().Count - 1;
        }

        public List<string> GetChosenAges()
        {
            // This is the same list object AddChosenAge appends to.
            return AGame.Instance.ChosenAges;
        }

        public bool DoesAgeBaseHaveTag(ACard ageBaseCard, string tag)
        {
            if (ageBaseCard == null)
            {
                return false;
            }

            return ageBaseCard.CardTags.HasTag(tag);
        }

        public bool IsChosenAge(List<string> ageNameList)
        {
            bool found = false;

            // Each name goes through the single-name overload, costing one pass over the chosen
            // ages per name.
            foreach(string s in ageNameList) {
                if (!IsChosenAge(s))
                {
                    return false;
                }
                else
                {
                    found = true; // Handle case with empty list being passed
                }
            }
            return found; // True only if the list is non-empty and every age is chosen
        }

        public bool IsChosenAge(string ageName)
        {
            foreach (string age in AGame.Instance.ChosenAges)
            {
                // String.CompareTo compares with the current culture, unlike the == used in
                // GetChosenAgeNumber.
                if (ageName.CompareTo(age) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        // 0-based.
        public int GetLatestChosenAgeNumber()
        {
            // Same value as GetMaxChosenAge, so -1 when no age is chosen.
            return GetMaxChosenAge();
        }

        public int GetLatestChosenEraIndex()
        {            
            // Buckets the latest 0-based age number into era indices: 0 → 0, 1–2 → 1, 3–5 → 2, 6–7
            // → 3, 8 and above → 4. An empty chosen list (-1) lands in 0. The thresholds match
            // GetEraOfAge.
            int latestChosenAge = GetMaxChosenAge();
            if (latestChosenAge < 1)
            {
                return 0;
            }
            else if (latestChosenAge < 3)
            {
                return 1;
            }
            else if (latestChosenAge < 6)
            {
                return 2;
            }
            else if (latestChosenAge < 8)
            {
                return 3;
            }
            // 8 or future.
            return 4;            
        }

        public Era GetEraOfAge(int zeroBasedAgeNumber)
        {
            // Age 4, for example, is not below 3 but is below 6, so it is Middle.
            if (zeroBasedAgeNumber < 1)
            {
                return Era.Stone;
            }
            else if (zeroBasedAgeNumber < 3)
            {
                return Era.Ancient;
            }
            else if (zeroBasedAgeNumber < 6)
            {
                return Era.Middle;
            }
            else if (zeroBasedAgeNumber < 8)
            {
                return Era.Modern;
            }
            return Era.Future;
        }

        public string GetLatestChosenAgeTech()
        {
            // latestChosenAge is Count − 1, so whenever an age is chosen the last entry is
            // returned.
            int latestChosenAge = GetMaxChosenAge();
            if (latestChosenAge >= AGame.Instance.ChosenAges.Count)
            {
                return "TECHAGE1-BASE";
            }
            return AGame.Instance.ChosenAges[latestChosenAge];
        }

        public ACard GetLatestChosenAgeCard()
        {
            string latestChosenAge = GetLatestChosenAgeTech();
            // FindCardAuto resolves the ID without a deck being named.
            ACard ageCard = ADeckManager.Instance.FindCardAuto(latestChosenAge);
            return ageCard;
        }

        public void AddChosenAge(string chosenAgeTech) //Used when moving age forward
        {
            // A duplicate name returns at once with no side effects. Otherwise the steps run in
            // this order: clear charging crises, append the age, notify each real player, mark the
            // entities the new age's techs unlock or spawn as discovered, and refresh the minimap
            // so new discoveries show.
            if (AGame.Instance.ChosenAges.Contains(chosenAgeTech))
            {
                return;
            }

            // Clear all the charging crises
            ACrisisManager.Instance.ClearAllChargingCrises();
            AGame.Instance.ChosenAges.Add(chosenAgeTech);

            // Update dialogs.
            foreach (APlayer plr in AGame.Instance.Players)
            {
                if (plr.IsReal())
                {
                    plr.OnAddChosenAge(chosenAgeTech);
                }
            }

            // Update discoverable entities.
            List<string> discoverableEntities = GetDiscoverableEntities(chosenAgeTech);
            // A missing base card or deck gives null, in which case nothing is marked discovered
            // but the age stays added.
            if (discoverableEntities != null)
            {
                foreach (string str in discoverableEntities)
                {
                    AGame.Instance.SetEntityDiscovery(str, true);
                }
            }

            // Update the minimap in case something new was discovered.
            AMinimapPanel.Instance.ApplyFilterSettings(false);
        }

        public ACard GetChosenAgeAdvanceTech(int ageTierNum)
        {
            // ageTierNum is a 0-based chosen-age index. Index 0 has no previous age whose deck
            // could hold an advance tech into it, so it is refused.
            if (ageTierNum < 1)
            {
                ALogger.LogWarning(string.Format("GetChosenAgeAdvanceTech called on age tier {0}, must be 2 or higher!", ageTierNum));
                return null;
            }

            string ageName = GetChosenAge(ageTierNum);
            // No chosen age at this index yet gives null.
            if (string.IsNullOrEmpty(ageName))
            {
                return null;
            }

            // Get the previous age deck and get the advance tech for this age name.
            string previousAge = GetChosenAge(ageTierNum-1);
            // The advance tech lives in the previous age's deck: for tier 2, the deck of chosen
            // age 1 is searched for the advance whose target base tech ID equals chosen age 2.
            ADeck previousAgeDeck = GetAgeDeckFromTechName(previousAge);

            List<ACard> ageAdvTechs = GetAllTechsFromDeck(previousAgeDeck, cCardTagAgeAdvance);
            foreach (ACard ageAdvTech in ageAdvTechs)
            {
                if (GetAgeTechFromAdvanceTech(ageAdvTech).ID == ageName)
                {
                    return ageAdvTech;
                }
            }

            return null;
        }

        public List<APlayer> GetPlayersWithTech(ACard techCard)
        {
            List<APlayer> techPlayers = new List<APlayer>();

            // Only real players are considered, and only completed research counts, not partial
            // progress.
            foreach (APlayer checkPlayer in AGame.Instance.Players)
            {
                if (!checkPlayer.IsReal())
                    continue;

                if (checkPlayer.HasCompletedTech(techCard))
                {
                    techPlayers.Add(checkPlayer);
                }
            }

            return techPlayers;
        }

        public List<ACard> GetPossibleAgesFrom(ACard ageCard)
        {
            // Advance options from an age are the tech-subtype cards in its deck tagged
            // AgeAdvance.
            return GetAllTechsFromAge(ageCard, cCardTagAgeAdvance, CardSubtype.CST_Tech);
        }

        public List<ACard> GetAllTechsFromAge(ACard ageCard, string matchTag = "", CardSubtype filterSubtype = CardSubtype.CST_All)
        {
            // ageCard.ID must be a TECHAGE...-BASE ID for GetAgeDeckName to accept it.
            ADeck targetDeck = GetAgeDeckFromTechName(ageCard.ID);
            List<ACard> techCards = GetAllTechsFromDeck(targetDeck, matchTag, filterSubtype);

            return techCards;
        }

        public List<ACard> GetAllTechsFromDeck(ADeck ageDeck, string matchTag = "", CardSubtype filterSubtype = CardSubtype.CST_All)
        {
            // With no tag and CST_All, the zone list from GetCardListByZone is returned as is.
            // Otherwise a new list is built, testing the subtype first and then the tag.
            List<ACard> allCards = ageDeck.GetCardListByZone(DeckZone.DZ_Definition);

            // Quick return
            bool needFilter = true;
            if (string.IsNullOrEmpty(matchTag))
            {
                needFilter = false;
            }
            if (!needFilter && filterSubtype == CardSubtype.CST_All)
            {
                return allCards;
            }

            List<ACard> matchCards = new List<ACard>();
            foreach (ACard card in allCards)
            {
                if (!card.IsSubtype(filterSubtype))
                    continue;

                if (!needFilter || card.CardTags.HasTag(matchTag))
                {
                    matchCards.Add(card);
                }
            }

            return matchCards;
        }

        public ACard GetAdvanceTechFromAgeTech(string fromAgeTechName, ACard ageTech)
        {
            // Reverse of GetAgeTechFromAdvanceTech: scans the advance techs in fromAgeTechName's
            // deck for one whose target base tech has ageTech's ID. Null cards and advances
            // without a resolvable target are logged and skipped, and no match gives null.
            ADeck fromAgeDeck = GetAgeDeckFromTechName(fromAgeTechName);
            if (fromAgeDeck == null)
            {
                ALogger.LogWarning("Could not find deck for " + fromAgeTechName);
                return null;
            }

            List<ACard> ageAdvTechs = GetAllTechsFromDeck(fromAgeDeck, cCardTagAgeAdvance);
            foreach(ACard ageAdvTech in ageAdvTechs)
            {
                if (ageAdvTech == null)
                {
                    ALogger.LogWarning("GetAdvanceTechFromAgeTech found null tech in deck " + fromAgeDeck.DeckName);
                    continue;
                }

                ACard techOriginAge = GetAgeTechFromAdvanceTech(ageAdvTech);
                if (techOriginAge == null)
                {
                    ALogger.LogWarning("Could not find age tech from advance tech " + ageAdvTech.ID);
                    continue;
                }

                if (techOriginAge.ID == ageTech.ID)
                {
                    return ageAdvTech;
                }
            }
            return null;
        }

        public ACard GetAgeTechFromAdvanceTech(ACard advTech)
        {
            // An advance tech must have exactly one choice; any other count is treated as
            // malformed and gives null.
            if (advTech.Choices.Count != 1)
            {
                ALogger.LogWarningFormat("Age {0} has {1} choices, may be malformed for GetAgeTechFromAdvanceTech", advTech.ID, advTech.Choices.Count);
                return null;
            }

            foreach(ACardEffect effect in advTech.Choices[0].Effects)
            {
                if (effect.EffectType == CardEffectType.CE_ResearchTech)
                {
                    string researchTechName = effect.Payload;
                    // The first ResearchTech effect decides: its payload names the target age
                    // tech, whose deck is found by name. The card returned is that deck's
                    // AgeBaseTech-tagged tech, not a card looked up from the payload.
                    ADeck ageDeck = GetAgeDeckFromTechName(researchTechName);
                    // The payload in this case is the TECHAGE-BASE tech, so we can just reverse lookup that.
                    return GetBaseTechFromAgeDeck(ageDeck);
                }
            }

            ALogger.LogWarningFormat("Could not find suitable age tech from advance tech {0}", advTech.ID);
            return null;
        }

        public ACard GetBaseTechFromChosenAge(int chosenAge)
        {
            // Resolves the chosen age name by index, then finds the card of that name in the
            // definition zone of its own deck.
            string ageName = Instance.GetChosenAge(chosenAge);
            return Instance.GetAgeDeckFromTechName(ageName).FindFirstCardByName(ageName, DeckZone.DZ_Definition);
        }

        public ACard GetBaseTechFromChosenAge(string deckName)
        {
            // Here the argument is a deck name, not an age index; the result is the deck's
            // AgeBaseTech-tagged tech.
            ADeck ageDeck = ADeckManager.Instance.GetDeck(deckName);
            return GetBaseTechFromAgeDeck(ageDeck);
        }

        public ACard GetBaseTechFromAge(string ageName)
        {
            ADeck ageDeck = GetAgeDeckFromTechName(ageName);
            return GetBaseTechFromAgeDeck(ageDeck);
        }

        public ACard GetBaseTechFromAgeDeck(ADeck ageDeck)
        {
            // Only tech-subtype cards with the AgeBaseTech tag qualify. None gives null with a
            // warning, and several give the first one with a warning.
            List<ACard> baseTechs = GetAllTechsFromDeck(ageDeck, APlayer.cCardTagAgeBaseTech, CardSubtype.CST_Tech);
            if (baseTechs.Count == 0)
            {
                ALogger.LogWarningFormat("Could not find base tech in deck {0}!", ageDeck.DeckName);
                return null;
            }
            else if (baseTechs.Count > 1)
            {
                ALogger.LogWarningFormat("Ambiguous base tech in deck {0}", ageDeck.DeckName);
            }
            return baseTechs[0];
        }

        // Shortcut to get an age image path, loaded into a Sprite.
        public Sprite GetAgeImage(ACard ageTech)
        {
            // Resources.Load takes a path relative to a Resources folder, without a file
            // extension; an empty path or a missing asset gives null.
            string path = GetAgeImagePath(ageTech);
            if (!string.IsNullOrEmpty(path))
            {
                return Resources.Load(path, typeof(Sprite)) as Sprite;
            }
            return null;
        }

        // Should map to an image in the Resources directory.
        public string GetAgeImagePath(ACard ageTech)
        {
            string ageImagePath = "";
            // Takes the first param of the AgeImage tag. With no tag the result is an empty
            // string, which GetAgeImage turns into null.
            List<string> ageImageParams = ageTech.CardTags.ParseTagAsParams(cAgeImage, true);
            if (ageImageParams != null && ageImageParams.Count > 0)
            {
                ageImagePath = ageImageParams[0];
            }
            return ageImagePath;
        }

        public string GetAgeTitle(ACard ageTech)
        {
            string ageBase = GetAgeBase(ageTech);
            // The key is the age base plus -AgeTitle, so TECHAGE3-BASE looks up TECHAGE3-AgeTitle.
            // An ID without the -BASE suffix yields the bare key -AgeTitle.
            string stringKey = string.Format("{0}-AgeTitle", ageBase);
            return AStringTable.Instance.GetString(stringKey);
        }

        public string GetAgeBase(ACard ageTech)
        {
            return GetAgeBase(ageTech.ID);            
        }

        public string GetAgeBase(string techID)
        {
            // Unlike GetAgeDeckName, only the suffix is checked and nothing is logged; IDs without
            // it give an empty string.
            if (techID.EndsWith(cTechBaseSuffix))
            {
                return techID.Remove(techID.Length - cTechBaseSuffix.Length, cTechBaseSuffix.Length);
            }

            return "";
        }

        public ACard GetDefaultAgeTech(int targetAge)
        {
            // targetAge is 0-based while the ID's number is 1-based: targetAge 2 looks up
            // TECHAGE3-BASE.
            string ageTech = string.Format("TECHAGE{0}-BASE", targetAge + 1);
            return ADeckManager.Instance.FindCardAuto(ageTech);
        }

        public List<ACard> DebugAdvanceAge(APlayer plr, int targetAge, bool applyAdvance, float techChance)
        {
            // Debug helper that fakes progress through the player's current age and can also move
            // the player into targetAge. It refuses unless targetAge is exactly one past the
            // player's age number. It researches a random subset of the current age's unfinished
            // non-advance techs and tops the count up to two from the deferred ones. It returns
            // every card it marked researched, in the order marked.
            List<ACard> techsResearched = new List<ACard>();
            // Fake the earlier progress.
            if (targetAge < 1)
            {
                ALogger.LogWarningFormat("DebugAdvanceAge {0}, invalid", targetAge);
                return techsResearched;
            }
            
            if (plr.GetAgeNumber(true) + 1 != targetAge)
            {
                ALogger.LogWarningFormat("DebugAdvanceAge {0} called but not in valid previous age!", targetAge);
                return techsResearched;
            }

            // The player's age name leads to its base tech, and from there to every tech-subtype
            // card in that age's deck; the shuffle below sets the order in which deferred techs
            // are later topped up.
            string curAge = plr.GetAge();
            // -BASE
            ACard ageBase = GetBaseTechFromAge(curAge);
            // Get all of the techs from this age.
            List<ACard> ageTechs = GetAllTechsFromAge(ageBase, "", CardSubtype.CST_Tech);

            // Shuffle the list.
            ACard.ShuffleList(ageTechs);

            // Check number of techs researched, if less than 2 we research skipped ones.
            int techsResearched_NotAges = 0;
            // Only techs researched by this call count toward the minimum; techs already complete
            // are skipped and do not count.
            int minNumberOfTechs = 2;

            // Techs skipped due to the chance roll go into this list instead.
            List<ACard> additionalAges = new List<ACard>();
            // Populate techs
            foreach (ACard iterTech in ageTechs)
            {
                // Advance techs are handled only at the end, when applyAdvance is set.
                if (iterTech.CardTags.HasTag(cCardTagAgeAdvance))
                {
                    continue;
                }

                // If we've already completed it, don't count it.
                float techProgress = plr.GetTechProgress(iterTech, false);
                // GetTechProgress is read as a fraction where 1.0 means complete.
                if (techProgress >= 1.0f)
                {
                    continue;
                }
                // A techChance of 1 or more skips the roll. Otherwise a roll above techChance
                // defers the tech: with techChance 0.3, a roll of 0.5 defers it and a roll of 0.2
                // researches it.
                if (techChance < 1.0f && AMath.GetRandomRange(AGame.Instance.GameRand, 0, 1.0f) > techChance)
                {
                    additionalAges.Add(iterTech);
                    continue;
                }
                techsResearched_NotAges += 1;
                plr.SetResearched(iterTech.ID);
                techsResearched.Add(iterTech);
            }

            if (techsResearched_NotAges < minNumberOfTechs)
            {
                // Tops up from deferred techs in shuffled order: with 0 researched and 4 deferred,
                // the first 2 deferred are researched. If fewer were deferred than needed, all of
                // them are researched.
                int howManyMoreTechsDoWeNeed = minNumberOfTechs - techsResearched_NotAges;
                for (int i = 0; i < howManyMoreTechsDoWeNeed; ++i)
                {
                    if (i >= additionalAges.Count)
                        break;

                    ACard iterTech = additionalAges[i];
                    plr.SetResearched(iterTech.ID);
                    techsResearched.Add(iterTech);
                }               
            }

            // Advance the age?
            if (applyAdvance)
            {
                // When targetAge has no chosen age yet, the default TECHAGE{targetAge+1}-BASE is
                // assumed and its advance tech is looked for in the current age's deck. Otherwise
                // the advance tech leading into the chosen age is used.
                string chosenAge = GetChosenAge(targetAge);
                ACard ageTech = null;
                if (string.IsNullOrEmpty(chosenAge))
                {
                    ACard newDefaultAgeTech = GetDefaultAgeTech(targetAge);
                    // Find by checking "beneath" the current tech.
                    ageTech = GetAdvanceTechFromAgeTech(ageBase.ID, newDefaultAgeTech);
                }
                else
                {
                    ageTech = GetChosenAgeAdvanceTech(targetAge);
                }

                // Only the advance tech is marked researched here; the age itself is not added to
                // the chosen list.
                if (ageTech == null)
                {
                    ALogger.LogWarning(string.Format("No age tech found for {0} / {1}", chosenAge, targetAge));
                }
                else {
                    plr.SetResearched(ageTech.ID);
                    techsResearched.Add(ageTech);
                }
            }

            return techsResearched;
        }

        // Returns -1 if no age tech is required to research this tech
        // Otherwise return the Age of this tech
        public int GetAgeForTech(ACard techCard)
        {
            // Get the age requirement.
            string ageTechRequirement = GetTechRequirement(techCard);            
            if (string.IsNullOrEmpty(ageTechRequirement))
            {
                return -1;
            }

            // The first requirement param is treated as a base age tech name; if no deck is found
            // for it, the method logs and returns -1, the same result as having no requirement.
            ADeck ageDeck = GetAgeDeckFromTechName(ageTechRequirement);
            if (ageDeck == null)
            {
                ALogger.LogWarning("Could not find age deck for " + ageTechRequirement + " from card " + techCard.ID + "!");
                return -1;
            }
            
            // A card missing from the deck reaches GetAgeForBaseTech as null, which returns 0
            // rather than -1.
            ACard requiredAgeTech = ageDeck.FindFirstCardByName(ageTechRequirement, DeckZone.DZ_Definition);
            return GetAgeForBaseTech(requiredAgeTech);
        }

        public int GetAgeForBaseTech(string baseTechName)
        {
            // Name overload: the same deck lookup as GetAgeForTech, then the card overload.
            ADeck ageDeck = GetAgeDeckFromTechName(baseTechName);
            if (ageDeck == null)
            {
                ALogger.LogWarning("GetAgeForBaseTech - Could not find deck for " + baseTechName);
                return -1;
            }

            ACard baseTech = ageDeck.FindFirstCardByName(baseTechName, DeckZone.DZ_Definition);
            return GetAgeForBaseTech(baseTech);
        }
        
        public int GetAgeForBaseTech(ACard baseTech)
        {
            // A null card logs and gives 0.
            if (baseTech == null)
            {
                ALogger.LogWarning("GetAgeForBaseTech called with Null card");
                return 0;
            }            
            
            // The age is specified in the age tech tag.
            int requiredAgeValue = 0;
            // The AgeTech tag's param holds the age value; GetTagParamAsInt's bool result is not
            // checked.
            baseTech.CardTags.GetTagParamAsInt(ACard.cCardTagAgeTech, out requiredAgeValue);

            return requiredAgeValue;
        }

        // Returns 0 if invalid.
        public int GetAgeForAdvanceTech(ACard advTech)
        {
            // A malformed advance tech or an unresolvable target passes null on to
            // GetAgeForBaseTech, which gives the 0.
            ACard ageTech = GetAgeTechFromAdvanceTech(advTech);
            return GetAgeForBaseTech(ageTech);
        }

        public List<int> GetAllPlayersResearchingAgeAdvance(int targetAge)
        {
            // Collects the player numbers of real, non-eliminated players whose current research
            // is an age-advance tech with a target age value equal to targetAge; players
            // researching nothing are skipped.
            List<int> playersResearching = new List<int>();
            foreach (APlayer plr in AGame.Instance.Players)
            {
                if (!plr.IsReal() ||
                    plr.GetIsEliminated())
                {
                    continue;
                }

                ACard curTech = plr.GetCurrentTech();
                if (curTech == null) continue;

                if (!IsAgeAdvanceTech(curTech))
                {
                    continue;
                }

                if (GetAgeForAdvanceTech(curTech) == targetAge)
                {
                    playersResearching.Add(plr.PlayerNum);
                }
            }

            return playersResearching;
        }

        public bool IsAgeAdvanceTech(ACard checkTech)
        {
            // Null input logs and counts as not an advance.
            if (checkTech == null || checkTech.CardTags == null)
            {
                ALogger.LogWarning("Null Card or CardTags for checking IsAgeAdvanceTech");
                return false;
            }
            
            if (checkTech.CardTags.HasTag(ATechManager.cCardTagAgeAdvance))
            {
                return true;
            }

            return false;
        }
        
        public bool IsAgeBaseTech(ACard checkTech)
        {
            if (checkTech.CardTags.HasTag(APlayer.cCardTagAgeBaseTech))
            {
                return true;
            }

            return false;
        }

        public bool IsCrisisAgeTech(ACard checkTech)
        {
            if (checkTech.CardTags.HasTag(ACrisisManager.cCardTagCrisisAge))
            {
                return true;
            }
            return false;
        }

        public bool ValidateChosenAgeAdvance(ACard checkTech)
        {
            // This is a quick check to make sure that the age advance tech the player is currently researching
            // is still actually possible (since we can hot swap ages now).
            int ageNumber = GetAgeForAdvanceTech(checkTech) - 1;
            // The target age value minus one is used as the chosen-age index, so a value of 4
            // checks index 3. Only an advance that is the chosen advance into that index passes;
            // an index with no chosen age fails.
            ACard chosenAgeAdvanceTech = GetChosenAgeAdvanceTech(ageNumber);
            if (chosenAgeAdvanceTech != null && chosenAgeAdvanceTech.ID == checkTech.ID)
            {
                return true;
            }
            return false;
        }

        public bool ValidateTech(ACard checkTech, out bool isLockedFutureAgeAdvance)
        {
            // Ordinary techs are always valid. An advance into an already chosen index is valid
            // only if it is that index's chosen advance, and then isLockedFutureAgeAdvance is set.
            // An advance into an unchosen index is valid only for the index right after the latest
            // chosen one.
            bool isAgeAdvance = IsAgeAdvanceTech(checkTech);
            isLockedFutureAgeAdvance = false;
            if (isAgeAdvance)
            {
                // First off, the current chosen age according to the game.
                // Have to convert to current age
                int ageNumber = GetAgeForAdvanceTech(checkTech) - 1;

                ACard chosenAgeAdvanceTech = GetChosenAgeAdvanceTech(ageNumber);
                if (chosenAgeAdvanceTech != null)
                {
                    if (chosenAgeAdvanceTech.ID != checkTech.ID)
                    {
                        return false;
                    }

                    // Other people may have selected a different age advance, but this age exists -
                    // so if you owned it, it stays.
                    isLockedFutureAgeAdvance = true;
                    return true;
                }
                else
                {
                    int latestAge = GetLatestChosenAgeNumber();
                    int nextAge = latestAge + 1;
                    // Example: with three chosen ages (latest index 2), an advance to age value 4
                    // gives index 3 and passes, while one to value 5 gives index 4 and is
                    // rejected.
                    if (ageNumber != (nextAge))
                    {
                        ALogger.LogWarning(string.Format("Could not find an age advance tech for {0} (from {1}) but latest chosen age was {2}!", ageNumber-1, checkTech.ID, nextAge));
                        return false;
                    }
                }
            }
            return true;
        }

        // Age sunset
        // The 0 -based age leaving scope.
        public void CheckAgeSunset(int ageNumber)
        {
            // Walks every game data string whose key starts with AgeSunset. Each key carries a
            // 0-based target age after a ':' and each value names a card to play. Entries whose
            // target equals ageNumber are removed and their card is played, with no player passed,
            // when CanPlay allows; entries for other ages stay.
            AGameData gameData = AGame.Instance.GetComponent<AGameData>();
            List<AGameDataStringEntry> sunsetTechs = gameData.FindAllStringsWithPrefix(cAgeSunset);
            List<string> toRemove = new List<string>();

            foreach (AGameDataStringEntry entry in sunsetTechs)
            {
                string crisisName;
                string targetAge;
                // Split on ':' into two parts; only the second, the target age, is used
                // afterwards.
                AGame.Split(entry.Key, ':', out crisisName, out targetAge);

                int sunsetTechTargetAgeNum = -1;
                int.TryParse(targetAge, out sunsetTechTargetAgeNum);
                if (sunsetTechTargetAgeNum == -1)
                {
                    ALogger.LogWarning("Malformed sunset key " + entry.Key + ", cannot parse target age " + targetAge);
                    toRemove.Add(entry.Key);
                    continue;
                }

                if (ageNumber == sunsetTechTargetAgeNum)
                { 
                    // Queued for removal before the card lookup, so the entry goes even when its
                    // card is missing or cannot be played, and it fires at most once.
                    toRemove.Add(entry.Key);

                    // The "value" of the key is the tech to play once the sunset point is reached.
                    string techName = entry.Value;
                    ACard techCard = ACard.FindFromText(techName);
                    if (techCard == null)
                    {
                        ALogger.LogWarning("Sunset key " + entry.Key + ", could not find card " + techName + "!");
                        continue;
                    }

                    if ((techCard.CanPlay(null, true, null, true, null, false)) == CanPlayResult.CPR_CanPlay)
                    {
                        techCard.Play(null, null, null);
                    }
                }
            }

            // Removal waits until the loop is done, so the data store is not changed while its
            // matches are still being walked.
            foreach (string removeStr in toRemove)
            {
                gameData.RemoveStringValue(removeStr);
            }
        }

        public AAgeStage GetAgeStage(string crisisName)
        {
            // Reads a crisis's stage from three float flags in AGameData: cCrisisSetup-name,
            // AgeSunset-name and AgeActive-name. No setup means None. A sunset value of 1 also
            // means None, even if the active flag is still 1. An active value of 1 means Active.
            // Anything else after setup counts as ChargingCrisis.
            AGameData gameData = AGame.Instance.GetComponent<AGameData>();

            string crisisSetupKey = ACrisisManager.cCrisisSetup + "-" + crisisName;
            if (gameData.GetFloatValue(crisisSetupKey) == 0)
            {
                return AAgeStage.AS_None;
            }

            string crisisSunsetKey = cAgeSunset + "-" + crisisName;
            if (gameData.GetFloatValue(crisisSunsetKey) == 1)
            {
                return AAgeStage.AS_None;
            }

            string crisisActiveKey = cAgeActive + "-" + crisisName;
            if (gameData.GetFloatValue(crisisActiveKey) == 1)
            {
                return AAgeStage.AS_Active;
            }
            
            // If it hasn't sunset or been activated, it is still charging.
            return AAgeStage.AS_ChargingCrisis;
        }

        public bool CheckAgeStage(string crisisName, AAgeStage checkStage)
        {
            AAgeStage stage = GetAgeStage(crisisName);
            if (stage == checkStage)
            {
                return true;
            }

            return false;
        }

        private List<string> GetDiscoverableEntities(string ageTech)
        {
            // Returns each distinct entity name unlocked or spawned by cards in the given base age
            // tech's deck. It reads tech-subtype cards and cards whose ID ends in
            // -STANDARDUPDATES, leaving out age advances. It returns null when the base card or
            // the deck is missing.
            ACard baseAgeTech = ADeckManager.Instance.FindCardAuto(ageTech);
            if (baseAgeTech == null)
            {
                ALogger.LogWarning("Cannot find base tech card for " + ageTech);
                return null;
            }

            HashSet<string> discoverableEntities = new HashSet<string>();

            // Now we have the base age tech, we can get its deck and then all the cards (minus age advance cards).
            string ageDeckName = GetAgeDeckName(ageTech);
            ADeck ageDeck = ADeckManager.Instance.GetDeck(ageDeckName);
            if (ageDeck == null)
            {
                ALogger.LogWarning("Could not find deck " + ageDeckName);
                return null;
            }

            // Just parse all the tech cards for UnlockContent/SpawnEntity effects of entities.
            foreach(ACard personalTechCard in ageDeck.Definition)
            {
                if(personalTechCard.IsSubtype(CardSubtype.CST_Tech) || 
                    personalTechCard.ID.EndsWith(cTechStandardUpdateSuffix))
                {
                    if (!personalTechCard.CardTags.HasTag(ATechManager.cCardTagAgeAdvance))
                    {
                        AddDiscoverableEntitiesForTech(discoverableEntities, personalTechCard);
                    }
                }
            }

            // The HashSet removes duplicates, and the list order follows the set's enumeration.
            List<string> convertToList = new List<string>();
            foreach (string str in discoverableEntities)
            {
                convertToList.Add(str);
            }

            return convertToList;
        }

        private void AddDiscoverableEntitiesForTech(HashSet<string> discoverableEntities, ACard techCard)
        {
            // Scans every effect of every choice. UnlockContent payloads are entity names, except
            // domain specialization payloads of the form prefix,name; those name a reward deck
            // whose tech cards are scanned recursively. SpawnEntity payloads take the form
            // amount,entityName, and only the name is kept.
            foreach (ACardChoice ch in techCard.Choices)
            {
                // Unlock Content and Spawn Entity should count as discoverables.
                foreach (ACardEffect c in ch.Effects)
                { 
                    if (c.EffectType == CardEffectType.CE_UnlockContent)
                    {
                        // Exception for age-based "domain tech" payouts.
                        if (c.Payload.StartsWith(ADomainManager.cDomainSpecialization))
                        {
                            string specPrefix = "";
                            string specName = "";
                            AGame.Split(c.Payload, ',', out specPrefix, out specName);

                            // The reward deck comes from the visualized player's ADomainManager,
                            // so the result depends on which player is shown; a missing deck skips
                            // only this effect.
                            ADeck specializedRewardDeck = AGame.Instance.GetVisualizedPlayer().GetComponent<ADomainManager>().GetRewardDeck(specName);
                                
                            if (specializedRewardDeck == null)
                            {
                                ALogger.LogWarning("invalid deck " + specName + "!");
                                continue;
                            }

                            foreach(ACard card in specializedRewardDeck.Definition)
                            {
                                if (card.IsSubtype(CardSubtype.CST_Tech))
                                {
                                    AddDiscoverableEntitiesForTech(discoverableEntities, card);
                                }
                            }
                        }
                        else
                        {
                            AddDiscoverableEntity(discoverableEntities, c.Payload);
                        }
                        
                    }
                    else if (c.EffectType == CardEffectType.CE_SpawnEntity)
                    {
                        string amt; string entityName;
                        AGame.Split(c.Payload, ',', out amt, out entityName);
                        // An empty entity name from the split is not recorded.
                        if(!string.IsNullOrEmpty(entityName))
                        {          
                            AddDiscoverableEntity(discoverableEntities, entityName);
                        }
                    }
                }
            }
        }

        private void AddDiscoverableEntity(HashSet<string> discoverableEntities, string entityType)
        {
            if (discoverableEntities.Contains(entityType))
            {
                return;
            }

            discoverableEntities.Add(entityType);
        }

        public string GetTechCostTooltip(ACard forTech, APlayer plr, bool includeProgress = true)
        {
            // reuse existing logic to build up a tooltip with discounts applied.
            List<ACostReduction> appliedReductions = new List<ACostReduction>();
            // Runs the full cost calculation to get both the cost and the reductions behind it,
            // then prints one text line per reduction into the header, with the progress line on
            // top when includeProgress is set.
            float techCost = GetCostForTech(forTech, plr, appliedReductions);

            StringBuilder sb = new StringBuilder();
            // A leading empty line separates the reduction lines from the header text whenever
            // there are any.
            if (appliedReductions.Count > 0)
            {
                sb.AppendLine("");
            }
            foreach (ACostReduction reduction in appliedReductions)
            {
                string keyName = string.Format("Game-Misc-TechCostReduction-{0}", reduction.ReductionKey);
                string displayStr = AStringTable.Instance.GetString(keyName);
                string plusMinus = "-";
                
                string warningPrefix = "";
                string warningPostfix = "";

                // Reduction values are fractions shown as percentages with up to two decimals:
                // 0.125 prints -12.5%. A negative value such as -0.05 prints +5% wrapped in a red
                // color tag, because it raises the cost.
                float displayValue = reduction.ReductionValue * 100.0f;
                if (displayValue < 0)
                {
                    plusMinus = "+";
                    displayValue = displayValue * -1.0f;
                    warningPrefix = "<color=\"red\">";
                    warningPostfix = "</color>";
                }
                // {3} and {4} wrap the text in the color tag, {2} is the sign, {0} the percentage,
                // and {1} the localized name looked up under
                // Game-Misc-TechCostReduction-<ReductionKey>.
                sb.AppendLine(string.Format("{3}{2}{0:0.##}% {1}{4}", displayValue, displayStr, plusMinus, warningPrefix, warningPostfix));
            }

            // Only the per-turn rate from this call is used; the turn count and the third output
            // are discarded.
            plr.GetTechProgress(forTech, out int turnCount, out float techRate, out _);
            string progressString = "";
            if (includeProgress)
            {
                // The progress line gets the current points and the computed cost, followed by a
                // blank line before the header.
                progressString = string.Format(AStringTable.Instance.GetString("UI-Misc-TechMeterProgress") + "\r\n\r\n", plr.GetTechPointsForTech(forTech), techCost);
            }
            // The header format receives the cost, the rate and all reduction lines; the trailing
            // newline from the last AppendLine is trimmed.
            return AGame.TrimTrailingWhitespace(progressString + string.Format(AStringTable.Instance.GetString("UI-Misc-TechMeterHeader"), techCost, techRate, sb.ToString()), false);
        }

        public bool IsCrisisLocked(ACard techCard, APlayer forPlayer)
        {
            // A regular age advance is locked when any crisis age advance in the same deck, seen
            // for forPlayer, is playable. Non-advance techs and crisis advances themselves are
            // never locked by this check.
            if (!techCard.CardTags.HasTag(ATechManager.cCardTagAgeAdvance) ||
                techCard.CardTags.HasTag(ACrisisManager.cCardTagCrisisAgeAdvance))
            {
                // This isn't an age advance option.
                return false;
            }

            List<ACard> ageCards = techCard.GetDeck(forPlayer.PlayerNum).Definition;
            foreach (ACard ageCard in ageCards)
            {
                if (ageCard.CardTags.HasTag(ACrisisManager.cCardTagCrisisAgeAdvance))
                {
                    // A playable crisis age advance locks out the regular age advances.
                    if (ageCard.CanPlay(null, true, null, true, forPlayer, false) == CanPlayResult.CPR_CanPlay)
                    {
                        return true;
                    }                                
                }
            }

            return false;
        }

        /// <summary>
        /// Age notification specific
        /// </summary>
        public void GetAgeRuleInfo(ACard ageCard, List<string> ageRuleIcons, List<string> ageRuleTooltips)
        {
            // Rule strings are keyed ageID-<cNotificationRules>-i, with i from 0 up to 6, and the
            // first missing key ends the list, so a gap hides every later rule. Replacement
            // strings are applied to each rule and each gets the default icon. Both lists are
            // appended to, not cleared, and grow by the same count.
            int maxAgeRuleIcons = 7;
            
            for(int i = 0; i < maxAgeRuleIcons; ++i)
            {
                string ageRuleBase = string.Format("{0}-{1}-{2}", ageCard.ID, AAgeNotificationDialog.cNotificationRules, i);
                string rule;
                if (!AStringTable.Instance.TryGetString(ageRuleBase, out rule))
                {
                    break;
                }
                
                rule = AGame.Instance.ApplyReplacementStrings(rule);              
                ageRuleTooltips.Add(rule);
                ageRuleIcons.Add("default");
            }
        }

        public void GetClosestAgePlayer(int excludePlayerNum,
                                          Dictionary<int, float> allProgressResults, 
                                          Dictionary<int, ACard> allProgressCards,
                                          out APlayer topPlayer, out ACard topTech, out float topProgress, out int minTurns)
        {
            // Looks among real players other than excludePlayerNum for the one furthest along an
            // age advance whose target age value exceeds the latest chosen index plus one. With
            // three chosen ages (index 2), only advances to a value of 4 or more count. The
            // outputs stay null, 0 and int.MaxValue when nobody qualifies.
            topPlayer = null;
            topTech = null;
            topProgress = 0f;
            minTurns = int.MaxValue;
            
            int ourAge = GetLatestChosenAgeNumber();
            foreach (APlayer checkPlayer in AGame.Instance.Players)
            {
                if (!checkPlayer.IsReal() || checkPlayer.PlayerNum == excludePlayerNum)
                {
                    continue;
                }
             
                ACard currentPlayerAgeTech = checkPlayer.GetCurrentTech();
                if (currentPlayerAgeTech == null || !IsAgeAdvanceTech(currentPlayerAgeTech) || GetAgeForAdvanceTech(currentPlayerAgeTech) <= ourAge + 1)
                {
                    continue;
                }

                float ageTechProgress = checkPlayer.GetTechProgress(currentPlayerAgeTech, out int turnCount, out _, out _);

                // Dictionary.Add throws when the key already exists, so the dictionaries passed in
                // must not already hold these player numbers; a null dictionary skips recording.
                if (allProgressResults != null)
                    allProgressResults.Add(checkPlayer.PlayerNum, ageTechProgress);

                if (allProgressCards != null)
                    allProgressCards.Add(checkPlayer.PlayerNum, currentPlayerAgeTech);

                // The strict comparison keeps the earliest player on a tie, and a player at zero
                // progress never becomes top. minTurns is the top player's turn count, not the
                // smallest one seen.
                if (ageTechProgress > topProgress)
                {
                    topPlayer = checkPlayer;
                    topTech = currentPlayerAgeTech;
                    topProgress = ageTechProgress;
                    minTurns = turnCount;
                }
            }            
        }
        
        public static string GetAgeNumberDisplay(int ageNum)
        {
            // Roman numerals for 0-based age numbers 0 to 10 (0 gives I, 10 gives XI); any other
            // number gives ?? followed by the number in parentheses.
            switch (ageNum)
            {
                case 0:
                    return "I";
                case 1:
                    return "II";
                case 2:
                    return "III";
                case 3:
                    return "IV";
                case 4:
                    return "V";
                case 5:
                    return "VI";
                case 6:
                    return "VII";
                case 7:
                    return "VIII";
                case 8:
                    return "IX";
                case 9:
                    return "X";
                case 10:
                    return "XI";
                default:
                    return string.Format("?? ({0})", ageNum);
            }
        }

        /// <summary>
        /// Tag names that the methods above look up in card tags; changing a string here changes
        /// which tag every lookup reads.
        /// </summary>
        public static string cCardTagTechRequirement = "TechRequirement";
        public static string cCardTagTechCostBase = "TechCostBase";
        public static string cCardTagTechCostAdjustPerTechWithReq = "TechCostAdjustPerTechWithReq";
        public static string cCardTagTechHidden = "TechHidden";
        public static string cCardTagTechLayout = "TechLayout";
        public static string cCardTagDefaultAge = "DefaultAge";

        public static string cCardTagChosenAgeRequirement = "RequireChosenAge";
        public static string cCardTagAgeAdvance = "AgeAdvance";
        public static string cCardTagAgeVariant = "VariantAge";
        public static string cCardTagAgeVictory = "VictoryAge";
        public static string cCardTagAgeCrisis = "CrisisAge";
        public static string cCardTagAgeDefault = "DefaultAge";
        /// <summary>
        /// Prefix of a requirement's first param that marks it as special; the part after the '-'
        /// names the type, such as CountTechsWithReq.
        /// </summary>
        public static string cSpecialRequirement = "SpecialRequirement";

        public static string cSpecialReqCountTechsWithReq = "CountTechsWithReq";

        /// <summary>
        /// Used as game data key prefixes: GetAgeStage builds its active and sunset flag keys from
        /// them, and CheckAgeSunset searches for keys starting with AgeSunset.
        /// </summary>
        public static string cAgeActive = "AgeActive";
        public static string cAgeSunset = "AgeSunset";
        public static string cAgeImage = "AgeImage";
        /// <summary>
        /// Together with cTechBasePrefix this defines base age tech IDs; GetAgeDeckName and
        /// GetAgeBase strip this suffix to get the deck name.
        /// </summary>
        public static string cTechBaseSuffix = "-BASE";
        public static string cTechBasePrefix = "TECHAGE";

        /// <summary>
        /// GetDiscoverableEntities also scans cards whose IDs end with this, whatever their
        /// subtype.
        /// </summary>
        public static string cTechStandardUpdateSuffix = "-STANDARDUPDATES";
        /// <summary>
        /// Scratch list that CheckTechRequirement fills when it splits a special requirement
        /// marker.
        /// </summary>
        List<string> TechReqSplitStrings = new List<string>();

        // Reused buffers so that we don't allocate memory for each tech check.
        List<string> TempPlayerTechSpecificDiscountSources = new List<string>();
        /// <summary>
        /// Parallel to the sources list: index i of each describes one source and how many times
        /// its discount applies.
        /// </summary>
        List<int> TempPlayerTechSpecificDiscountValues = new List<int>();
    }
}
