/*
 * Loads goods definitions from an XML text asset into a dictionary keyed by ID, then answers
 * lookups about them: info, tags, sort chains, icons and per player goods values. GetInfo strips
 * the goods data prefix before the lookup, so the getters built on it accept either bare or
 * prefixed IDs. A goods value is summed from a consume manifest and kept per player number in an
 * array of dictionaries that is built on the first write and dropped by ResetGoodsCaches. Strings
 * starting with "+" are tags, which CheckIDMatch and GetGoodsMiniChain match or expand against
 * each good's tag list. Capture and Apply copy the definitions to and from loader objects for save
 * games.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using System.Xml.Serialization;
using System.Globalization;

namespace ElveNo
{
    /// <summary>
    /// Handles goods definitions, icons, tags and per player goods values
    /// </summary>
    public class AGoodsManager : MonoBehaviour
    {
        #region MonoBehaviour

        /// <summary>
        /// Publishes this component as the static Instance when Unity calls Awake, so other code
        /// reaches the manager without a reference; a later Awake on another instance replaces it.
        /// </summary>
        public void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Rebuilds GoodsInfo from GoodsInfoXML; with no asset assigned it only warns and leaves
        /// the existing dictionary untouched.
        /// </summary>
        public void LoadGoods()
        {
            if (GoodsInfoXML == null)
            {
                ALogger.LogWarning("No Goods Info XML file defined");
                return;
            }
            var serializer = new XmlSerializer(typeof(AGoodsInfoWrapper));
            AGoodsInfoWrapper goodsWrapper;
            using (var stream = AGame.GenerateStreamFromString(GoodsInfoXML.text))
            {
                goodsWrapper = serializer.Deserialize(stream) as AGoodsInfoWrapper;
            }
            // The dictionary is cleared only after Deserialize returns, so a parse that throws
            // leaves the previous definitions in place.
            GoodsInfo.Clear();
            for (int gi = 0; gi < goodsWrapper.Entries.Length; gi++)
            {
                AGoodsInfo g = new AGoodsInfo(goodsWrapper.Entries[gi]);
                // Dictionary.Add throws on a repeated key, so each entry in the XML needs its own
                // ID.
                GoodsInfo.Add(g.ID, g);
            }
        }

        #endregion

        #region Getters

        /// <summary>
        /// Removes one leading goods data prefix so game data keys and bare IDs both resolve; an
        /// unknown ID yields null, and goodID must not be null because StartsWith is called on it.
        /// </summary>
        public AGoodsInfo GetInfo(string goodID)
        {
            string checkID = goodID;
            if (checkID.StartsWith(AGame.cGameDataGoodsPrefix))
            {
                checkID = checkID.Remove(0, AGame.cGameDataGoodsPrefix.Length);
            }

            if (GoodsInfo.ContainsKey(checkID))
            {
                return GoodsInfo[checkID];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Dropping the array instead of clearing it lets the next WriteToGoodsCache size it again
        /// for the current real player count.
        /// </summary>
        public void ResetGoodsCaches()
        {
            GoodsValuesCaches = null;
        }

        /// <summary>
        /// Stores a computed value for one player; a null player, which is the player-less base
        /// value, is never cached.
        /// </summary>
        private void WriteToGoodsCache(string goodID, APlayer plr, float cacheVal)
        {
            if (plr == null)
            {
                return;
            }

            if (GoodsValuesCaches == null)
            {
                // per (real) player, 1 plus the count of real players (plr num 0 unused)
                int maxCachesNeeded = (AGame.Instance.GetRealPlayerCount(true) + 1);
                // With 3 real players the array gets 4 dictionaries, and PlayerNum values 1 to 3
                // index them directly.
                GoodsValuesCaches = new Dictionary<string, float>[maxCachesNeeded];
                for (int i = 0; i < maxCachesNeeded; i++)
                {
                    GoodsValuesCaches[i] = new Dictionary<string, float>();
                }
            }

            // A player number at or past the length fixed when the array was built is skipped with
            // a warning until ResetGoodsCaches lets the array be rebuilt.
            if (plr.PlayerNum >= GoodsValuesCaches.Length)
            {
                ALogger.LogWarning(string.Format("Attempting to write goods value cache {0}, {1} for plr {2} greater that cache player length {3}", goodID, cacheVal, plr.PlayerNum, GoodsValuesCaches.Length));
                return;
            }

            Dictionary<string, float> cacheForPlayer = GoodsValuesCaches[plr.PlayerNum];
            if(!cacheForPlayer.ContainsKey(goodID))
            {
                cacheForPlayer.Add(goodID, cacheVal);
            }
            else
            {
                cacheForPlayer[goodID] = cacheVal;
            }            
        }

        /// <summary>
        /// Empties one player's cache so that player's next GetGoodsValue calls recompute, leaving
        /// other players' entries in place; once the array exists, plr must be non-null.
        /// </summary>
        public void ClearGoodsValueCache(APlayer plr)
        {
            if (GoodsValuesCaches == null)
            {
                return;
            }

            if (plr.PlayerNum >= GoodsValuesCaches.Length) {
                ALogger.LogWarning(string.Format("Attempting to clear goods value cache for plr {0} greater that cache player length {1}", plr.PlayerNum, GoodsValuesCaches.Length));
                return;
            }

            GoodsValuesCaches[plr.PlayerNum].Clear();
        }

        /// <summary>
        /// Reports a hit only when the array exists, plr is non-null, its number is in range and
        /// goodID is stored; cacheVal is 0 on every miss.
        /// </summary>
        private bool ReadFromGoodsCache(string goodID, APlayer plr, out float cacheVal)
        {
            cacheVal = 0;
            if (GoodsValuesCaches == null || plr == null)
            {
                return false;
            }

            if (plr.PlayerNum >= GoodsValuesCaches.Length)
            {
                ALogger.LogWarning(string.Format("Attempting to read goods value cache for {0}, plr {1} greater that cache player length {2}", goodID, plr.PlayerNum, GoodsValuesCaches.Length));
                return false;
            }

            if(GoodsValuesCaches[plr.PlayerNum].TryGetValue(goodID, out cacheVal))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 with a warning for unknown goods; otherwise it returns the player's cached
        /// value or computes one and caches it.
        /// </summary>
        public float GetGoodsValue(string goodID, APlayer plr)
        {
            AGoodsInfo gi = GetInfo(goodID);
            if(gi == null)
            {
                ALogger.LogWarningFormat("Could not get goods value for invalid goods ID {0}", goodID);
                return 0;
            }

            float cacheVal;
            // The cache is keyed by goodID exactly as passed, so the prefixed and bare forms of
            // one good take separate entries.
            if(ReadFromGoodsCache(goodID, plr, out cacheVal))
            {
                return cacheVal;
            }

            float retval = 0;
            if(plr == null)
            {                
                // With no player the raw ConsumeVal entries are summed, e.g. {A: 2, B: 3} gives 5.
                foreach(string key in gi.ConsumeVal.Keys)
                {
                    retval += gi.ConsumeVal[key];
                }
            }
            else
            {
                // get the goods bonus
                AResourceManifest consumeBonus = TempValueManifest;
                // TempValueManifest is a reused scratch manifest that GetGoodsConsumeValue clears
                // first, so each call sees only this good's entries.
                GetGoodsConsumeValue(gi, plr, consumeBonus);
                if (!consumeBonus.IsEmpty(false))
                {
                    foreach (AResourceEntry ore in consumeBonus.Contents)
                    {
                        retval += ore.Count;
                    }
                }
            }

            // With a null plr this write does nothing, so player-less values are recomputed on
            // each call.
            WriteToGoodsCache(goodID, plr, retval);
            return retval;
        }

        /// <summary>
        /// Clears both lists, then scans the player's possible builds: a build that is relevant
        /// under the first flag pair adds its related goods to inputGoods, and one that is relevant
        /// under the second pair adds them to outputGoods, each ID at most once.
        /// </summary>
        public void GetGoodsMiniChain(string goodsID, APlayer plr, bool expandTags, List<string> inputGoods, List<string> outputGoods)
        {
            inputGoods.Clear();
            outputGoods.Clear();

            List<AEntityInfo> ents = plr.GetPossibleBuildsLight(false, true, false);
            // One list is reused for both passes and for every build; GetRelatedGoods fills it
            // before each loop reads it.
            List<string> tLinks = new List<string>();
            foreach(AEntityInfo ei in ents)
            {
                if(ei.HasRelevantGoodsChain(goodsID,plr,null, true, false))
                {
                    ei.GetRelatedGoods(tLinks, null, false, false, true, false);
                    foreach(string rg in tLinks)
                    {
                        // With expandTags, a "+" entry is replaced by every goods ID carrying that
                        // tag; without it, the tag string itself goes into inputGoods.
                        if (expandTags && rg.StartsWith("+"))
                        {
                            List<string> goodsInTag = GetGoodsWithTag(rg);
                            foreach(string gt in goodsInTag)
                            {
                                AGame.AddUniqueStringToList(inputGoods, gt);
                            }
                        }
                        else
                        {
                            AGame.AddUniqueStringToList(inputGoods, rg);
                        }
                    }
                }

                // Output goods are added as returned, and tags are never expanded on this side.
                if(ei.HasRelevantGoodsChain(goodsID, plr, null, false, true))
                {
                    ei.GetRelatedGoods(tLinks, null, false, false, false, true);
                    foreach(string rg in tLinks)
                    {
                        AGame.AddUniqueStringToList(outputGoods, rg);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the sort chain for a goods ID
        /// Tags are returned as empty string
        /// </summary>
        /// <param name="goodID"></param>
        /// <returns></returns>
        public string GetGoodsSortChain(string goodID)
        {
            if(goodID.StartsWith("+"))
            {
                return "";
            }
            AGoodsInfo gi = GetInfo(goodID);
            if (gi == null)
            {
                ALogger.LogWarningFormat("Could not get goods chain for invalid goods ID {0}", goodID);
                // Null here, unlike the empty string returned for tags, marks an unknown ID.
                return null;
            }
            else
            {
                // Lower-cased with the invariant culture, so chain values compare the same
                // whatever their case and whatever the current locale.
                return gi.Chain.ToLower(CultureInfo.InvariantCulture);
            }            
        }

        /// <summary>
        /// Sprites are cached by the sanitized tag or the raw ID, including a null result, so each
        /// icon path is loaded at most once per lookup key.
        /// </summary>
        public Sprite GetGoodsIcon(string rawGoodID)
        {
            string goodID = rawGoodID;
            if (rawGoodID.StartsWith("+"))
            {
                goodID = AGame.SanitizeTag(rawGoodID);                
            }
            
            if (IconCache.ContainsKey(goodID))
            {
                return IconCache[goodID];
            }
            // Bare IDs are expected here: the goods prefix is prepended without the stripping that
            // GetInfo does.
            Sprite icon = AGame.LoadIcon(string.Format("{0}{1}", AGame.cGameDataGoodsPrefix, goodID));
            IconCache.Add(goodID, icon);
            return icon;
        }

        /// <summary>
        /// Null marks an unknown ID; a known good returns the list held by its Tags.
        /// </summary>
        public List<string> GetGoodsTags(string goodID)
        {
            AGoodsInfo gi = GetInfo(goodID);
            if (gi == null)
            {
                return null;
            }
            return gi.Tags.Tags;
        }

        /// <summary>
        /// An unknown ID counts as not carrying the tag.
        /// </summary>
        public bool CheckGoodsTag(string goodID, string checkTag)
        {
            AGoodsInfo gi = GetInfo(goodID);
            if (gi == null)
            {
                return false;
            }
            else
            {
                return gi.Tags.HasTag(checkTag);
            }
        }

        /// <summary>
        /// Sanitizes the tag first, so callers may pass it in its "+" form as GetGoodsMiniChain
        /// does, then scans every definition; the order follows the dictionary's enumeration.
        /// </summary>
        public List<string> GetGoodsWithTag(string checkTag)
        {
            List<string> retval = new List<string>();
            string check = AGame.SanitizeTag(checkTag);
                       
            foreach (AGoodsInfo gi in GoodsInfo.Values)
            {
                if (gi.Tags.HasTag(check))
                {
                    retval.Add(gi.ID);
                }
            }
            return retval;
        }


        public bool IsGoodsValidForTrade(string goodID)
        {
            // Because CheckGoodsTag returns false for unknown IDs, unknown goods count as
            // tradable.
            return !CheckGoodsTag(goodID, cGoodsTagCannotTrade);
        }

        /// <summary>
        /// Builds the produced resources of the tile under dataObj's entity and returns them in
        /// retval, which is cleared first. Only the tile production type is handled; any other
        /// type, a missing entity or a missing tile returns null instead of the list.
        /// </summary>
        public List<AResourceEntry> ParseSpecialGoods(List<AResourceEntry> retval, string specialType, string specialParam, GameObject dataObj)
        {
            retval.Clear();
            if (specialType == cSpecialGoodsTypeTileProduction)
            {
                AEntity eData = dataObj.GetComponent<AEntity>();
                if(eData == null)
                {
                    ALogger.LogWarningFormat("ParseSpecialGoods {0} {1} failed because data entity was null!", specialType, specialParam);
                    return null;
                }
                AEntityTile tileEntity = eData.CurrentLoc.GetTile();
                if (tileEntity == null)
                {
                    return null;
                }

                AGameData tileGameData = tileEntity.GetComponent<AGameData>();

                // The default prefix GoodsProduction-param narrows the search to one production
                // code; the ANY parameter below widens it to every code.
                string startsWith = string.Format("{0}-{1}", cGoodsProduction, specialParam);

                if (specialParam == cSpecialGoodsProductionParamAnyBonus)
                {
                    // ANYBONUS asks the tile for its relevant production codes, combines their
                    // outputs in one manifest and keeps only the produced entries.
                    List<string> tileCodes = tileEntity.GetRelevantProductionCodes(TempParseSpecialGoodsTileCodes, true);
                    AResourceManifest outputMan = new AResourceManifest();
                    foreach (string pc in tileCodes)
                    {
                        tileEntity.GetOutputFromProductionCode(pc, outputMan);
                    }
                    foreach (AResourceEntry ere in outputMan.Contents)
                    {
                        if (ere.ConvType == ResourceConversionType.RCT_Produced)
                        {
                            retval.Add(ere);
                        }
                    }
                    return retval;
                }
                else
                {
                    if(specialParam == cSpecialGoodsProductionParamAny)
                    {
                        startsWith = cGoodsProduction;
                    }

                    List<AGameDataEntry> tileProds = tileGameData.FindAllWithPrefix(startsWith, false);

                    foreach (AGameDataEntry tp in tileProds)
                    {
                        // [rot]-[prodcode]-[resourceid]
                        AGame.Split(TempSpecialGoodsParseSplit, tp.Key, '-');
                        // Keys without exactly three parts are skipped with a warning; a key of
                        // the form GoodsProduction-Farm-Grain with value 2 becomes 2 Grain
                        // produced, tagged with the entity's type ID.
                        if (TempSpecialGoodsParseSplit.Count != 3)
                        {
                            ALogger.LogWarningFormat("malformed production key {0}", tp.Key);
                            continue;
                        }
                        AResourceEntry ere = new AResourceEntry(TempSpecialGoodsParseSplit[2], tp.Value, ResourceConversionType.RCT_Produced, eData.TypeID);
                        retval.Add(ere);
                    }
                    return retval;
                }
                
            }

            return null;
        }

        /// <summary>
        /// Splits statKey at '-' into label, type and parameter, e.g. Special-TileProduction-ANY;
        /// the result lives in a shared scratch list that the next call overwrites.
        /// </summary>
        public List<AResourceEntry> ParseSpecialGoodsType(string statKey, GameObject dataObj)
        {
            string label;
            string specialType;
            string specialParam;
            AGame.Split(statKey, '-', out label, out specialType, out specialParam);
            return ParseSpecialGoods(TempParseSpecialGoodsTypeEntries, specialType, specialParam, dataObj);              
        }

        /// <summary>
        /// True when any GoodsProduction key on the entity names prodCode as its middle part; the
        /// first key without exactly three parts ends the search with false, even if a later key
        /// would match.
        /// </summary>
        public bool HasProductionCode(AEntity e, string prodCode)
        {
            List<AGameDataEntry> allProds = e.GetComponent<AGameData>().FindAllWithPrefix(cGoodsProduction, false);
            foreach (AGameDataEntry ge in allProds)
            {
                List<string> prodSplit = AGame.Split(ge.Key, '-');
                if (prodSplit.Count != 3)
                {
                    ALogger.LogWarningFormat("HasProductionCode {0} could not parse key {1}", e.GetUniqueID(), ge.Key);
                    return false;
                }
                if(prodSplit[1] == prodCode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches the entity's workable tile production keys and compares the third part with
        /// prodCode; as in HasProductionCode, a key without exactly three parts returns false at
        /// once.
        /// </summary>
        public bool HasWorkableProductionCode(AEntity e, string prodCode)
        {
            string searchPrefix = string.Format("{0}-{1}",AWorkerManager.cWorkableGoodsSpecial, cSpecialGoodsTypeTileProduction);
            List<AGameDataEntry> workProds = e.GetComponent<AGameData>().FindAllWithPrefix(searchPrefix, false);
            foreach (AGameDataEntry sg in workProds)
            {
                List<string> prodSplit = AGame.Split(sg.Key, '-');
                if (prodSplit.Count != 3)
                {
                    ALogger.LogWarningFormat("HasWorkableProductionCode {0} could not parse key {1}", e.GetUniqueID(), sg.Key);
                    return false;
                }
                if (prodSplit[2] == prodCode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the same test against an entity definition's starting float data; a null definition
        /// returns false.
        /// </summary>
        public bool HasWorkableProductionCode(AEntityInfo ei, string prodCode)
        {
            if (ei == null)
            {
                return false;
            }
            string searchPrefix = string.Format("{0}-{1}", AWorkerManager.cWorkableGoodsSpecial, cSpecialGoodsTypeTileProduction);
            Dictionary<string, float> workData = ei.GetStartingDataFloatFromRoot(searchPrefix, true, null);
            foreach (string sg in workData.Keys)
            {
                List<string> prodSplit = AGame.Split(sg, '-');
                if (prodSplit.Count != 3)
                {
                    ALogger.LogWarningFormat("HasWorkableProductionCode {0} could not parse key {1}", ei.ID, sg);
                    return false;
                }
                if (prodSplit[2] == prodCode)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion


        #region Utility

        /// <summary>
        /// A leading "+" marks a tag, and the tag name is the rest of the string, e.g. "+Food"
        /// gives "Food"; for anything else the name is empty.
        /// </summary>
        private bool IsTag(string goodsIDOrTag, out string sanitizedTag)
        {
            bool retval = false;
            sanitizedTag = "";

            bool doTags = true;
            if (doTags && goodsIDOrTag.StartsWith("+"))
            {
                retval = true;
                sanitizedTag = goodsIDOrTag.Remove(0, 1);
            }
            return retval;
        }

        /// <summary>
        /// An exact string match is tried first, so a tag matches itself; after that a tag matches
        /// any good carrying it, while a plain ID matches only itself.
        /// </summary>
        public bool CheckIDMatch(string goodsIDOrTag, string compareToID)
        {
            bool retval = true;

            string sanTag;
            bool isTag = IsTag(goodsIDOrTag, out sanTag);
                
            // check raw goods match
            if (compareToID == goodsIDOrTag)
            {
                return true;
            }

            if (retval)
            {
                if (isTag)
                {
                    // check tag
                    if (CheckGoodsTag(compareToID, sanTag))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public string FindSimilarNamedGood(string nameFragment)
        {
            // Fuzzy matching is left to AGame.FindSimilarName over every loaded goods ID.
            List<string> checkNames = GetAllGoodsNames();
            return AGame.FindSimilarName(nameFragment, checkNames);
        }

        public List<string> GetAllGoodsNames()
        {
            // A new list is built on each call, so callers may change it without touching
            // GoodsInfo.
            List<string> retval = new List<string>();
            foreach (string key in GoodsInfo.Keys)
            {
                retval.Add(key);
            }
            return retval;
        }

        public bool IsActualGoods(string goodsType)
        {
            string sanTag;
            // Anything not starting with "+" counts as goods, including IDs that are not loaded.
            return !IsTag(goodsType, out sanTag);
        }

        /// <summary>
        /// Writes only the display name and the optional header, each followed by a blank line;
        /// with both left out the result is empty.
        /// </summary>
        public string GetGoodsTagTooltip(string goodsTag, bool includeName, string additionalHeaderText)
        {
            StringBuilder sb = new StringBuilder();
            if (includeName)
            {
                string displayName = AGame.Instance.GetGoodsDisplayName(goodsTag, true);
                sb.AppendLine(displayName);
                sb.AppendLine("");
            }
            if (!string.IsNullOrEmpty(additionalHeaderText))
            {
                sb.AppendLine(additionalHeaderText);
                sb.AppendLine("");
            }
            return sb.ToString();
        }

        #endregion

        #region SaveLoad

        public void Capture(List<AGoodsInfoLoader> goodsState)
        {
            // The caller's list is cleared, then gets one loader per current definition.
            goodsState.Clear();
            foreach (AGoodsInfo gi in GoodsInfo.Values)
            {
                AGoodsInfoLoader ril = AGoodsInfoLoader.CreateFromGoodsInfo(gi);
                goodsState.Add(ril);
            }
        }

        public void Apply(List<AGoodsInfoLoader> goodsState)
        {
            // Clearing comes before the fallback, so when no XML asset is set either, GoodsInfo
            // stays empty.
            GoodsInfo.Clear();
            // A null or empty state reloads the definitions from the XML asset instead.
            if (goodsState == null || goodsState.Count == 0)
            {
                LoadGoods();
                return;
            }

            foreach (AGoodsInfoLoader gl in goodsState)
            {
                AGoodsInfo ri = new AGoodsInfo(gl);
                GoodsInfo.Add(ri.ID, ri);
            }
        }

        #endregion


        #region Static Helpers


        /// <summary>
        /// Reads each goods-prefixed key on the object's game data, drops zero values and floors
        /// the rest, e.g. 2.7 becomes 2 and -0.5 becomes -1; keys come back without the prefix.
        /// </summary>
        public static Dictionary<string, int> GetGoodsInventory(GameObject fromObj)
        {
            Dictionary<string, int> perGoods = new Dictionary<string, int>();
            foreach (AGameDataEntry gde in fromObj.GetComponent<AGameData>().FindAllWithPrefix(AGame.cGameDataGoodsPrefix, false))
            {
                if (gde.Value != 0)
                {
                    string resID = gde.Key.Remove(0, AGame.cGameDataGoodsPrefix.Length);
                    perGoods.Add(resID, Mathf.FloorToInt(gde.Value));
                }
            }
            return perGoods;
        }

        public static void ConvertWorkableGoodsKey(string statKey, out string convertFromRes, out string convertToRes, out int convertFromQuantity)
        {
            // Reads keys of the form label-from-quantity-to, e.g. X-Wood-3-Planks gives Wood, 3
            // and Planks.
            List<string> split = AGame.Split(statKey, '-');
            convertFromRes = split[1];
            convertFromQuantity = 1;
            int.TryParse(split[2], out convertFromQuantity);
            convertToRes = split[3];
        }



        /// <summary>
        /// Scratch dictionary shared by every call of the static method below and cleared at the
        /// start of each one.
        /// </summary>
        private static Dictionary<string, int> TempConsumeValDict = new Dictionary<string, int>();
        /// <summary>
        /// Gets the goods value for the goods, after apply player bonuses, 
        /// can be negative value indicating resource gets converted to credits 
        /// </summary>
        /// <param name="gi"></param>
        /// <param name="outputManifest"></param>
        public static void GetGoodsConsumeValue(AGoodsInfo gi, APlayer plr, AResourceManifest outputManifest)
        {
            // The manifest is cleared even when gi is null, so a failed call leaves it empty
            // rather than holding stale entries.
            outputManifest.Clear();
            if (gi == null)
            {
                ALogger.LogWarning("GetGoodsConsumeValue has null goods!");
                return;
            }
            

            TempConsumeValDict.Clear();

            foreach(string key in gi.ConsumeVal.Keys)
            {
                string actualKey = key;
                // Faith keys are replaced by the player's religion resource when it has one and
                // dropped otherwise; other keys pass through unchanged. Faith keys dereference
                // plr, so a player-less call works only for goods without them.
                if (!key.StartsWith(ACity.cResCityFaith) || plr.GetReligionResource(out actualKey))
                {
                    // Add throws if two keys end up as the same resource after the faith
                    // remapping.
                    TempConsumeValDict.Add(actualKey, gi.ConsumeVal[key]);
                }
            }

            foreach (string resKey in TempConsumeValDict.Keys)
            {
                AResourceEntry ore = new AResourceEntry(resKey, TempConsumeValDict[resKey]);
                outputManifest.AddEntry(ore);
            }

            if (plr != null)
            {
                // get the goods bonus
                AResourceManifest consumeBonus = plr.GetGoodsConsumeBonus(gi.ID);
                if (consumeBonus != null)
                {
                    // The player's bonus for this good is merged in after the base values.
                    outputManifest.Merge(consumeBonus);
                }
            }      
        }

        #endregion


        #region Fields
        /// <summary>
        /// Sprites keyed by sanitized tag or raw ID; nothing here clears it, so entries last as
        /// long as the component.
        /// </summary>
        protected Dictionary<string, Sprite> IconCache = new Dictionary<string, Sprite>();

        /// <summary>
        /// Definitions keyed by bare ID, replaced as a whole by LoadGoods and Apply.
        /// </summary>
        protected Dictionary<string, AGoodsInfo> GoodsInfo = new Dictionary<string, AGoodsInfo>();

        /// <summary>
        /// Null until the first cached write, with index 0 unused.
        /// </summary>
        protected Dictionary<string, float>[] GoodsValuesCaches; // array of player value caches, set [plrnum] will set it for the associated player

        public static AGoodsManager Instance;

        public TextAsset GoodsInfoXML;

        /// <summary>
        /// Scratch buffers reused by GetGoodsValue, ParseSpecialGoods and ParseSpecialGoodsType;
        /// what they hold is overwritten by the next call.
        /// </summary>
        private AResourceManifest TempValueManifest = new AResourceManifest();        
        private List<string> TempSpecialGoodsParseSplit = new List<string>();

        private List<string> TempParseSpecialGoodsTileCodes = new List<string>();
        private List<AResourceEntry> TempParseSpecialGoodsTypeEntries = new List<AResourceEntry>();

        #endregion

        /// <summary>
        /// The full form is the label-type pair found at the start of stat keys; the short form is
        /// what ParseSpecialGoods compares after splitting.
        /// </summary>
        public static string cSpecialGoodsTypeTileProductionFull = "Special-TileProduction";
        public static string cSpecialGoodsTypeTileProduction = "TileProduction";
        public static string cGoodsProduction = "GoodsProduction";
        /// <summary>
        /// ANY and ANYBONUS are parameter values that widen a tile production search, as handled in
        /// ParseSpecialGoods.
        /// </summary>
        public static string cSpecialGoodsProductionParamAny = "ANY";
        public static string cSpecialGoodsProductionParamAnyBonus = "ANYBONUS";

        /// <summary>
        /// Goods carrying this tag are rejected by IsGoodsValidForTrade.
        /// </summary>
        public static string cGoodsTagCannotTrade = "CannotTrade";
    }
}
