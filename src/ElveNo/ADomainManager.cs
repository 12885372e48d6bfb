/*
 * Tracks one player's domain progress: XP per domain, whether each domain is unlocked, and a state
 * string per specialization (locked, unlocked, chosen, excluded). It also tracks which layered
 * reward cards that player has claimed. All state lives in the AGameData component on the same
 * object. Reward claims are tags on the shared card definitions, keyed by player number. Each
 * specialization's "-AUTOMATIC" card supplies its tier, age and resource, and is played when the
 * specialization is chosen. Choosing, removing and purchasing go through the checks here, then
 * change game data and play cards on the sibling APlayer.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using System;

using System.Globalization;

namespace ElveNo
{
    /**
     * A ADomainManager keeps track of per-player domain specialization caps and ownership.
     **/


    public class ADomainManager : MonoBehaviour {
        /// <summary>
        /// Prefixes joined to a name with '-' to build game-data keys, for example
        /// "DomainSpecialization-" plus a specialization ID, and card tag names read from reward
        /// and automatic cards.
        /// </summary>
        public static string cDomainRoot = "Domain";
        public static string cDomainSpecialization = "DomainSpecialization";
        public static string cDomainUnlock = "DomainUnlock";
        public static string cCardTagDomainSpecializationRewardClaimed = "DomainRewardClaimed";
        public static string cCardTagNotReversible = "NotReversible";

        public static string cResDomainXPRoot = "ResDomain";
        public static string cResDomainXPGovernment = "ResDomainGovernment";
        public static string cPurchaseCost = "PurchaseCost";
        public static string cSpecializationSlotCount = "SpecializationSlotCount";


        public static string cAutomaticRewardCardSuffix = "-AUTOMATIC";

        /// <summary>
        /// Tag names read from each specialization's automatic card by GetDomainTier, GetDomainAge
        /// and GetDomainResource.
        /// </summary>
        public static string cCardTagDomainTier = "DomainTier";
        public static string cCardTagDomainAge = "DomainAge";
        public static string cCardTagDomainResource = "DomainResource";

        /// <summary>
        /// The six domain names placed into DomainXPTypes; each is also used, after the resource
        /// prefix, as a game-data key for that domain's XP.
        /// </summary>
        public static string cDomainGovernment = "DomainGovernment";
        public static string cDomainExploration = "DomainExploration";
        public static string cDomainWarfare = "DomainWarfare";
        public static string cDomainArts = "DomainArts";
        public static string cDomainEngineering = "DomainEngineering";
        public static string cDomainDiplomacy = "DomainDiplomacy";

        public int DomainWorkXP = 1;

        /// <summary>
        /// Domains that the XP and unlock queries iterate over. SetupDomainXPTypes fills it only
        /// when empty, so a list already assigned (for example serialized by Unity) is kept.
        /// </summary>
        public List<string> DomainXPTypes = new List<string>();

        /// <summary>
        /// Cache of loaded sprites keyed by the sprite key built in LoadDomainSpecializationSprite;
        /// a failed load is stored as null too.
        /// </summary>
        protected Dictionary<string, Sprite> DomainSpecializationSprites = new Dictionary<string, Sprite>();

        /// <summary>
        /// Scratch collections reused between calls to avoid allocation; they hold only the most
        /// recent call's results.
        /// </summary>
        private List<string> TempPurchasableRewardCountList = new List<string>();
        private Dictionary<int, int> TempPurchasableRewardLayerDict = new Dictionary<int, int>();


        /// <summary>
        /// Unity calls Start once before the first frame, so the XP type list is ready before most
        /// queries run.
        /// </summary>
        public void Start() {
            SetupDomainXPTypes();
        }

        public void SetupDomainXPTypes() {
            if (DomainXPTypes.Count == 0) {
                DomainXPTypes.Add( cDomainGovernment );
                DomainXPTypes.Add( cDomainExploration );
                DomainXPTypes.Add( cDomainWarfare );
                DomainXPTypes.Add( cDomainArts );
                DomainXPTypes.Add( cDomainEngineering );
                DomainXPTypes.Add( cDomainDiplomacy );
            }
        }


        /// <summary>
        /// Reads the domain's XP from this object's AGameData under the prefixed resource key,
        /// falling back to 0 when nothing is stored.
        /// </summary>
        public float GetDomainXP(string dom) {
            AGameData startData = this.GetComponent<AGameData>();
            string dxpKey = this.GetDomainXPKey(dom);
            float rVal = startData.GetFloatValue(dxpKey, 0.0f);
            return rVal;
        }


        /// <summary>
        /// Builds one entry per name in DomainXPTypes; a repeated name in that list would make
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, float> GetDomainXP() {
            Dictionary<string, float> rDict = new Dictionary<string, float>();
            foreach(string curDomStr in DomainXPTypes) {
                float curDomVal = this.GetDomainXP(curDomStr);
                rDict.Add( curDomStr, curDomVal );
            }
            return rDict;
        }

        public string GetDomainXPKey( string dom ) {
            return AGame.cGameDataResourcePrefix + dom;
        }

        /// <summary>
        /// Cuts exactly as many leading characters as the resource prefix has, without checking
        /// that the key starts with it; a key shorter than the prefix makes string.Remove throw.
        /// </summary>
        public string GetDomainFromXPKey(string xpKey) {
            return xpKey.Remove(0, AGame.cGameDataResourcePrefix.Length);
        }


        /// <summary>
        /// Undo is captured before the value changes, so the snapshot holds the old XP. The new
        /// total is written capped. Any positive result unlocks the domain, so adding XP to a
        /// domain also unlocks it, while a total of 0 or less leaves the lock state alone.
        /// </summary>
        public void AddDomainXP(string domain, float xpVal) {
            this.GetComponent< APlayer >().CaptureUndo();

            float curDomainVal = this.GetDomainXP(domain);
            float newDomainVal = curDomainVal + xpVal;

            string dxpKey = this.GetDomainXPKey(domain);
            this.GetComponent< AGameData >().SetBaseValueCapped(dxpKey, newDomainVal, true);
            if (newDomainVal > 0.0f) {
                this.DoAutomaticDomainUnlock(domain);
            }
        }

        /// <summary>
        /// Takes a prefixed resource key, such as the value from GetDomainResource, and unlocks the
        /// domain it names.
        /// </summary>
        public void DoAutomaticDomainUnlockFromXPKey(string domainXPKey) {
            string dom = this.GetDomainFromXPKey(domainXPKey);
            this.DoAutomaticDomainUnlock(dom);
        }

        /// <summary>
        /// Only writes when the domain is still locked, so repeated calls leave an already unlocked
        /// domain untouched.
        /// </summary>
        public void DoAutomaticDomainUnlock(string domain) {
            if (this.IsDomainUnlocked(domain)==false) {
                this.SetDomainLockState(domain, true);
            }
        }


        /// <summary>
        /// Reads the first tag starting with "PurchaseCost" and parses it as a key and a value. The
        /// key part must split on '-' into exactly two pieces, and the second piece becomes the
        /// resource ID. Example: key "PurchaseCost-Gold" with value "5" gives an entry of Gold 5.
        /// No tag means the card is free (null). A malformed key also returns null, which callers
        /// treat the same as free.
        /// </summary>
        public AResourceEntry GetSpecializationRewardCost(ACard rewardCard) {
            List<string> costTags = rewardCard.CardTags.FindTagsStartingWith(ADomainManager.cPurchaseCost);
            if (costTags.Count == 0) {
                return null;
            }
            if (costTags.Count > 1) {
                ALogger.LogWarning("domain spec reward card " + rewardCard.ID + " has too many cost tags!");
            }

            string costTag = costTags[0];
            string costResIDStr;
            string costCountStr;
            rewardCard.CardTags.ParseTagAsParam(costTag, out costResIDStr, out costCountStr, true);

            List<string> startPart = AGame.Split(costResIDStr, '-');
            if (startPart.Count != 2) {
                ALogger.LogWarning("malformed cost tag " + costResIDStr);
                return null;
            }
            
            string resIDStr = startPart[1];
            float costCount = 0.0f;
            // Parsed with the invariant culture, so "2.5" reads the same on every locale; on parse
            // failure TryParse leaves costCount at 0.
            float.TryParse(costCountStr, NumberStyles.Float, CultureInfo.InvariantCulture, out costCount);

            return new AResourceEntry(resIDStr, costCount);
        }

        /// <summary>
        /// Layers form a chain: layer 0 and below always pass, layer 1 skips the chain check, and
        /// layer N above 1 needs at least one claimed card in layer N-1. Example: a layer 3 card
        /// needs any claimed layer 2 card. Cards that pass the chain check must still report
        /// CPR_CanPlay for this player.
        /// </summary>
        public bool CheckPrereqsForSpecializationReward(string specName, ACard rewardCard) {
            if (rewardCard.Layer < 1) {
                return true;
            }

            if (rewardCard.Layer > 1) {
                int curPrereqLayer = rewardCard.Layer - 1;
                bool hasPrereq = this.HasPurchasedRewardAtLayer(specName, curPrereqLayer);
                if (!hasPrereq) {
                    return false;
                }
            }

            //some special prereqs here
            APlayer forPlayer = this.GetComponent<APlayer>();
            CanPlayResult playFlags = rewardCard.CanPlay(null, false, null, false, forPlayer, false, false);
            if (playFlags != CanPlayResult.CPR_CanPlay) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reward decks are looked up by the specialization name upper-cased with the invariant
        /// culture.
        /// </summary>
        public ADeck GetRewardDeck(string domainSpecialization) {
            string domSpec = domainSpecialization.ToUpper(CultureInfo.InvariantCulture);
            ADeck rDeck = ADeckManager.Instance.GetDeck(domSpec, false);
            return rDeck;
        }



        public List<ACard> GetOwnedRewards(string specName) {
            int selfPlayerNum = this.GetComponent<APlayer>().PlayerNum;
            List<ACard> rewards = this.GetAllRewards(specName);
            List<ACard> ownedRewards = new List<ACard>();

            foreach (ACard cur in rewards) {
                if (this.IsRewardClaimed(cur, selfPlayerNum)) {
                    ownedRewards.Add(cur);
                }
            }

            return ownedRewards;
        }


        /// <summary>
        /// Lists the reward deck's definition-zone cards, skipping any whose Count is 0.
        /// </summary>
        public List<ACard> GetAllRewards(string specName) {
            List<ACard> rewardCards = new List<ACard>();
            ADeck rewardDeck = this.GetRewardDeck(specName);

            foreach (ACard curCard in rewardDeck.GetCardListByZone(DeckZone.DZ_Definition, false)) {
                if (curCard.Count != 0) {
                    rewardCards.Add(curCard);
                }
            }

            return rewardCards;
        }


        /// <summary>
        /// True as soon as any reward at that layer carries this player's claimed tag.
        /// </summary>
        public bool HasPurchasedRewardAtLayer(string specName, int prereqLayer) {
            List<ACard> allRewards = this.GetAllRewards(specName);
            int selfPlayerNum = this.GetComponent<APlayer>().PlayerNum;
            foreach (ACard curCard in allRewards) {
                if (curCard.Layer != prereqLayer) {
                    continue;
                }

                bool isClaimed = this.IsRewardClaimed(curCard, selfPlayerNum);
                if (isClaimed) {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Builds a tag such as "DomainRewardClaimed-2" for player 2, so several players can each
        /// claim the same shared card definition.
        /// </summary>
        private string GetRewardClaimedKey( int playerNum ) {
            string claimedKey = ADomainManager.cCardTagDomainSpecializationRewardClaimed + "-" + playerNum;
            return claimedKey;
        }

        public bool IsRewardClaimed(ACard checkCard, int playerNum) {
            string claimedKey = this.GetRewardClaimedKey( playerNum );

            bool rVal = false;
            if (checkCard.CardTags.HasTag(claimedKey)) {
                rVal = true;
            }


            return rVal;
        }

        /// <summary>
        /// A card with no readable cost always passes. With actuallyPay true, APlayer.CanPay is
        /// asked to charge the cost as well as check it.
        /// </summary>
        public bool CanPayForSpecializationReward(ACard rewardCard, bool actuallyPay ) {
            AResourceEntry costReq = this.GetSpecializationRewardCost( rewardCard );
            if (costReq==null) {
                return true;
            }

            bool canPay = this.GetComponent<APlayer>().CanPay(costReq, actuallyPay);
            return canPay;
        }

        /// <summary>
        /// Checks run in a fixed order: layer above 0, not yet claimed, prerequisites met, and
        /// payment last. Because of this order, a purchase that fails an earlier check never
        /// reaches the pay step, so nothing is charged. A null card returns false.
        /// </summary>
        public bool CanPurchaseReward( string useDomain, ACard useCard, bool actuallyPay ) {
            if (useCard == null) {
                //nothing to do
                ALogger.LogWarning("CanPurchaseReward " + useDomain + " called with null card!");
                return false;
            }

            int playerNum = this.GetComponent<APlayer>().PlayerNum;

            bool rVal = false;
            if (useCard.Layer > 0) { //layer 0 holds the "base" cards that enable the system; we apply those when the domain is first chosen; they merely represent i.e. the "basic" card"
                if ( this.IsRewardClaimed( useCard, playerNum ) == false) {
                    rVal = true;

                    if (this.CheckPrereqsForSpecializationReward(useDomain, useCard) == false) {
                        rVal = false;
                    }
                    else if (this.CanPayForSpecializationReward(useCard, actuallyPay) == false) {
                        rVal = false;
                    }
                }
            }

            return rVal;
        }

        /// <summary>
        /// Payment happens inside CanPurchaseReward, before the claimed tag is added, and the card
        /// is played after that. Upkeep, tile yield cache and city goods are then recomputed, so
        /// any effect the card changes shows up in those totals. Returns false without changes when
        /// the purchase checks fail.
        /// </summary>
        public bool ApplyDomainSpecializationReward( string useDomain, ACard useCard ) {
            ALogger.LogStatus("ApplyDomainSpecializationReward A"); 

            APlayer curPlayer = this.GetComponent<APlayer>();
            int playerNum = curPlayer.PlayerNum;

            bool canPurch = this.CanPurchaseReward( useDomain, useCard, true );
            if (canPurch==false) {
                return false;
            }

            ALogger.LogStatus("ApplyDomainSpecializationReward B");

            string claimedKey = this.GetRewardClaimedKey(playerNum); 
            useCard.CardTags.AddTag(claimedKey);

            if (useCard.HasAnyEffects(0) == false) {
                ALogger.LogWarning("Domain card " + useCard.ID + " has no effects, check for XML parse issues");
            }

            ALogger.LogStatus("ApplyDomainSpecializationReward C");

            useCard.Play(null, null, curPlayer);

            ALogger.LogStatus("ApplyDomainSpecializationReward D");

            curPlayer.ComputeUpkeep();
            curPlayer.ClearTileYieldCache();
            curPlayer.UpdateGoodsEconomyInAllCities();

            ALogger.LogStatus("ApplyDomainSpecializationReward E");

            if (curPlayer.PlayerType == APlayerType.PT_Human) {
                ALogger.LogStatus("ApplyDomainSpecializationReward F");
                ATelemetryManager.Instance.OnTechCompleted(useCard, true, false);
            }

            ALogger.LogStatus("ApplyDomainSpecializationReward G");

            return true;
        }

        //returns null if the sprite type is unhandled
        public Sprite LoadDomainSpecializationSprite(string domain, DomainSpriteType dst) {
            //determine the icon string to search for
            string spriteKey = "";
            // Maps the sprite type to a key prefix; an unmatched type leaves the key empty, which
            // the check below turns into a warning and null.
            switch (dst) {
                case DomainSpriteType.DST_Icon:
                    spriteKey = string.Format("NSIcon-{0}", domain);
                    break;
                case DomainSpriteType.DST_IconSmall:
                    spriteKey = string.Format("NSIconSmall-{0}", domain);
                    break;
                case DomainSpriteType.DST_Portrait:
                    spriteKey = string.Format("NSPortrait-{0}",  domain);
                    break;
                default:
                    break;
            }


            if (string.IsNullOrEmpty(spriteKey)) {
                ALogger.LogWarning(string.Format("Unhandled domain icon type {0}", dst));
                return null;
            }

            //find it in the dictionary
            if (DomainSpecializationSprites.ContainsKey(spriteKey)) {
                // Cached entries are returned even when null, so a missing resource is looked up
                // through Resources.Load only once per key.
                return DomainSpecializationSprites[spriteKey];
            }


            //not found, load it
            Sprite rVal = Resources.Load(string.Format("UI/Icons/NationalSpirit/{0}", spriteKey ), typeof(Sprite)) as Sprite;

            //add to dict
            DomainSpecializationSprites.Add(spriteKey, rVal);

            return rVal;
        }



        /// <summary>
        /// Only a successfully read DSS_Chosen state counts; missing or unreadable states return
        /// false.
        /// </summary>
        public bool HasDomainSpecialization(string domain) {
            DomainSelectState dss;
            this.GetDomainSpecializationInfo(domain, out dss);
            if (dss == DomainSelectState.DSS_Chosen) {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Reads "DomainSpecialization-&lt;spec&gt;" as a string. An empty or missing value returns
        /// false with dss left at DSS_Locked. A key that does not split into two dash-separated
        /// parts is rejected. The value must parse as a DomainSelectState name, matching what the
        /// setters store with ToString(). On a parse failure, TryParse overwrites dss with the
        /// enum's default value.
        /// </summary>
        public bool GetDomainSpecializationInfo(string domainSpec, out DomainSelectState dss) {
            dss = DomainSelectState.DSS_Locked;
            string domKey = string.Format("{0}-{1}", ADomainManager.cDomainSpecialization, domainSpec);
            string keyVal;

            AGameData gd = this.GetComponent<AGameData>();
            keyVal = gd.GetStringValue(domKey);
            if (string.IsNullOrEmpty(keyVal)) {
                return false;
            }

            List<string> keyParts = AGame.Split(domKey, '-');
            if (keyParts.Count!=2) {
                ALogger.LogWarningFormat("Invalid domain storage key {0}, expected 2 params but found {1}", domKey, keyParts.Count);
                return false;
            }

            //try parse the domain select state
            bool parsed = Enum.TryParse<DomainSelectState>(keyVal, out dss);
            if (!parsed) {
                ALogger.LogWarningFormat("Malformed domain storage value {0}", keyVal);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collapses every failure case to DSS_Locked.
        /// </summary>
        public DomainSelectState GetDomainSpecializationSelectState(string domain) {
            DomainSelectState dss;
            bool success = this.GetDomainSpecializationInfo(domain, out dss);
            if (success) {
                return dss;
            }

            return DomainSelectState.DSS_Locked;
        }

        /// <summary>
        /// True when at least one government specialization is in the DSS_Chosen state.
        /// </summary>
        public bool HasAnyGovernment() {
            List<string> govDomains = this.GetDomainSpecializations(DomainSelectState.DSS_Chosen, true, -1);
            if ((govDomains==null) || (govDomains.Count == 0)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Government specializations are recognised only by their ID starting with "GOV".
        /// </summary>
        public bool IsDomainGovernment(string domain) {
            bool rVal = false;
            if (domain.StartsWith(cGovernmentDomainPrefix)) {
                rVal = true;
            }
            return rVal;
        }

        public static string cGovernmentDomainPrefix = "GOV";


        /// <summary>
        /// Buffer passed to FindAllStringsWithPrefix on every call of
        /// GetAllKnownDomainSpecializations.
        /// </summary>
        List<AGameDataStringEntry> TempGameDataStringEntryList = new List<AGameDataStringEntry>();

        /// <summary>
        /// Scans every stored specialization key, so "known" means any specialization with a stored
        /// state, whatever that state is. Filters: age must equal requiredDomainAge unless it is
        /// -1; tier must be strictly above filterTiersBelow unless it is -1 (with 2, tier 3 stays
        /// and tier 2 is dropped); and government status must equal getGovernmentDomains. A
        /// specialization without an automatic card has age and tier 0.
        /// </summary>
        public List<string> GetAllKnownDomainSpecializations(bool getGovernmentDomains, int requiredDomainAge = -1, int filterTiersBelow = -1) {
            List<string> domainSpecList = new List<string>();
            AGameData gd = this.GetComponent<AGameData>();

            foreach (AGameDataStringEntry curEntry in gd.FindAllStringsWithPrefix(TempGameDataStringEntryList, ADomainManager.cDomainSpecialization + "-")) {
                string thisKey = curEntry.Key;
                List<string> keyParts = AGame.Split(thisKey, '-');
                if (keyParts.Count != 2) {
                    ALogger.LogWarningFormat("Invalid domain storage key {0}, expected 2 params but found {1}", thisKey, keyParts.Count);
                    continue; //bad
                }

                string curDomain = keyParts[1];

                bool isAgeMatch = false;
                bool isTierFilterMatch = false;
                if (requiredDomainAge == -1) {
                    isAgeMatch = true;
                }
                else if (this.GetDomainAge(curDomain) == requiredDomainAge) {
                    isAgeMatch = true;
                }

                if (filterTiersBelow == -1) {
                    isTierFilterMatch = true;
                }
                else if (this.GetDomainTier(curDomain) > filterTiersBelow ) {
                    isTierFilterMatch = true;
                }



                if (isAgeMatch) {
                    if (isTierFilterMatch) {

                        bool isTypeGovernment = this.IsDomainGovernment(curDomain);

                        bool isTypeMatch = false;
                        if (isTypeGovernment == getGovernmentDomains) {
                            isTypeMatch = true;
                        }

                        if (isTypeMatch) {
                            domainSpecList.Add(curDomain);
                        }
                    }
                }
            }
            return domainSpecList;
        }


        /// <summary>
        /// Specializations whose stored state cannot be read are left out of the result.
        /// </summary>
        public Dictionary<string, DomainSelectState> GetDomainSpecializations(bool getGovernmentDomains, int requiredAge) {
            Dictionary<string, DomainSelectState> rDict = new Dictionary<string, DomainSelectState>();
            List<string> allKnownDomSpecs = this.GetAllKnownDomainSpecializations(getGovernmentDomains, requiredAge, -1);
            foreach (string curDomainSpec in allKnownDomSpecs) {
                DomainSelectState curDomainSpecState;
                bool success = this.GetDomainSpecializationInfo(curDomainSpec, out curDomainSpecState);
                if (success) {
                    rDict.Add(curDomainSpec, curDomainSpecState);
                }
            }
            return rDict;
        }

        public List<string> GetDomainSpecializations(DomainSelectState matchingState, bool getGovernmentDomains, int requiredAge) {
            List<string> matchingDomains = new List<string>();
            Dictionary<string, DomainSelectState> allDomains = this.GetDomainSpecializations(getGovernmentDomains, requiredAge);
            foreach (string curKey in allDomains.Keys) {
                if (allDomains[curKey] == matchingState) {
                    matchingDomains.Add(curKey);
                }
            }
            return matchingDomains;
        }

        /// <summary>
        /// If the domain-level unlock flag for this name is false, the specialization is first
        /// passed through UnlockDomainSpecialization. The state is then overwritten with
        /// DSS_Excluded either way.
        /// </summary>
        public void ExcludeDomainSpecialization(string domainSpec) {
            bool isUnlocked = this.IsDomainUnlocked(domainSpec);
            if (isUnlocked == false) {
                this.UnlockDomainSpecialization(domainSpec);
            }
            DomainSelectState newState = DomainSelectState.DSS_Excluded;
            this.GetComponent<AGameData>().SetBaseValue(this.GetDomainSpecializationUnlockKey(domainSpec), newState.ToString());
        }

        /// <summary>
        /// Returns "" when nothing is chosen; otherwise the first entry in the order
        /// GetChosenDomains produces.
        /// </summary>
        public string GetFirstChosenDomain(bool getRestrictedDomains) {
            List<string> chosenDomains = this.GetChosenDomains(getRestrictedDomains);
            if (chosenDomains.Count == 0) {
                return "";
            }
            return chosenDomains[0];
        }

        public List<string> GetChosenDomains(bool getGovernmentDomains) {
            List<string> rDomains = new List<string>();
            rDomains.AddRange(this.GetDomainSpecializations(DomainSelectState.DSS_Chosen, getGovernmentDomains, -1));
            return rDomains;
        }

        /// <summary>
        /// Government specializations come first in the combined list, followed by the others.
        /// </summary>
        public List<string> GetChosenDomains() {
            List<string> rDomains = new List<string>();
            rDomains.AddRange(this.GetChosenDomains( true ));
            rDomains.AddRange(this.GetChosenDomains(false));
            return rDomains;
        }

        /// <summary>
        /// The government resource key returns every chosen government specialization, which may be
        /// an empty list. For other keys, the result is null, not empty, when nothing matches.
        /// Matching compares each chosen non-government specialization's resource tag value with
        /// the full prefixed key.
        /// </summary>
        public List<string> GetChosenDomainsByResource(string resKey) {
            //handle government
            if (resKey == ( AGame.cGameDataResourcePrefix + ADomainManager.cDomainGovernment ) ) {
                return this.GetChosenDomains(true);
            }

            List<string> chosenDomains = this.GetChosenDomains(false);
            if ((chosenDomains==null) || chosenDomains.Count == 0) {
                return null;
            }

            List<string> rDomains = null;
            foreach (string curDomain in chosenDomains) {
                if (GetDomainResource(curDomain).CompareTo(resKey)==0) {
                    if (rDomains == null) {
                        rDomains = new List<string>();
                    }
                    rDomains.Add(curDomain);
                }
            }

            return rDomains;
        }

        /// <summary>
        /// Government specializations never get the first-pick reward; others get it only while the
        /// game-wide selection count for that ID is 0.
        /// </summary>
        public bool ShouldGiveFirstPickReward(string specID) {
            bool rVal = false;
            if (this.IsDomainGovernment(specID) == false && AGame.Instance.GetDomainSelectionCount(specID) == 0) {
                rVal = true;
            }
            return rVal;
        }


        /// <summary>
        /// Without forceSpec, only a specialization whose stored state is DSS_Unlocked can be
        /// chosen; forceSpec skips that check and works even with no stored state. The first-select
        /// bonus is added before the state changes. The parent domain named by the resource tag is
        /// then unlocked, one free slot is used, and the automatic card is played passively. All UI
        /// panels are refreshed at the end.
        /// </summary>
        public void SelectDomainSpecialization(string domainSpec, bool forceSpec, bool giveFirstSelectReward) {
            //determine if they can select the domain specialization
            if (!forceSpec) {
                DomainSelectState dss;
                bool gotState = this.GetDomainSpecializationInfo(domainSpec, out dss);
                if (gotState==false) {
                    ALogger.LogWarningFormat("Attempted to select unknown domain {0}!", domainSpec);
                    return;
                }
                if (dss!=DomainSelectState.DSS_Unlocked) {
                    ALogger.LogWarningFormat("Attempted to select domain {0} in state {1}", domainSpec, dss.ToString());
                    return;
                }
            }
            AGameData gd = this.GetComponent<AGameData>();

            if (giveFirstSelectReward) {
                AResourceEntry firstSelectBonus = this.GetFirstSelectBonus(domainSpec);
                if (firstSelectBonus != null) {
                    gd.AdjustBaseValue(firstSelectBonus.ID, firstSelectBonus.Count, false);
                }
            }

            DomainSelectState newState = DomainSelectState.DSS_Chosen;
            gd.SetBaseValue(this.GetDomainSpecializationUnlockKey(domainSpec), newState.ToString());

            this.DoAutomaticDomainUnlockFromXPKey(this.GetDomainResource(domainSpec));

            // Decremented with no lower bound check here, so forced selections can push the count
            // below 0.
            gd.AdjustBaseValue(ADomainManager.cSpecializationSlotCount, -1f, false);  //reduce free slot count


            //activate the automatic card
            APlayer curPlayer = this.GetComponent<APlayer>();

            ACard autoRewardCard = this.GetAutomaticRewardCard(domainSpec);
            if (autoRewardCard != null) {
                autoRewardCard.PlayPassive(null, curPlayer, false, false);
            }


            //refresh panels
            AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshAll);
        }

        /// <summary>
        /// Reverses a selection: state back to DSS_Unlocked and one slot returned. Owned rewards
        /// and the automatic card are played passively again for playerOverride with the active
        /// flag set, except cards tagged NotReversible. Claimed tags are not removed here.
        /// </summary>
        public void RemoveDomainSpecialization( string domainSpec, APlayer playerOverride ) {
            AGameData gd = this.GetComponent<AGameData>();

            DomainSelectState newState = DomainSelectState.DSS_Unlocked;
            gd.SetBaseValue(this.GetDomainSpecializationUnlockKey(domainSpec), newState.ToString());

            gd.AdjustBaseValue(ADomainManager.cSpecializationSlotCount, 1f, false);  //increase free slot count

            //deactivate reward cards
            List<ACard> deactivateRewards = this.GetOwnedRewards(domainSpec);
            ACard autoRewardCard = this.GetAutomaticRewardCard(domainSpec);
            if (autoRewardCard != null) {
                deactivateRewards.Add(autoRewardCard);
            }

            foreach (ACard curRewardCard in deactivateRewards) {
                if (curRewardCard.CardTags.HasTag(ADomainManager.cCardTagNotReversible) == false) {
                    curRewardCard.PlayPassive(null, playerOverride, /*playActive*/true, false);
                }
            }
        }

        /// <summary>
        /// Example: specialization "X" looks up card "X-AUTOMATIC" in the definition zone. This
        /// card is also the data source for tier, age and resource.
        /// </summary>
        public ACard GetAutomaticRewardCard(string domainSpec) {
            string autoCardID = domainSpec + ADomainManager.cAutomaticRewardCardSuffix;
            return ADeckManager.Instance.FindCardAuto(autoCardID, DeckZone.DZ_Definition);
        }

        private string GetDomainSpecializationUnlockKey(string domainSpec) {
            return string.Format("{0}-{1}", ADomainManager.cDomainSpecialization, domainSpec);
        }

        /// <summary>
        /// Only writes when no readable state exists or the state is DSS_Locked, so chosen or
        /// excluded specializations are never set back to unlocked.
        /// </summary>
        public void UnlockDomainSpecialization(string newDomainSpec) {
            AGameData gd = this.GetComponent<AGameData>();
            DomainSelectState dss;
            bool gotState = this.GetDomainSpecializationInfo(newDomainSpec, out dss);
            if (gotState && dss != DomainSelectState.DSS_Locked) {
                return;
            }
            DomainSelectState newState = DomainSelectState.DSS_Unlocked;
            gd.SetBaseValue(this.GetDomainSpecializationUnlockKey(newDomainSpec), newState.ToString());
        }

        public string GetDomainTypeForSpecialization(string domainSpecialization) {
            return "DomainWarfare";
        }

        /// <summary>
        /// Domain unlocks are stored as a float-backed boolean under "DomainUnlock-&lt;domain&gt;",
        /// a key separate from specialization states.
        /// </summary>
        public string GetDomainUnlockKey(string domainKey) {
            return ADomainManager.cDomainUnlock + "-" + domainKey;
        }

        public bool IsDomainUnlocked(string domainKey) {
            return this.GetComponent<AGameData>().GetFloatValueAsBool(this.GetDomainUnlockKey(domainKey));
        }

        public void SetDomainLockState(string domainKey, bool v) {
            this.GetComponent<AGameData>().SetBaseValueAsBool(this.GetDomainUnlockKey(domainKey), v);
        }

        public List<string> GetUnlockedDomains() {
            List<string> unlockedDomains = new List<string>();
            foreach (string curDomain in DomainXPTypes) {
                if (this.IsDomainUnlocked(curDomain)) {
                    unlockedDomains.Add(curDomain);
                }
            }
            return unlockedDomains;
        }

        public Dictionary<string, bool> GetDomains() {
            Dictionary<string, bool> rDict = new Dictionary<string, bool>();
            foreach (string curDomain in DomainXPTypes) {
                if (this.IsDomainUnlocked(curDomain)) {
                    rDict.Add(curDomain, true);
                }
                else {
                    rDict.Add(curDomain, false);
                }
            }
            return rDict;
        }

        /// <summary>
        /// Free slots are stored as a float and read back as an int, 0 when absent; select and
        /// remove change it by 1.
        /// </summary>
        public int GetFreeDomainSlots() {
            return this.GetComponent<AGameData>().GetFloatValueAsInt(ADomainManager.cSpecializationSlotCount, 0);
        }

        /// <summary>
        /// Searches every real player's own manager and returns the first one that has this
        /// specialization chosen, or null if none has.
        /// </summary>
        public APlayer GetDomainSpecializationPlayer(string forDomainSpec) {
            foreach (APlayer curPlayer in AGame.Instance.Players) {
                if (curPlayer.IsReal()) {
                    DomainSelectState dss;
                    curPlayer.GetComponent<ADomainManager>().GetDomainSpecializationInfo(forDomainSpec, out dss);
                    if (dss == DomainSelectState.DSS_Chosen) {
                        return curPlayer;
                    }
                }
            }
            return null;
        }


        //remove all GOV specializations
        public void RemoveAllRestrictedDomainSpecializations( APlayer playerOverride ) {
            // The chosen list is built as a new list before any removal, so changing states inside
            // the loop does not affect the iteration.
            List<string> restDomains = this.GetChosenDomains(true);
            foreach (string curRestrictDomain in restDomains) {
                this.RemoveDomainSpecialization(curRestrictDomain, playerOverride);
            }
        }


        //tier
        public int GetDomainTier(string forDomain) {
            // Tier comes from the automatic card's DomainTier tag parameter; without that card it
            // is 0.
            ACard autoRewardCard = this.GetAutomaticRewardCard(forDomain);
            if (autoRewardCard == null) {
                return 0;
            }

            int tierVal;
            autoRewardCard.CardTags.GetTagParamAsInt(ADomainManager.cCardTagDomainTier, out tierVal);
            return tierVal;
        }

        /// <summary>
        /// Uses the first chosen government specialization; 0 when there is none.
        /// </summary>
        public int GetCurrentGovernmentTier() {
            string govDomain = this.GetFirstChosenDomain(true);
            if (string.IsNullOrEmpty(govDomain)) {
                return 0;
            }
            return this.GetDomainTier(govDomain); 
        }

        //domainage
        public int GetDomainAge(string forDomain ) {
            // Age comes from the automatic card's DomainAge tag parameter; without that card it is
            // 0.
            ACard autoRewardCard = this.GetAutomaticRewardCard(forDomain);
            if (autoRewardCard == null) {
                return 0;
            }

            int ageVal;
            autoRewardCard.CardTags.GetTagParamAsInt(ADomainManager.cCardTagDomainAge, out ageVal);
            return ageVal;
        }

        /// <summary>
        /// Returns the DomainResource tag parameter, or "" when there is no automatic card. Callers
        /// compare it with prefixed resource keys.
        /// </summary>
        public string GetDomainResource(string forDomain) {
            ACard autoRewardCard = this.GetAutomaticRewardCard(forDomain);
            if (autoRewardCard == null) {
                return "";
            }
            return autoRewardCard.CardTags.ParseTagAsParam(ADomainManager.cCardTagDomainResource, true);
        }


        /// <summary>
        /// Uses the scratch list, so the count reflects only this call; GetPurchasableRewards
        /// clears it first.
        /// </summary>
        public int GetPurchasableRewardsCount(string forDomain ) {
            TempPurchasableRewardCountList.Clear();
            this.GetPurchasableRewards(TempPurchasableRewardCountList, forDomain, "");
            return TempPurchasableRewardCountList.Count;
        }

        /// <summary>
        /// Fills results with IDs of cards the player could buy now. It checks every layer above 0
        /// that has cards, without charging anything. Cards must also meet prerequisites and not
        /// yet be claimed. When withTag is non-empty, a card must also carry that tag. A missing
        /// reward deck leaves results empty.
        /// </summary>
        public void GetPurchasableRewards(List<string> results, string forDomain, string withTag ) {
            results.Clear();
            APlayer plyr = GetComponent<APlayer>();

            ADeck rewardDeck = this.GetRewardDeck( forDomain );
            if (rewardDeck==null) {
                ALogger.LogWarning("GetPurchaseableRewards cannot find reward deck for " + forDomain + " / " + withTag + "!");
                return;
            }

            //get the layer counts as str, while it would be nice to just use the acard list, we cant determine "total count for layer"
            //without visiting entire list for layers
            rewardDeck.GetLayerCounts(TempPurchasableRewardLayerDict, DeckZone.DZ_Definition);
            Dictionary<int, int> layerDict = TempPurchasableRewardLayerDict;

            //filter by no tag?
            var hasTag = false;
            if (string.IsNullOrEmpty(withTag) == false) {
                hasTag = true;
            }

            foreach (int curLayerNum in layerDict.Keys) {
                if (curLayerNum == 0) {
                    continue;
                }
                if (layerDict[curLayerNum] == 0) {
                    continue;
                }

                foreach (ACard curCard in rewardDeck.GetCardsInLayer(DeckZone.DZ_Definition, curLayerNum)) {
                    //determine cost of reward card
                    AResourceEntry cost = this.GetSpecializationRewardCost(curCard);

                    if (  this.CanPayForSpecializationReward(curCard, false ) 
                        && this.CheckPrereqsForSpecializationReward( forDomain, curCard ) 
                        && this.IsRewardClaimed( curCard, plyr.PlayerNum) == false 
                        ) {
                        if (hasTag == false || curCard.CardTags.HasTag(withTag) == true) {
                            results.Add(curCard.ID);
                        }
                    }
                }
            }



        }

        public bool HasChosenDomainForAge(int ageNum) {
            Dictionary<int, bool> hasChosenAgeDomainDict = this.GetHasChosenDomainsTable();
            if (hasChosenAgeDomainDict.ContainsKey(ageNum)==false) {
                return false;
            }
            return hasChosenAgeDomainDict[ageNum];
        }

        /// <summary>
        /// Pre-seeds ages 2, 4, 6 and 8 as false, then marks an age true for each chosen
        /// non-government specialization in it. Ages outside that set, such as 0 from a missing
        /// automatic card, are logged and ignored. A second pick in the same age is also logged and
        /// ignored.
        /// </summary>
        public Dictionary<int, bool> GetHasChosenDomainsTable() {
            APlayer curPlayer = this.GetComponent<APlayer>();
            List<string> chosenDomains = this.GetChosenDomains(false);
            Dictionary<int, bool> hasChosenAgeDomainDict = new Dictionary<int, bool>();
            for (int testDomainAge = 2; testDomainAge <= 8; testDomainAge += 2) {
                hasChosenAgeDomainDict.Add(testDomainAge, false);
            }
            foreach (string chosenDomain in chosenDomains) {
                int domainAge = this.GetDomainAge(chosenDomain);
                if (hasChosenAgeDomainDict.ContainsKey(domainAge)==false) {
                    ALogger.LogWarning(string.Format("Specialization {0} has invalid domain age {1}", chosenDomain, domainAge));
                    continue;
                }
                if (hasChosenAgeDomainDict[domainAge] == true) {
                    ALogger.LogWarning(string.Format("Possible multiple domains chosen for age {0} on player {1}!", domainAge, curPlayer.PlayerNum));
                    continue;
                }

                hasChosenAgeDomainDict[domainAge] = true;
            }
            return hasChosenAgeDomainDict;
        }



        /// <summary>
        /// Returns the first age still false, relying on the table being enumerated in its
        /// insertion order 2, 4, 6, 8. Example: picks in ages 2 and 6 give 4. When all four ages
        /// are chosen, it returns -1.
        /// </summary>
        public int GetNextRequiredDomainAge() {
            //determine required age from chosen
            Dictionary<int, bool> hasChosenAgeDomainDict = this.GetHasChosenDomainsTable();

            foreach (int testDomainAge in hasChosenAgeDomainDict.Keys) {
                if (hasChosenAgeDomainDict[testDomainAge]==false) {
                    return testDomainAge;
                }
            }

            return -1;
        }

        /// <summary>
        /// Takes the highest age marked true, independent of enumeration order. Example: picks in
        /// ages 2 and 6 give 6. Returns -1 when no age has a pick.
        /// </summary>
        public int GetLastPickedDomainAge() {
            Dictionary<int, bool> hasChosenAgeDomainDict = this.GetHasChosenDomainsTable();
            int highestAge = -1;
            foreach (int testDomainAge in hasChosenAgeDomainDict.Keys) {
                if ((hasChosenAgeDomainDict[testDomainAge] == true) && (testDomainAge > highestAge)) {
                    highestAge = testDomainAge;
                }
            }

            return highestAge;
        }

        public bool HasFirstSelectBonus(string domainID) {
            int currentSelectionCount = AGame.Instance.GetDomainSelectionCount(domainID);

            if (currentSelectionCount==0) {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Bonus equals base plus strength times the number of same-age specializations already
        /// picked anywhere in the game. Example: base 10, strength 5 and two earlier picks give 10
        /// + 5 * 2 = 20 of the domain's resource. Returns null when the automatic card names no
        /// resource.
        /// </summary>
        public AResourceEntry GetFirstSelectBonus(string domainID) {
            string resForDomain = this.GetDomainResource(domainID);
            if (string.IsNullOrEmpty(resForDomain)) {
                ALogger.LogWarning("domain " + domainID + " has no domain resource specified!");
                return null;
            }

            int ageVal = this.GetDomainAge(domainID);
            APlayer curPlayer = GetComponent<APlayer>();
            float baseBonusVal = curPlayer.GetGameValue( APlayer.cGameValueSpecializationFirstSelectBonusBase, false, true, 0f);
            float bonusStrength = curPlayer.GetGameValue(APlayer.cGameValueSpecializationFirstSelectBonusStrength, false, true, 0f);

            int prevPickCount = this.GetPreviousPickCountInAge( ageVal);

            float finalBonus = baseBonusVal + (bonusStrength * prevPickCount);

            AResourceEntry bonusEntry = new AResourceEntry( resForDomain, finalBonus, ResourceConversionType.RCT_Produced, "" );

            return bonusEntry;
        }

        /// <summary>
        /// Counts non-government specializations of that age known to this player that the game
        /// reports as selected at least once, by any player.
        /// </summary>
        public int GetPreviousPickCountInAge( int domainAge) {
            List<string> chosenDomains = this.GetAllKnownDomainSpecializations (false, domainAge, -1);

            int pickCount = 0;
            foreach (string curDomain in chosenDomains) {
                if (AGame.Instance.GetDomainSelectionCount(curDomain) > 0) {
                    pickCount++;
                }
            }

            return pickCount;
        }

        /// <summary>
        /// Expects the APlayer and ADomainManager on the same GameObject as the AGameData; returns
        /// null when no APlayer is found there.
        /// </summary>
        public static ADomainManager FindFromGameData( AGameData gd ) {
            APlayer foundPlayer = gd.gameObject.GetComponent<APlayer>();
            if (foundPlayer == null) {
                ALogger.LogWarning("Could not find player object from gamedata!");
                return null;
            }

            ADomainManager rVal = foundPlayer.GetComponent<ADomainManager>();
            return rVal;
        }

    }
}
