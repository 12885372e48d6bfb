/*
 * Keeps a per-object table of named float stats and named strings. Each float's readable value in
 * FloatCache is rebuilt from its unbuffed base in BaseStorage plus every buff registered for that
 * key. Successful writes through SetBaseValue or AdjustBaseValue, and buff changes through AddBuff
 * or RemoveBuff, reach RegenerateKey. RegenerateKey reapplies modifiers in a fixed order, drops
 * stale prefix lookups, calls change listeners and marks the component dirty with AGame. Keys
 * named X plus Max or Min act as caps for X, and the capped setters re-clamp the base after buffs
 * move a cap. UpdateBuffs drops expired or fully decayed buffs each turn, and CaptureState and
 * ApplyState move base values, strings and buffs through an AGameDataState.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Globalization;
using TMPro;

namespace ElveNo
{
    /// <summary>
    /// Implements IToolTipText through GetToolTipText, which only supplies text when the debug
    /// mouseover cheat is on.
    /// </summary>
    public class AGameData : MonoBehaviour, IToolTipText
    {
        /// <summary>
        /// Buffed, readable value of each float key; every float getter reads here. New values are
        /// written only by RegenerateKey, while RemoveBaseValues deletes entries directly when not
        /// regenerating.
        /// </summary>
        public Dictionary<string, float> FloatCache = new Dictionary<string, float>();
        /// <summary>
        /// Unbuffed base value of each float key. AdjustBaseValue returns this value, ApplyCaps
        /// clamps it, and CaptureState saves it, so buff effects are not baked into saved base
        /// values.
        /// </summary>
        public Dictionary<string, float> BaseStorage = new Dictionary<string, float>();
        /// <summary>
        /// Maps each data key to the buffs that have an effect on it. RegenerateKey reads only this
        /// bucket, so a buff must be registered here through AddBuffReference for its effects to
        /// count.
        /// </summary>
        public Dictionary<string, List<ABuff>> BuffStorage = new Dictionary<string, List<ABuff>>();
        /// <summary>
        /// Listeners called by RegenerateKey with the key, its previous value and its new value
        /// whenever the key's computed value changes or the key is newly added.
        /// </summary>
        public Dictionary<string, List<GameDataValueChangeDelegate>> ChangeDelegates = new Dictionary<string, List<GameDataValueChangeDelegate>>();
        /// <summary>
        /// String values are stored exactly as given; no buffs, caps or regeneration apply to them.
        /// </summary>
        public Dictionary<string, string> StringCache = new Dictionary<string, string>();
        /// <summary>
        /// Memoized FindAllWithPrefix results by prefix, possibly holding null when a lookup
        /// allowed a null return. ClearPrefixCache drops every prefix that a changed key starts
        /// with.
        /// </summary>
        public Dictionary<string, List<AGameDataEntry>> PrefixLookupCache = new Dictionary<string, List<AGameDataEntry>>();
        /// <summary>
        /// Memoized results of the cached FindAllStringsWithPrefix overload; ClearStringPrefixCache
        /// invalidates them on string writes and removals.
        /// </summary>
        public Dictionary<string, List<AGameDataStringEntry>> StringPrefixLookupCache = new Dictionary<string, List<AGameDataStringEntry>>();

        /// <summary>
        /// Inspector-authored initial floats, applied once by CreateStartingData and edited through
        /// AddStartingData, ModifyStartingData and RemoveStartingData.
        /// </summary>
        [UnityEngine.SerializeField][UnityEngine.HideInInspector]
        public List<AGameDataEntry> StartingData = new List<AGameDataEntry>();
        [UnityEngine.SerializeField][UnityEngine.HideInInspector]
        public List<AGameDataStringEntry> StartingStringData = new List<AGameDataStringEntry>();

        public List<string> DataVisualizer = new List<string>();
        /// <summary>
        /// Every active buff on this object, in the order added. The per-key buckets in BuffStorage
        /// must agree with it, and AddBuff and RemoveBuff keep the two in step.
        /// </summary>
        private List<ABuff> Buffs = new List<ABuff>();

        /// <summary>
        /// Guards CreateStartingData so its entries are applied only on the first call.
        /// </summary>
        private bool StartingDataApplied = false;

        /// <summary>
        /// Set by MarkDirty and cleared by CheckDirty after the change event is sent.
        /// </summary>
        private bool IsDirty = false;

        /// <summary>
        /// Static scratch lists are shared by every instance to avoid allocations. Each one is
        /// cleared at the start of the method that uses it, so its contents only hold during that
        /// call.
        /// </summary>
        static List<string> TempMultiValFoundKeys = new List<string>();

        static List<string> TempStringListRegenKeys = new List<string>();
        static List<string> TempStringListRemoveBuff = new List<string>();
        static List<string> TempStringListPrefixCache = new List<string>();
        static List<ABuff> TempBuffList = new List<ABuff>();
        static List<string> TempListNotificationKeys = new List<string>();
        static List<float> TempListNotificationDeltas = new List<float>();
        static List<AGameDataStringEntry> TempGameDataStrings = new List<AGameDataStringEntry>();


        /// <summary>
        /// Suffixes that turn a key into its cap keys; Health gets HealthMax and HealthMin.
        /// UpdateBuffs, AddBuff and RemoveBuff use cCapMax to recognise cap keys whose change needs
        /// a re-clamp.
        /// </summary>
        public static string cCapMax = "Max";
        public static string cCapMin = "Min";

        public static string cBonusApplicableStat = "Stat";
        public static string cBonus = "Bonus";

        public static string cBuffSuffix = "-Buff";
        /// <summary>
        /// Appended to a multi-value name to find its weights; Loot reads weights from LootWeight,
        /// LootWeight-0, LootWeight-1 and so on.
        /// </summary>
        public static string cWeightedMultiValSuffix = "Weight";

        /// <summary>
        /// CanSerializeKey rejects keys starting with this prefix, so CaptureState and the
        /// sanitized Extract methods leave them out.
        /// </summary>
        public static string cKeyPrefixNonSerialized = "NS_";

        /// <summary>
        /// Unity calls Start once before the first Update. Any earlier call to CreateStartingData
        /// turns this call into a no-op.
        /// </summary>
        private void Start()
        {
            CreateStartingData();
        }


        private void RegenerateVisualizer()
        {
        }

        /// <summary>
        /// Per-turn buff upkeep. Removals skip regeneration so that every touched key is rebuilt
        /// once afterwards, with change notifications. Keys ending in Max then have their base key
        /// re-clamped.
        /// </summary>
        public void UpdateBuffs()
        {
            // Removals are collected first because RemoveBuff edits Buffs, and changing a List
            // inside its own foreach throws InvalidOperationException.
            List<ABuff> removeBuffs = new List<ABuff>();

            List<string> keysAffected = new List<string>();
            int aCurrTurn = AGame.Instance.TurnCount;
            foreach (ABuff apBuff in Buffs)
            {
                // A nonzero ExpirationTurn is reached when the turn count equals or passes it;
                // ExpirationTurn 8 is removed on turn 8, not turn 7. The decay branch runs at most
                // once per turn per buff because LastAppliedDecayTurn must differ from the current
                // turn.
                if(apBuff.ExpirationTurn > 0 && aCurrTurn >= apBuff.ExpirationTurn)
                {
                    foreach(BuffEffectEntry ae in apBuff.Effects)
                    {
                        keysAffected.Add(ae.Key);
                    }
                    removeBuffs.Add(apBuff);
                }
                else if(apBuff.Decay != 0.0f &&
                        (apBuff.LastAppliedDecayTurn != AGame.Instance.TurnCount) &&
                        apBuff.ApplyDecay(AGame.Instance.TurnCount, keysAffected))
                {
                    // ApplyDecay is handed the current turn and keysAffected; when it returns
                    // true, the buff is removed as well.
                    removeBuffs.Add(apBuff);
                }
            }

            foreach(ABuff removeBuff in removeBuffs)
            {
                // regenerateKeys is false so that rebuilding is deferred to the single pass over
                // keysAffected below.
                RemoveBuff(removeBuff, false);
            }

            // A key listed twice is rebuilt twice. The second pass finds the value unchanged and
            // queues no extra notification.
            RegenerateFromKeyList(keysAffected, false, true);

            foreach(string key_name in keysAffected)
            {
                //removing or decaying a buff might have changed the max so we need to reapply the caps
                if(key_name.EndsWith(cCapMax))
                {
                    // Stripping the suffix makes HealthMax re-clamp Health. A zero adjustment with
                    // allowZeroBase only re-applies the caps, creating Health at zero if it is
                    // absent.
                    string trim_name = key_name.Remove(key_name.Length - cCapMax.Length, cCapMax.Length);

                    AdjustBaseValueCapped(trim_name, 0.0f, true);
                }
            }

            //debug prints
            bool showBuffsOnPlayerOnly = true;
            // Only objects whose IsPlayer value is nonzero build the buff listing below.
            if (GetFloatValue("IsPlayer", 0.0f) == 0.0f)
                showBuffsOnPlayerOnly = false;

            if(showBuffsOnPlayerOnly)
            {
                StringBuilder aBuilder = new StringBuilder();
                if(Buffs.Count > 0)
                {
                    List<ABuff> sortedBuffs = new List<ABuff>();
                    sortedBuffs.AddRange(Buffs);
                    // Sorts by soonest ExpirationTurn. An expiry of 0, meaning none, is mapped to
                    // Int32.MaxValue so that permanent buffs come last.
                    sortedBuffs.Sort((ABuff a, ABuff b) =>
                    {
                        int aExpFactor = a.ExpirationTurn;
                        int bExpFactor = b.ExpirationTurn;

                        if (aExpFactor == 0) aExpFactor = Int32.MaxValue;
                        if (bExpFactor == 0) bExpFactor = Int32.MaxValue;

                        if (aExpFactor < bExpFactor) return -1;
                        if (aExpFactor > bExpFactor) return 1;

                        return 0;
                    });


                    
                    bool is_first = true;
                    foreach(ABuff sortBuff in sortedBuffs)
                    {
                        if(is_first == false)
                        {
                            aBuilder.Append("\n");
                        }
                        is_first = false;
                        if(sortBuff.ExpirationTurn != 0)
                        {
                            // Turns left is ExpirationTurn minus the current turn; expiry 8 on
                            // turn 5 shows as Name (3).
                            int buff_turns_left = sortBuff.ExpirationTurn - AGame.Instance.TurnCount;
                            string buff_turn_left_string = buff_turns_left.ToString(); 
                            aBuilder.AppendFormat("{0} ({1})", sortBuff.DisplayName, buff_turn_left_string); 
                        }
                        else
                        {
                            aBuilder.Append(sortBuff.DisplayName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per component. Float starting entries never overwrite a base value that is
        /// already present, for example one applied by ApplyState before Start. String entries
        /// likewise keep a value that is already present.
        /// </summary>
        public void CreateStartingData()
        {
            if (StartingDataApplied)
                return;

            StartingDataApplied = true;

            foreach (AGameDataEntry entry in StartingData)
            {
                // Each float entry goes through SetBaseValue, so it is regenerated with any buffs
                // already on that key and its listeners hear of it as a newly added key.
                if (!BaseStorage.ContainsKey(entry.Key))
                {
                    SetBaseValue(entry.Key, entry.Value);
                }
            }
            foreach(AGameDataStringEntry entry in StartingStringData)
            {
                if (!StringCache.ContainsKey(entry.Key))
                {
                    SetBaseValue(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// Looks only at unbuffed storage; string keys never count.
        /// </summary>
        public bool HasBaseValue(string keyName)
        {
            if (BaseStorage.ContainsKey(keyName))
                return true;
            return false;
        }

        /// <summary>
        /// Booleans are stored as 1 or 0 floats. GetFloatValueAsBool treats any nonzero value as
        /// true.
        /// </summary>
        public void SetBaseValueAsBool(string keyName, bool val)
        {
            if (val)
                SetBaseValue(keyName, 1.0f);
            else
                SetBaseValue(keyName, 0.0f);
        }

        /// <summary>
        /// Writes the value and its Min cap key without clamping. The minimum only takes effect on
        /// later capped writes.
        /// </summary>
        public void SetBaseValueWithMinimum(string keyName, float val, float minVal)
        {
            SetBaseValue(keyName, val);
            SetBaseValue(keyName + AGameData.cCapMin, minVal);
        }

        /// <summary>
        /// An existing key is overwritten only when canOverride is true; otherwise a warning is
        /// logged and nothing changes. A new key is regenerated as newly added, so its listeners
        /// are called even if the computed value matches the old cache.
        /// </summary>
        public void SetBaseValue(string keyName, float val, bool canOverride = true)
        {
            if (BaseStorage.ContainsKey(keyName))
            {
                if (canOverride)
                {
                    BaseStorage[keyName] = val;
                    RegenerateKey(keyName, false);
                    return;
                }
                else
                {
                    ALogger.LogWarningFormat("SetBaseValue {0} {1}, key was already present in BaseStorage, making no change",  keyName, val);
                    return;
                }
            }
            BaseStorage.Add(keyName, val);
            RegenerateKey(keyName, true);
        }

        /// <summary>
        /// Stores val, clamps val against the current caps, and writes the clamped figure back if
        /// it differs. For example, val 120 with HealthMax 100 stores 120 and then 100, so
        /// listeners can see both writes.
        /// </summary>
        public void SetBaseValueCapped(string keyName, float val, bool canOverride = true)
        {
            SetBaseValue(keyName, val, canOverride);
            ApplyCaps(val, keyName);
        }

        /// <summary>
        /// Targets keys found in FloatCache under the prefix. Each changed write removes that
        /// prefix's cache entry, but the loop keeps iterating the list it already holds.
        /// </summary>
        public void SetBaseValueAllWithPrefix(string keyRoot, float val)
        {
            foreach (AGameDataEntry entry in FindAllWithPrefix(keyRoot))
            {
                SetBaseValue(entry.Key, val);
            }
        }

        /// <summary>
        /// Returns the new base value, not the buffed one. Base 5 with delta -2 returns 3, even if
        /// a +3 buff makes the readable value 6. When allowZeroBase is true, a missing key is
        /// created at zero and then adjusted, so it is regenerated twice. Otherwise a missing key
        /// logs a warning and returns 0 without changes.
        /// </summary>
        public float AdjustBaseValue(string keyName, float delta, bool allowZeroBase = false)
        {
            bool addNewKey = false;
            if(!BaseStorage.ContainsKey(keyName))
            {
                if (allowZeroBase)
                {
                    SetBaseValue(keyName, 0.0f);
                    addNewKey = true;
                }
                else
                {
                    ALogger.LogWarningFormat("AdjustBaseValue {0} {1}, key not already present in BaseStorage!", keyName, delta);
                    return 0.0f;
                }
            }
            float oldVal = BaseStorage[keyName];
            BaseStorage[keyName] = oldVal + delta;

            RegenerateKey(keyName, addNewKey);
            return BaseStorage[keyName];
        }

        /// <summary>
        /// Clamps newVal and writes the clamped figure as the base only if clamping moved it. The
        /// clamped value is returned either way.
        /// </summary>
        public float ApplyCaps(float newVal, string keyName)
        {
            float oldVal = newVal;
            newVal = CalcCappedValue(newVal, keyName);
            if(newVal != oldVal)
            {
                SetBaseValue(keyName, newVal);
            }
            return newVal;
        }

        /// <summary>
        /// The Max cap applies only when a Max key exists. The Min check always runs, but with
        /// float.MinValue when there is no Min key, and nothing falls below that. Caps are read
        /// from FloatCache, so buffs on HealthMax count. Example: Health 130, HealthMax 100 and
        /// HealthMin 0 give 100.
        /// </summary>
        public float CalcCappedValue(float newVal, string keyName)
        {
            string maxKeyName = keyName + "Max";
            float maxVal = 9999999.0f;
            bool hasMax = false;
            if(HasKey(maxKeyName))
            {
                maxVal = GetFloatValue(maxKeyName);
                hasMax = true;

            }

            string minKeyName = keyName + "Min";
            float minVal = float.MinValue;
            bool hasMin = true;
            if (HasKey(minKeyName))
            {
                minVal = GetFloatValue(minKeyName);
            }

            if (hasMax)
            {
                if(newVal > maxVal)
                {
                    newVal = maxVal;
                }
            }
            if (hasMin)
            {
                if (newVal < minVal)
                {
                    newVal = minVal;
                }
            }
            return newVal;
        }

        /// <summary>
        /// The clamp is applied to the base returned by AdjustBaseValue, compared against buffed
        /// caps. Example: base 95, delta 10 and HealthMax 100 store 105 and then 100.
        /// </summary>
        public float AdjustBaseValueCapped(string keyName, float delta, bool allowZeroBase = false)
        {
            float newVal = AdjustBaseValue(keyName, delta, allowZeroBase);
            newVal = ApplyCaps(newVal, keyName);
            return newVal;
        }

        /// <summary>
        /// String overload. It replaces or adds the text directly, clears the string prefix lookups
        /// the key falls under and marks the object dirty; no change listeners are called.
        /// </summary>
        public void SetBaseValue(string keyName, string val)
        {
            StringCache[keyName] = val;
            ClearStringPrefixCache(keyName);
            MarkDirty();
        }

        /// <summary>
        /// Registers with AGame on every call. CheckDirty is what later sends the change event and
        /// clears the flag.
        /// </summary>
        void MarkDirty()
        {
            IsDirty = true;
            AGame.Instance.AddDirtyGameData(this);
        }

        /// <summary>
        /// Does nothing unless marked dirty. Otherwise it sends one AEV_GameDataChange event for
        /// all changes since the last check, but only if an AEventBroadcaster is on the same
        /// GameObject.
        /// </summary>
        public void CheckDirty()
        {
            if (IsDirty)
            {
                RegenerateVisualizer();
                if (GetComponent<AEventBroadcaster>() != null)
                {
                    GetComponent<AEventBroadcaster>().SendEvent(AEventType.AEV_GameDataChange, this.gameObject);
                }
                
                IsDirty = false;
            }
        }

        /// <summary>
        /// A cached prefix is dropped when dataName starts with it, since that key would appear in
        /// its result list. Changing WoodCount drops cached Wood, W and the empty prefix but keeps
        /// Stone. A null or empty name clears the whole cache.
        /// </summary>
        public void ClearPrefixCache(string dataName)
        {
            // Add any cache entries whose 'prefix' is torn down by the changing of dataName
            if (string.IsNullOrEmpty(dataName))
            {
                PrefixLookupCache.Clear();
                return;
            }

            // Prefixes are gathered before removal because removing dictionary entries while
            // enumerating Keys throws.
            TempStringListPrefixCache.Clear();
            List<string> removeList = TempStringListPrefixCache;
            foreach (string prefix in PrefixLookupCache.Keys)
            {
                if (dataName.StartsWith(prefix))
                {
                    removeList.Add(prefix);
                }
            }
            foreach (string prefix in removeList)
            {
                PrefixLookupCache.Remove(prefix);
            }
        }

        /// <summary>
        /// Applies the same rule as ClearPrefixCache to StringPrefixLookupCache.
        /// </summary>
        public void ClearStringPrefixCache(string dataName)
        {
            // Add any cache entries whose 'prefix' is torn down by the changing of dataName
            if (string.IsNullOrEmpty(dataName))
            {
                StringPrefixLookupCache.Clear();
                return;
            }
            TempStringListPrefixCache.Clear();
            List<string> removeList = TempStringListPrefixCache;
            foreach (string prefix in StringPrefixLookupCache.Keys)
            {
                if (dataName.StartsWith(prefix))
                {
                    removeList.Add(prefix);
                }
            }
            foreach (string prefix in removeList)
            {
                StringPrefixLookupCache.Remove(prefix);
            }
        }

        /// <summary>
        /// Reads the unbuffed base. A stored 0 and a missing key both return 0, and isSet is what
        /// tells them apart.
        /// </summary>
        public float GetRawValue(string dataName, out bool isSet)
        {
            isSet = false;
            if (BaseStorage.ContainsKey(dataName))
            {
                isSet = true;
                return BaseStorage[dataName];
            }
            return 0.0f;
        }
        /// <summary>
        /// Adds the buffed values of every float key with the prefix, using the cached
        /// FindAllWithPrefix list. Wood-A 3 and Wood-B 4 under Wood- sum to 7; no matches give 0.
        /// </summary>
        public float GetFloatSum(string dataRoot)
        {
            List<AGameDataEntry> resultList = FindAllWithPrefix(dataRoot);
            if (resultList == null)
                return 0.0f;
            float valSum = 0.0f;
            foreach (AGameDataEntry entry in resultList)
            {
                valSum += entry.Value;
            }
            return valSum;
        }

        /// <summary>
        /// Returns the buffed value from FloatCache, or defaultVal when the key has never been
        /// regenerated or has been removed.
        /// </summary>
        public float GetFloatValue(string dataName, float defaultVal = 0.0f)
        {
            float deltaValue = 0.0f;
            float val;
            if (FloatCache.TryGetValue(dataName, out val))
            {
                return (val + deltaValue);
            }
            return (defaultVal + deltaValue);
        }

        /// <summary>
        /// When applySpecialNotation is set, the entity first rewrites dataName through
        /// ApplyResourceKeySpecialNotation, and the rewritten key is read instead.
        /// </summary>
        public float GetFloatValue(AEntity e, string dataName, float defaultVal = 0.0f, bool applySpecialNotation = false)
        {
            if (!applySpecialNotation)
            {
                return GetFloatValue(dataName, defaultVal);
            }
            else
            {
                string resKeyString = e.ApplyResourceKeySpecialNotation(dataName);
                return GetFloatValue(resKeyString, defaultVal);
            }
        }

        /// <summary>
        /// Floors rather than truncates: 2.7 gives 2 and -1.5 gives -2. The int default is passed
        /// through as a float.
        /// </summary>
        public int GetFloatValueAsInt(string dataName, int defaultVal = 0)
        {
            return Mathf.FloorToInt(GetFloatValue(dataName, (float)defaultVal));
        }

        /// <summary>
        /// Any nonzero value, including a negative one, counts as true; a missing key reads as 0
        /// and so as false.
        /// </summary>
        public bool GetFloatValueAsBool(string dataName)
        {
            if (GetFloatValue(dataName) == 0.0f)
                return false;
            return true;
        }

        /// <summary>
        /// Reads dataName plus the suffix, so Health and Max read HealthMax; a missing cap reads 0.
        /// </summary>
        public float GetFloatValueCap(string dataName, string capModText)
        {
            string cap_name = dataName + capModText;
            return GetFloatValue(cap_name);
        }

        /// <summary>
        /// Health 30 with HealthMax 40 gives 0.75. A missing or zero Max returns 1, so this never
        /// divides by zero.
        /// </summary>
        public float GetFloatValueFrac(string dataName)
        {
            float val = GetFloatValue(dataName);
            float cap = GetFloatValueCap(dataName, cCapMax);
            if(cap == 0.0f)
            {
                return 1.0f;
            }
            return (val / cap);
        }

        /// <summary>
        /// Collects the value of the bare name, if set, then name-0, name-1 and so on, each floored
        /// to int. The scan stops at the first missing index or after 1000. Dmg 5, Dmg-0 1, Dmg-1 2
        /// and Dmg-3 9 give [5, 1, 2], because the gap at Dmg-2 ends the scan.
        /// </summary>
        public List<int> GetMultiValInt(string dataName)
        {
            List<int> retval = new List<int>();

            float temp_float;
            if (CheckForFloatValue(dataName, out temp_float))
            {
                retval.Add(GetFloatValueAsInt(dataName));
            }

			const int cMaxValueCycle = 1000;

			for (int i = 0; i < cMaxValueCycle; i++)
            {
                string key_name = dataName + "-" + i;

                if(FloatCache.ContainsKey(key_name) == false)
                {
                    break;
                }

                int ret_val = GetFloatValueAsInt(key_name);
                retval.Add(ret_val);
            }
            return retval;
        }

        /// <summary>
        /// Float version of GetMultiValInt, with the same bare-then-numbered order and the same
        /// stop at the first gap.
        /// </summary>
        public List<float> GetMultiVal(string dataName)
        {
            List<float> retval = new List<float>();

            float temp_float;
            
            if(CheckForFloatValue(dataName, out temp_float))
            {
				// If naked key have a value add it
                retval.Add(GetFloatValue(dataName));
            }

			const int cMaxValueCycle = 1000;

			for (int i = 0; i < cMaxValueCycle; i++)
            {
                string key_name = dataName + "-" + i;

                if(FloatCache.ContainsKey(key_name) == false)
                {
                    break;
                }

                float ret_val = GetFloatValue(key_name);

                retval.Add(ret_val);
            }
            return retval;
        }

        /// <summary>
        /// Unlike the float versions, this takes every string key beginning with name-, numbered or
        /// not, with no stop at gaps. Keys come in List.Sort order, which places Loot-10 before
        /// Loot-2.
        /// </summary>
        public List<string> GetMultiValString(string dataName)
        {
            List<string> retval = new List<string>();

            string found_string;
            if(CheckForStringValue(dataName, out found_string))
            {
                retval.Add(found_string);
            }

            string string_key_name = dataName + "-";
            TempMultiValFoundKeys.Clear();
            foreach (string string_key in StringCache.Keys)
            {
                if (string_key.StartsWith(string_key_name))
                {
                    TempMultiValFoundKeys.Add(string_key);
                }
            }
            TempMultiValFoundKeys.Sort();
            foreach (string multi_val_string_key in TempMultiValFoundKeys)
            {
                string val = GetStringValue(multi_val_string_key);
                retval.Add(val);
            }

            return retval;
        }

        /// <summary>
        /// Pairs string values with float weights by position and returns one pick from
        /// AWeightedValueTable. Loot Gold, Loot-0 Gem, LootWeight 3 and LootWeight-0 1 give values
        /// [Gold, Gem] and weights [3, 1]. If either list is empty, the plain Loot string is
        /// returned, or empty if unset. Any other length mismatch logs a warning and returns empty.
        /// </summary>
        public string GetWeightedMultiValString(string dataName, Func<string, float> weightAdjustmentFunc = null)
        {
            List<string> valList = GetMultiValString(dataName);

            // Put numbered values in numeric order so they line up with the weights.
            string nakedVal;
            // Restores numeric order after the text sort in GetMultiValString. Slot i, counted
            // past the bare value, is refilled from name-(i - offset) when that key exists, so
            // Loot-10 no longer sits before Loot-2.
            int multiOffset = CheckForStringValue(dataName, out nakedVal) ? 1 : 0;
            for (int i = multiOffset; i < valList.Count; i++)
            {
                string orderedVal;
                if (CheckForStringValue(dataName + "-" + (i - multiOffset), out orderedVal))
                {
                    valList[i] = orderedVal;
                }
            }

            string weight_key_name = dataName + cWeightedMultiValSuffix;
            List<float> weightList = GetMultiVal(weight_key_name);

            if(valList.Count != weightList.Count)
            {
                if(valList.Count == 0 || weightList.Count == 0)
                {
                    return GetStringValue(dataName);
                }
                ALogger.LogWarning(string.Format("GetWeightedMultiValString {0} has mismatched weight table length!  {1} vs {2}", dataName, valList.Count, weightList.Count));
                return "";
            }

            // Each weight is multiplied by the adjustment returned for its value; weight 3 times
            // 0.5 gives 1.5, and an adjustment of 0 sets that weight to 0.
            if (weightAdjustmentFunc != null)
            {
                for (int i = 0; i < valList.Count; i++)
                {
                    float weightAdjustment = weightAdjustmentFunc(valList[i]);
                    weightList[i] = weightList[i] * weightAdjustment;
                }
            }

            AWeightedValueTable<string> weightValTable = new AWeightedValueTable<string>();
            weightValTable.Create(valList, weightList);
            return weightValTable.Pick(null);
        }

        /// <summary>
        /// A missing key returns an empty string, so an unset key and an empty value look the same
        /// here; CheckForStringValue tells them apart.
        /// </summary>
        public string GetStringValue(string dataName)
        {
            string val;
            if (StringCache.TryGetValue(dataName, out val))
            {
                return val;
            }
            return "";
        }

        /// <summary>
        /// Reports presence in FloatCache, meaning buffed values, and passes back defaultVal
        /// through floatVal when the key is absent.
        /// </summary>
        public bool CheckForFloatValue(string dataName, out float floatVal, float defaultVal = 0.0f)
        {
            if (FloatCache.ContainsKey(dataName))
            {
                floatVal = FloatCache[dataName];
                return true;
            }
            else
            {
                floatVal = defaultVal;
                return false;
            }
        }

        public bool CheckForStringValue(string dataName, out string stringVal, string defaultVal = "")
        {
            if (StringCache.ContainsKey(dataName))
            {
                stringVal = StringCache[dataName];
                return true;
            }
            else
            {
                stringVal = defaultVal;
                return false;
            }
        }

        /// <summary>
        /// Turns each manifest entry into an Add buff of its Count on a resource key. Buff IDs are
        /// colon-joined from a prefix, buffUniqueIdentifier, a source and the resource ID. The
        /// source is buffSource, or the entry's own Source when useSourceForBuffs is set. Projected
        /// buffs target cProjectedResource-ID, so they do not modify the ID key itself.
        /// </summary>
        public void CreateBuffsFromManifest(AResourceManifest m, string buffSource, string buffUniqueIdentifier, bool projectedResource, bool useSourceForBuffs = false)
        {
            // Buffs are added to the first AGameData that GetComponent finds on this GameObject.
            AGameData gameData = this.GetComponent<AGameData>();
            for(int c = 0; c < m.Contents.Count; c++)
            {
                var resourceEntry = m.Contents[c];
                string buff_id = "";
                string res_key = "";

                string use_buff_source = buffSource;

                if(useSourceForBuffs)
                {
                    use_buff_source = resourceEntry.Source;
                }

                if(projectedResource)
                {
                    buff_id = string.Format("{0}:{1}:{2}:{3}", AGame.cProjectedResourceBuff, buffUniqueIdentifier, use_buff_source, resourceEntry.ID);
                    res_key = string.Format("{0}-{1}", AGame.cProjectedResource, resourceEntry.ID);
                }
                else
                {
                    buff_id = string.Format("{0}:{1}:{2}:{3}", "BUFF", buffUniqueIdentifier, use_buff_source, resourceEntry.ID);
                    res_key = resourceEntry.ID;
                }

                gameData.AddBuff(buff_id, res_key, (float)(resourceEntry.Count), GameDataModifierType.GDMT_Add);
            }
        }

        /// <summary>
        /// Instantiate makes a copy of the asset loaded from Resources under GameData/Buffs.
        /// StrengthModifier and the turn fields are therefore set on the copy, not on the shared
        /// asset.
        /// </summary>
        public ABuff AddBuffFromResources(string buffName, float strengthModifier = 1.0f)
        {
            ABuff buffFromResources = Instantiate(Resources.Load(string.Format("GameData/Buffs/{0}", buffName), typeof(ABuff)) as ABuff);
            buffFromResources.StrengthModifier = strengthModifier;
            AddBuff(buffFromResources);
            return buffFromResources;
        }

        /// <summary>
        /// Builds a buff with ABuff.Create from the given ID, key, modifier and type, adds it, and
        /// returns it so the caller can keep it or remove it later.
        /// </summary>
        public ABuff AddBuff(string buffID, string buffKey, float buffMod, GameDataModifierType buffModType)
        {
            ABuff newBuff = ABuff.Create(buffID, buffKey, buffMod, buffModType);

            AddBuff(newBuff);

            return newBuff;
        }

        /// <summary>
        /// Turn 0 is stamped as turn 1. A positive Duration sets ExpirationTurn to the turn plus
        /// Duration, so turn 5 with Duration 3 expires on turn 8. A Duration of 0 or less keeps
        /// whatever ExpirationTurn the buff already has. OriginTurn is always overwritten, and a
        /// decaying buff starts its decay clock at it.
        /// </summary>
        public void AddBuff(ABuff b)
        {
            Buffs.Add(b);
            int currTurn = AGame.Instance.TurnCount;
            if (currTurn == 0)
                currTurn = 1; //should be using a game state to gate non-turn changes

            if (b.Duration > 0)
            {
                b.ExpirationTurn = currTurn + b.Duration;
            }

            b.OriginTurn = currTurn;

            if(b.Decay != 0.0f)
            {
                b.LastAppliedDecayTurn = b.OriginTurn;
            }

            // Registers the buff under each effect key and regenerates each distinct key once,
            // without change notifications.
            List<string> keysNeedingRegenerate = new List<string>();
            foreach (BuffEffectEntry entry in b.Effects)
            {
                AddBuffReference(entry.Key, b);
                if (!keysNeedingRegenerate.Contains(entry.Key))
                    keysNeedingRegenerate.Add(entry.Key);
            }
            RegenerateFromKeyList(keysNeedingRegenerate);

            // A buff on HealthMax re-clamps Health's base; a -20 buff taking HealthMax from 100 to
            // 80 cuts a base of 95 to 80.
            foreach(string key_name in keysNeedingRegenerate)
            {
                //by applying buff the max might have changed so we need to reapply the caps
                if(key_name.EndsWith(cCapMax))
                {
                    string trim_name = key_name.Remove(key_name.Length - cCapMax.Length, cCapMax.Length);

                    AdjustBaseValueCapped(trim_name, 0.0f, true);
                }
            }
            MarkDirty();
        }

        /// <summary>
        /// Creates the key's bucket on first use.
        /// </summary>
        private void AddBuffReference(string key, ABuff b)
        {
            if (!BuffStorage.ContainsKey(key))
            {
                BuffStorage.Add(key, new List<ABuff>());
            }
            BuffStorage[key].Add(b);
        }

        /// <summary>
        /// Looks the buff up by exact ID; it returns false and changes nothing when no buff has
        /// that ID.
        /// </summary>
        public bool RemoveBuff(string buffID, bool regenerateKeys)
        {
            ABuff existing_buff = FindExistingBuff(buffID);
            if (existing_buff)
            {
                RemoveBuff(existing_buff, regenerateKeys);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unregisters the buff from each effect key's bucket and from Buffs, logging when the two
        /// are out of step. With regenerateKeys false, FloatCache still holds the buffed values
        /// until the caller regenerates, as UpdateBuffs does.
        /// </summary>
        public void RemoveBuff(ABuff b, bool regenerateKeys)
        {
            TempStringListRemoveBuff.Clear();
            List<string> keysNeedingRegenerate = TempStringListRemoveBuff;
            foreach (BuffEffectEntry entry in b.Effects)
            {
                keysNeedingRegenerate.Add(entry.Key);
                if (BuffStorage.ContainsKey(entry.Key))
                {
                    List<ABuff> bucketList = BuffStorage[entry.Key];
                    if (!bucketList.Contains(b))
                    {
                        ALogger.LogWarningFormat("Buff {0} key={1} was not found in BuffStorage key bucket!",b.DisplayName, entry.Key);
                    }
                    bucketList.Remove(b);
                }
                else
                {
                    ALogger.LogWarningFormat("Buff effect {0} was not found in BuffStorage!",b.DisplayName, entry.Key);
                }
            }
            Buffs.Remove(b);
            if (regenerateKeys)
            {
                // Rebuilds the affected keys with change notifications, then re-clamps the base of
                // any key whose Max cap lost the buff. The loop runs over a copy of the shared
                // static list, so nested calls cannot change it mid-loop.
                RegenerateFromKeyList(keysNeedingRegenerate, false, true);

                //removing a buff might have changed the max so we need to reapply the caps
                foreach(string key_name in new List<string>(keysNeedingRegenerate))
                {
                    if(key_name.EndsWith(cCapMax))
                    {
                        AdjustBaseValueCapped(key_name.Remove(key_name.Length - cCapMax.Length, cCapMax.Length), 0.0f, true);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every buff with an effect on statKey, optionally only those whose ID begins with
        /// buffRoot. Matches are collected first because RemoveBuff edits Buffs, and each removal
        /// regenerates its keys immediately.
        /// </summary>
        public void RemoveBuffsForKey(string statKey, string buffRoot = "")
        {
            TempBuffList.Clear();
            List<ABuff> removeList = TempBuffList;
            foreach(ABuff buff in Buffs)
            {
                foreach(BuffEffectEntry be in buff.Effects)
                {
                    if(be.Key == statKey)
                    {
                        if(string.IsNullOrEmpty(buffRoot) || buff.ID.StartsWith(buffRoot))
                        {
                            removeList.Add(buff);
                        }
                    }
                }
            }

            foreach(ABuff removeBuff in removeList)
            {
                RemoveBuff(removeBuff, true);
            }
        }

        /// <summary>
        /// Removes buffs whose ID begins with buffRoot, or all buffs when buffRoot is null or
        /// empty. Each removal regenerates and re-caps its keys with notifications.
        /// </summary>
        public void RemoveBuffs(string buffRoot)
        {
            List<ABuff> removeList = new List<ABuff>();
            bool removeAll = false;
            if(string.IsNullOrEmpty(buffRoot))
            {
                removeAll = true;
            }
            foreach (ABuff buff in Buffs)
            {
                if (removeAll || buff.ID.StartsWith(buffRoot))
                {
                    removeList.Add(buff);
                    continue;
                }
            }

            foreach (ABuff removeBuff in removeList)
            {
                RemoveBuff(removeBuff, true);
            }
        }

        /// <summary>
        /// Regenerates each distinct key touched by the buff's effects.
        /// </summary>
        private void RegenerateFromKeyList(ABuff b, bool newlyAdded = false, bool sendChangeNotifications = false)
        {
            TempStringListRegenKeys.Clear();
            List<string> keysNeedingRegenerate = TempStringListRegenKeys;
            foreach (BuffEffectEntry entry in b.Effects)
            {
                if (!keysNeedingRegenerate.Contains(entry.Key))
                    keysNeedingRegenerate.Add(entry.Key);
            }

            RegenerateFromKeyList(keysNeedingRegenerate, newlyAdded, sendChangeNotifications);
        }

        /// <summary>
        /// Rebuilds each key and gathers key and delta pairs in the shared static lists. The pairs
        /// are sent through ACardEffects only after every key is rebuilt, so a notified handler
        /// reads a fully updated table. Nothing is queued unless sendChangeNotifications is set.
        /// </summary>
        private void RegenerateFromKeyList(List<string> keysToRegenerate, bool newlyAdded = false, bool sendChangeNotifications = false)
        {
            TempListNotificationKeys.Clear();
            TempListNotificationDeltas.Clear();
            foreach (string key in keysToRegenerate)
            {
                RegenerateKey(key, newlyAdded, sendChangeNotifications, TempListNotificationKeys, TempListNotificationDeltas);
            }

            if (TempListNotificationDeltas.Count != TempListNotificationKeys.Count)
            {
                ALogger.LogWarning(string.Format("Notification data mismatch, keys {0} vs deltas {1}",
                    TempListNotificationKeys.Count, TempListNotificationDeltas.Count));
                return;
            }
            for (int i = 0; i < TempListNotificationKeys.Count; i++)
            {
                string key = TempListNotificationKeys[i];
                float delta = TempListNotificationDeltas[i];
                ACardEffects.SendGameDataChangeNotifications(this.gameObject, key, delta);
            }
        }

        /// <summary>
        /// Recomputes one key from its base and its BuffStorage bucket. The order is FirstSet,
        /// BaseMultiply, Add, Multiply, then each buff's nonzero StrengthModifier multiplied into
        /// the running value, then FinalSet. Base 10 with BaseMultiply 2, Add 5, Multiply 1.5 and
        /// strengths of 1 steps through 10, 20, 25 and 37.5. A key with no base is given a base of
        /// 0 first.
        /// </summary>
        private void RegenerateKey(string keyName, bool newlyAdded, bool sendChangeNotifications = false, List<string> notificationKeys = null, List<float> notificationDeltas = null)
        {
            List<ABuff> buffList = null;
            if (BuffStorage.ContainsKey(keyName))
            {
                buffList = BuffStorage[keyName];
            }

            float startingValue = 0.0f;
            if (BaseStorage.ContainsKey(keyName))
            {
                startingValue = BaseStorage[keyName];
            }
            else
            {
                // SetBaseValue adds the zero base and regenerates this key as newly added. This
                // call then continues with a base of 0.
                SetBaseValue(keyName, 0.0f);
            }
            float currentValue = startingValue;

            if (buffList != null)
            {
                startingValue = ApplyBuffsByModifier(startingValue, GameDataModifierType.GDMT_FirstSet, buffList, keyName);
                startingValue = ApplyBuffsByModifier(startingValue, GameDataModifierType.GDMT_BaseMultiply, buffList, keyName);
                startingValue = ApplyBuffsByModifier(startingValue, GameDataModifierType.GDMT_Add, buffList, keyName);
                startingValue = ApplyBuffsByModifier(startingValue, GameDataModifierType.GDMT_Multiply, buffList, keyName);

                foreach(ABuff buff in buffList)
                {
                    if (buff.StrengthModifier != 0.0f)
                    {
                        startingValue = startingValue * buff.StrengthModifier;
                    }
                }

                startingValue = ApplyBuffsByModifier(startingValue, GameDataModifierType.GDMT_FinalSet, buffList, keyName);
            }

            //replace the key with the new value
            float prevCached;
            // TryGetValue leaves prevCached at 0 for a first-time key. In that case the old value
            // handed to listeners is the base, and notification happens if the result is nonzero
            // or newlyAdded is set.
            if (FloatCache.TryGetValue(keyName, out prevCached))
                currentValue = prevCached;

            FloatCache[keyName] = startingValue;


            //send change notification to anyone listening to this value
            if ((startingValue != prevCached) || newlyAdded)
            {
                // Only a changed or new key clears prefix lookups, calls listeners and queues a
                // notification. The queued delta is new minus old, so 25 after 20 queues +5.
                ClearPrefixCache(keyName);
                if (gameObject != null && ChangeDelegates.ContainsKey(keyName))
                {
                    foreach(GameDataValueChangeDelegate del in ChangeDelegates[keyName])
                    {
                        del(keyName, currentValue, startingValue);
                    }
                }
                if (sendChangeNotifications && notificationDeltas != null && notificationKeys != null)
                {
                    float delta = startingValue - currentValue;
                    notificationKeys.Add(keyName);
                    notificationDeltas.Add(delta);
                }
            }
            // Every regeneration marks the object dirty, even when nothing changed.
            MarkDirty();
        }

        /// <summary>
        /// Warns and returns 0 for a missing key.
        /// </summary>
        private float GetBaseValue(string keyName)
        {
            if (BaseStorage.ContainsKey(keyName))
            {
                return BaseStorage[keyName];
            }
            ALogger.LogWarningFormat("GetBaseValue called for {0} which has no base value", keyName);
            return 0.0f;
        }

        /// <summary>
        /// Applies, in bucket order, every effect of every buff in the bucket whose key and
        /// modifier type both match; effects aimed at other keys are ignored. Several Add effects
        /// stack, so +5 and +3 add 8, and several Multiply effects compound.
        /// </summary>
        private float ApplyBuffsByModifier(float inValue, GameDataModifierType modType, List<ABuff> buffList, string keyName)
        {
            float outVal = inValue;
            int precisionDigits = 2;
            foreach(ABuff buff in buffList)
            {
                foreach(BuffEffectEntry entry in buff.Effects)
                {
                    if (entry.Key.CompareTo(keyName) == 0)
                    {
                        if (entry.ModifierType == modType)
                        {
                            outVal = ApplyModifierTypeToValue(outVal, entry.Modifier, modType, keyName, precisionDigits);
                        }
                    }
                }
            }
            return outVal;
        }

        /// <summary>
        /// FirstSet and FinalSet replace the value. BaseMultiply and Multiply both multiply and
        /// differ only in when RegenerateKey runs them. Each result is rounded to two decimals
        /// using Math.Round's default to-even midpoint rule, so 2.3456 becomes 2.35. An unknown
        /// type logs a warning and yields 0.
        /// </summary>
        private float ApplyModifierTypeToValue(float inValue, float modifier, GameDataModifierType modType, string keyName, int precisionDigits)
        {
            float outVal = 0.0f;
            switch (modType)
            {
                case GameDataModifierType.GDMT_FirstSet:
                    outVal = modifier;
                    break;
                case GameDataModifierType.GDMT_FinalSet:
                    outVal = modifier;
                    break;
                case GameDataModifierType.GDMT_None:
                    outVal = inValue;
                    break;
                case GameDataModifierType.GDMT_Add:
                    outVal = inValue + modifier;
                    break;
                case GameDataModifierType.GDMT_BaseMultiply:
                    outVal = inValue * modifier;
                    break;
                case GameDataModifierType.GDMT_Multiply:
                    outVal = inValue * modifier;
                    break;
                default:
                    ALogger.LogWarningFormat("Unknown modType in ApplyModifierTypeToValue {0} {1}", keyName, modType.ToString());
                    break;
            }
            if(precisionDigits >= 0)
            {
                outVal = (float)System.Math.Round(outVal, precisionDigits);
            }
            return outVal;
        }

        /// <summary>
        /// Removes only the first entry with the key; runtime values already applied are not
        /// touched.
        /// </summary>
        public void RemoveStartingData(string removeKey)
        {
            for (int i = 0; i < StartingData.Count; i++)
            {
                if (StartingData[i].Key == removeKey)
                {
                    StartingData.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// String counterpart of RemoveStartingData; only the first match is removed.
        /// </summary>
        public void RemoveStartingStringData(string removeKey)
        {
            for(int i = 0; i < StartingStringData.Count; i++)
            {
                if (StartingStringData[i].Key == removeKey)
                {
                    StartingStringData.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Adds a new starting entry; an existing one changes only when overrideValue is true.
        /// Edits take effect only if CreateStartingData has not yet run.
        /// </summary>
        public void AddStartingData(string keyName, float val, bool overrideValue)
        {
            if (HasStartingData(keyName))
            {
                if (overrideValue)
                {
                    ModifyStartingData(keyName, val);
                }
                return;
            }
            AGameDataEntry newEntry = new AGameDataEntry();
            newEntry.Key = keyName;
            newEntry.Value = val;
            StartingData.Add(newEntry);
        }

        public bool HasStartingData(string keyName)
        {
            for (int i = 0; i < StartingData.Count; i++)
            {
                if (StartingData[i].Key.CompareTo(keyName) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public void ModifyStartingData(string keyName, float val)
        {
            for (int i = 0; i < StartingData.Count; i++)
            {
                if (StartingData[i].Key.CompareTo(keyName) == 0)
                {
                    StartingData[i].Value = val;
                    return;
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring search over string and float keys; a name used in both stores
        /// appears twice. For example, wood matches WoodCount and DriftwoodMax.
        /// </summary>
        public List<string> FindKeys(string keySearch)
        {
            List<string> retKeys = new List<string>();

            string keyToSearchLower = keySearch.ToLower(CultureInfo.InvariantCulture);

            foreach (string key in StringCache.Keys)
            {
                if(key.ToLower(CultureInfo.InvariantCulture).Contains(keyToSearchLower))
                {
                    retKeys.Add(key);
                }
            }
            foreach (string key in FloatCache.Keys)
            {
                if (key.ToLower(CultureInfo.InvariantCulture).Contains(keyToSearchLower))
                {
                    retKeys.Add(key);
                }
            }

            return retKeys;
        }

        /// <summary>
        /// Looks at StringCache and FloatCache, not BaseStorage. An exact match is tried first;
        /// with matchCase false, a full case-insensitive scan follows, so HEALTH finds Health.
        /// </summary>
        public bool HasKey(string keyName, bool matchCase = true)
        {
            if (StringCache.ContainsKey(keyName))
                return true;
            if (FloatCache.ContainsKey(keyName))
                return true;
            
            if(!matchCase)
            {
                string keyToSearchLower = keyName.ToLower(CultureInfo.InvariantCulture);

                foreach (string key in StringCache.Keys)
                {
                    if (key.ToLower(CultureInfo.InvariantCulture) == keyToSearchLower)
                    {
                        return true;
                    }
                }
                foreach (string key in FloatCache.Keys)
                {
                    if (key.ToLower(CultureInfo.InvariantCulture) == keyToSearchLower)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uncached scan of FloatCache for keys containing searchKey. With allowNullReturn, no
        /// match returns null instead of an empty list.
        /// </summary>
        public List<AGameDataEntry> FindAllWithSubstring(string searchKey, bool allowNullReturn = false)
        {
            List<AGameDataEntry> resultList = null;
            if(!allowNullReturn)
            {
                resultList = new List<AGameDataEntry>();
            }
            foreach (string key in FloatCache.Keys)
            {
                if (key.Contains(searchKey))
                {
                    AGameDataEntry entry = new AGameDataEntry();
                    entry.Key = key;
                    entry.Value = FloatCache[key];
                    if (resultList == null)
                        resultList = new List<AGameDataEntry>();

                    resultList.Add(entry);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Returns the list stored in PrefixLookupCache itself, so a caller that edits it changes
        /// later results for that prefix until the entry is invalidated. Entry values are snapshots
        /// of FloatCache taken at lookup time. A cached null is swapped for a fresh empty list when
        /// the caller did not allow null.
        /// </summary>
        public List<AGameDataEntry> FindAllWithPrefix(string prefix, bool allowNullReturn = false)
        {
            List<AGameDataEntry> cachedEntry;
            if (PrefixLookupCache.TryGetValue(prefix, out cachedEntry))
            {
                if(cachedEntry == null && !allowNullReturn)
                {
                    return new List<AGameDataEntry>();
                }
                return cachedEntry;
            }

            List<AGameDataEntry> resultList = null;
            if (!allowNullReturn)
            {
                resultList = new List<AGameDataEntry>();
            }
            FindAllWithPrefix(ref resultList, prefix);

            PrefixLookupCache.Add(prefix, resultList);
            return resultList;
        }

        /// <summary>
        /// Refills results with the FloatCache keys that start with prefix; a null list stays null
        /// when nothing matches.
        /// </summary>
        public void FindAllWithPrefix(ref List<AGameDataEntry> results, string prefix)
        {
            if (results != null)
            {
                results.Clear();
            }
            foreach (string key in FloatCache.Keys)
            {
                if (key.StartsWith(prefix))
                {
                    AGameDataEntry entry = new AGameDataEntry();
                    entry.Key = key;
                    entry.Value = FloatCache[key];
                    if (results == null)
                        results = new List<AGameDataEntry>();

                    results.Add(entry);
                }
            }
        }

        /// <summary>
        /// A one-argument call binds to this overload, because C# prefers a candidate with no
        /// omitted optional parameters. FindAllStringsWithPrefix(prefix) therefore scans
        /// StringCache every time and caches nothing.
        /// </summary>
        public List<AGameDataStringEntry> FindAllStringsWithPrefix(string prefix)
        {
            List<AGameDataStringEntry> resultList;
            resultList = new List<AGameDataStringEntry>();
            FindAllStringsWithPrefixSlow(resultList, prefix);
            return resultList;
        }

        /// <summary>
        /// Cached string version, reached by two-argument calls and by the list overload below.
        /// </summary>
        public List<AGameDataStringEntry> FindAllStringsWithPrefix(string prefix, bool allowNullReturn = false)
        {
            List<AGameDataStringEntry> cachedEntry;
            if (StringPrefixLookupCache.TryGetValue(prefix, out cachedEntry))
            {
                if (cachedEntry == null && !allowNullReturn)
                {
                    return new List<AGameDataStringEntry>();
                }
                return cachedEntry;
            }

            List<AGameDataStringEntry> resultList = null;
            if (!allowNullReturn)
            {
                resultList = new List<AGameDataStringEntry>();
            }
            resultList = FindAllStringsWithPrefixSlow(resultList, prefix);

            StringPrefixLookupCache.Add(prefix, resultList);
            return resultList;
        }

        /// <summary>
        /// Only clears results; the list returned is the cached one for prefix, not results.
        /// </summary>
        public List<AGameDataStringEntry> FindAllStringsWithPrefix(List<AGameDataStringEntry> results, string prefix)
        {
            results.Clear();
            return FindAllStringsWithPrefix(prefix, false);
        }

        /// <summary>
        /// Scans StringCache and returns the list it filled, which is a new list when results was
        /// null and something matched.
        /// </summary>
        public List<AGameDataStringEntry> FindAllStringsWithPrefixSlow(List<AGameDataStringEntry> results, string prefix)
        {
            if (results != null)
            {
                results.Clear();
            }
            foreach (string key in StringCache.Keys)
            {
                if (key.StartsWith(prefix))
                {
                    AGameDataStringEntry entry = new AGameDataStringEntry();
                    entry.Key = key;
                    entry.Value = StringCache[key];
                    if (results == null)
                        results = new List<AGameDataStringEntry>();

                    results.Add(entry);
                }
            }
            return results;
        }

        /// <summary>
        /// Listeners are appended without a duplicate check and no removal is offered here, so a
        /// delegate added twice is called twice per change.
        /// </summary>
        public void AddChangeListener(string keyName, GameDataValueChangeDelegate listenerDelegate)
        {
            if (!ChangeDelegates.ContainsKey(keyName))
            {
                ChangeDelegates[keyName] = new List<GameDataValueChangeDelegate>();
            }
            ChangeDelegates[keyName].Add(listenerDelegate);
        }

        /// <summary>
        /// Lists float keys under the prefix with the prefix removed, all on one line. For prefix
        /// Cost-, the key Cost-Wood with value 3 adds three spaces followed by Wood 3.
        /// </summary>
        public string GetToolTipTextFromPrefix(string usePrefix)
        {

            StringBuilder textBuilder = new StringBuilder();
            foreach (string key in FloatCache.Keys)
            {
                if (key.StartsWith(usePrefix))
                {
                    string trunGresourceId = key.Remove(0, usePrefix.Length);
                    textBuilder.AppendFormat("   {0} {1}", trunGresourceId, GetFloatValue(key));
                }
            }
            return textBuilder.ToString();
        }

        /// <summary>
        /// Returns the first buff whose ID equals buffID; a null or empty ID logs a warning and
        /// returns null.
        /// </summary>
        public ABuff FindExistingBuff(string buffID)
        {
            if (string.IsNullOrEmpty(buffID))
            {
                ALogger.LogWarningFormat("Cannot FindExistingBuff on invalid buffID");
                return null;
            }
            foreach (ABuff buffEntry in Buffs)
            {
                if (!string.IsNullOrEmpty(buffEntry.ID) && string.Compare(buffEntry.ID, buffID) == 0)
                {
                    return buffEntry;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the live list; changing it directly bypasses BuffStorage and regeneration.
        /// </summary>
        public List<ABuff> GetAllBuffs()
        {
            return Buffs;
        }

        public List<ABuff> FindBuffs(string fromRoot)
        {
            List<ABuff> foundBuffs = new List<ABuff>();
            FindBuffs(fromRoot, foundBuffs);
            return foundBuffs;
        }

        /// <summary>
        /// Clears foundBuffs and fills it with the buffs whose ID begins with fromRoot.
        /// </summary>
        public List<ABuff> FindBuffs(string fromRoot, List<ABuff> foundBuffs)
        {
            foundBuffs.Clear();
            foreach(ABuff buff in Buffs)
            {
                if(buff.ID.StartsWith(fromRoot))
                {
                    foundBuffs.Add(buff);
                }
            }
            return foundBuffs;
        }

        public List<ABuff> FindBuffsForKey(string forDataKey)
        {
            List<ABuff> foundBuffs = new List<ABuff>();
            FindBuffsForKey(forDataKey, foundBuffs);
            return foundBuffs;
        }

        /// <summary>
        /// A buff is added once per effect aimed at the key, so it can appear more than once.
        /// </summary>
        public void FindBuffsForKey(string forDataKey, List<ABuff> retval)
        {
            retval.Clear();
            foreach (ABuff buff in Buffs)
            {
                foreach(BuffEffectEntry entry in buff.Effects)
                {
                    if(entry.Key == forDataKey)
                    {
                        retval.Add(buff);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the new Duration and, when duration is 0 or more, sets ExpirationTurn to the
        /// current turn plus duration minus one, so turn 5 with duration 3 gives 7. A negative
        /// duration leaves the expiry as it was. No keys are regenerated.
        /// </summary>
        public ABuff RefreshBuffDuration(string buffID, int duration)
        {
            ABuff existing_buff = FindExistingBuff(buffID);
            if (existing_buff == null)
            {
                ALogger.LogWarningFormat("Could not refresh invalid buff ID {0}", buffID);
                return null;
            }
            existing_buff.Duration = duration;
            if (duration >= 0)
            {
                int currTurn = AGame.Instance.TurnCount;
                existing_buff.ExpirationTurn = currTurn + (duration - 1);
            }
            return existing_buff;
        }

        /// <summary>
        /// For an existing buff, refreshes the duration, rewrites the first effect's key, type and
        /// modifier, and regenerates that key. decayVal and displayName are used only when a new
        /// single-effect buff is created.
        /// </summary>
        public void CreateOrRefreshBuff(string buffID, string displayName, int duration, string gameDataKey, GameDataModifierType gdmt, float modVal, float decayVal)
        {
            ABuff existing_buff = FindExistingBuff(buffID);
            if (existing_buff != null)
            {
                RefreshBuffDuration(buffID, duration);

                existing_buff.Effects[0].Key = gameDataKey;
                existing_buff.Effects[0].ModifierType = gdmt;
                existing_buff.Effects[0].Modifier = modVal;

                RegenerateFromKeyList(existing_buff);

                return;
            }


            ABuff newBuff = ScriptableObject.CreateInstance(typeof(ABuff)) as ABuff;
            newBuff.ID = buffID;
            newBuff.DisplayName = displayName;
            newBuff.Duration = duration;
            newBuff.Decay = decayVal;
            newBuff.Effects = new BuffEffectEntry[1];
            newBuff.Effects[0] = new BuffEffectEntry();
            newBuff.Effects[0].Key = gameDataKey;
            newBuff.Effects[0].ModifierType = gdmt;
            newBuff.Effects[0].Modifier = modVal;
            AddBuff(newBuff);
        }

        /// <summary>
        /// Adds each set entry to its existing base and clamps the result to the key's caps.
        /// </summary>
        public void ApplyToBase(AResourceSet resSet)
        {
            foreach(AResourceSetEntry res in resSet.Entries)
            {
                AdjustBaseValueCapped(res.Key, res.Val);
            }
        }

        /// <summary>
        /// Parses a colon-separated float string, so 1.5:2:3 gives [1.5, 2, 3]; an unset key gives
        /// an empty list.
        /// </summary>
        public List<float> GetFloatList(string gdKey, bool allowSilentFailure = false)
        {
            string rawText = GetStringValue(gdKey);

            List<float> retval = new List<float>();
            GetFloatListHelper(rawText, retval, allowSilentFailure);

            return retval;
        }

        /// <summary>
        /// Accepts whole numbers only. A piece that fails int.TryParse is logged and skipped while
        /// parsing continues, so 2:3.5:4 gives [2, 4].
        /// </summary>
        public List<int> GetFloatListAsIntList(string gdKey)
        {
            string rawText = GetStringValue(gdKey);

            List<string> splits = AGame.Split(rawText, ':');

            List<int> retval = new List<int>();
            foreach (string str in splits)
            {
                int parsedInt = 0;
                if (int.TryParse(str, out parsedInt))
                {
                    retval.Add(parsedInt);
                }
                else
                {
                    ALogger.LogWarningFormat("AGameData.GetFloatListAsIntList found unparseable float-text {0} in {1}", str, rawText);
                }
            }
            return retval;
        }

        /// <summary>
        /// Writes the values in invariant culture joined by colons, so [1.5, 2] becomes 1.5:2,
        /// which GetFloatList reads back.
        /// </summary>
        public void SetFloatListValue(string gdKey, List<float> vals)
        {
            StringBuilder builder = new StringBuilder();
            bool is_first = true;
            foreach(float val in vals)
            {
                if(!is_first)
                {
                    builder.Append(":");
                }
                is_first = false;
                builder.Append(val.ToString(CultureInfo.InvariantCulture));
            }
            SetBaseValue(gdKey, builder.ToString());
        }

        public void RemoveBaseValue(AGameDataEntry removeEntry, bool regenerateKeys = true)
        {
            RemoveBaseValue(removeEntry.Key, regenerateKeys);
        }

        public void RemoveBaseValue(string keyToRemove, bool regenerateKeys = true)
        {
            List<string> keys = new List<string>();
            keys.Add(keyToRemove);
            RemoveBaseValues(keys, regenerateKeys);
        }

        /// <summary>
        /// Matching base keys are collected before removal, since BaseStorage cannot change while
        /// its Keys are enumerated.
        /// </summary>
        public void RemoveBaseValues(string baseValueRootKey, bool regenerateKeys = true)
        {
            List<string> keyList = new List<string>();
            foreach (string key in BaseStorage.Keys)
            {
                if (key.StartsWith(baseValueRootKey))
                {
                    keyList.Add(key);
                }
            }

            RemoveBaseValues(keyList, regenerateKeys);
        }

        /// <summary>
        /// With regenerateKeys, the keys go through RegenerateFromKeyList as newly added, so their
        /// listeners are called. Without it, FloatCache entries and matching prefix lookups are
        /// dropped directly and no listener runs.
        /// </summary>
        public void RemoveBaseValues(List<string> keyList, bool regenerateKeys = true)
        {
            foreach (string key in keyList)
            {
                BaseStorage.Remove(key);
            }
            if (regenerateKeys)
            {
                RegenerateFromKeyList(keyList, true, false);
            }
            else
            {
                // Will be caused in RegenerateFromKeyList instead
                foreach(string key in keyList)
                {
                    FloatCache.Remove(key);
                    ClearPrefixCache(key);
                }
            }
            MarkDirty();
        }

        /// <summary>
        /// Also clears the string prefix lookups the key falls under.
        /// </summary>
        public void RemoveStringValue(string removeKey)
        {
            StringCache.Remove(removeKey);
            ClearStringPrefixCache(removeKey);
            MarkDirty();
        }

        /// <summary>
        /// The root itself is cleared at the end as well, so cached prefixes that the root starts
        /// with are dropped even when no key matched.
        /// </summary>
        public void RemoveStringValues(string removeKeyRoot)
        {
            List<string> keyList = new List<string>();
            foreach(string key in StringCache.Keys)
            {
                if(key.StartsWith(removeKeyRoot))
                {
                    keyList.Add(key);
                }
            }
            foreach(string key in keyList)
            {
                StringCache.Remove(key);
                ClearStringPrefixCache(key);
            }

            ClearStringPrefixCache(removeKeyRoot);

            MarkDirty();
        }

        /// <summary>
        /// Fills foundValues from the cached prefix lookup, optionally with the root cut off, so
        /// Res-Wood under Res- becomes Wood. Returns the number of entries.
        /// </summary>
        public int GetValues(Dictionary<string, float> foundValues, string rootKey, bool removeRoot = false)
        {
            foundValues.Clear();
            List<AGameDataEntry> consData = FindAllWithPrefix(rootKey);
            foreach (AGameDataEntry data in consData)
            {
                if (removeRoot)
                {
                    foundValues.Add(data.Key.Substring(rootKey.Length), data.Value);
                }
                else
                {
                    foundValues.Add(data.Key, data.Value);
                }
            }
            return foundValues.Keys.Count;
        }

        public int GetStringValues(Dictionary<string, string> foundValues, string rootKey, bool removeRoot = false)
        {
            // Naughty use of a static here because it is such a hot path
            // and any memory alloc causes the GC to stutter
            foundValues.Clear();
            // The static list is only cleared by this call; the loop reads the cached list that
            // the call returns.
            List<AGameDataStringEntry> strData = FindAllStringsWithPrefix(TempGameDataStrings, rootKey);
            foreach (AGameDataStringEntry data in strData)
            {
                if (removeRoot)
                {
                    foundValues.Add(data.Key.Substring(rootKey.Length), data.Value);
                }
                else
                {
                    foundValues.Add(data.Key, data.Value);
                }
            }
            return foundValues.Keys.Count;
        }

        /// <summary>
        /// Only RCT_Produced entries change data: each adds its Count to its base, creating the key
        /// at zero if needed, with no cap clamping.
        /// </summary>
        public void ApplyManifest(AResourceManifest m)
        {
            foreach(AResourceEntry entry in m.Contents)
            {
                if(entry.ConvType == ResourceConversionType.RCT_Produced)
                {
                    AdjustBaseValue(entry.ID, entry.Count, true);
                }
            }
        }

        public bool CanSerializeKey(string checkKey)
        {
            if (checkKey.StartsWith(cKeyPrefixNonSerialized))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes "key:int.frac" using floor(val*100). Example: 3.456 becomes "3.45", -1.5 "-1.50".
        /// </summary>
        public void ExtractFloatData(List<string> retval, bool sanitizeKeys)
        {
            List<string> keys = new List<string>();
            keys.AddRange(FloatCache.Keys);
            // Keys are sorted, so output comes in key order; values are the buffed ones from
            // FloatCache.
            keys.Sort();
            foreach (string key in keys)
            {
                if(sanitizeKeys)
                {
                    if (!CanSerializeKey(key))
                        continue;
                }
                float val = FloatCache[key];
                // The sign comes from imval100 because decpoint is 0 for values between -1 and 0.
                // For -0.25, imval100 is -25, so 0 and 25 print as -0.25.
                int imval100 = Mathf.FloorToInt(val * 100f);
                int decpoint = imval100 / 100;
                int valpoint = imval100 % 100;
                int decpoint2 = Mathf.FloorToInt(val);
                
                string pair = key + ":" + (imval100 < 0 ? "-" : "") + Math.Abs(decpoint) + "." + Math.Abs(valpoint).ToString("00");
                retval.Add(pair);
            }
        }

        /// <summary>
        /// Writes key:value pairs in sorted key order; sanitizeValues turns each | into ?.
        /// </summary>
        public void ExtractStringData(List<string> retval, bool sanitizeKeys, bool sanitizeValues)
        {
            List<string> keys = new List<string>();
            keys.AddRange(StringCache.Keys);
            keys.Sort();
            foreach (string key in keys)
            {
                if (sanitizeKeys)
                {
                    if (!CanSerializeKey(key))
                        continue;
                }
                string value = StringCache[key];
                if (sanitizeValues)
                {
                    value = value.Replace('|', '?');
                }
                string pair = key + ":" + value;
                retval.Add(pair);
            }
        }

        /// <summary>
        /// Copies through a captured state, so the source's NS_ keys are left behind and buffs are
        /// rebuilt as new instances.
        /// </summary>
        public void CopyFrom(AGameData otherComp)
        {
            AGameDataState state = new AGameDataState();
            otherComp.CaptureState(state);
            ApplyState(state);
        }

        /// <summary>
        /// Saves base values rather than buffed ones, plus each buff with deep-copied effects, so
        /// restoring does not count a buff twice. NS_ keys are skipped for floats and strings,
        /// while every buff is saved.
        /// </summary>
        public void CaptureState(AGameDataState st)
        {
            bool sanitizeKeys = true;
            foreach (string key in BaseStorage.Keys)
            {
                if (sanitizeKeys && !CanSerializeKey(key))
                    continue;
                AGameDataEntry fEntry = new AGameDataEntry();
                fEntry.Key = key;
                fEntry.Value = BaseStorage[key];
                st.FloatState.Add(fEntry);
            }
            foreach (string key in StringCache.Keys)
            {
                if (sanitizeKeys && !CanSerializeKey(key))
                    continue;
                AGameDataStringEntry fEntry = new AGameDataStringEntry();
                fEntry.Key = key;
                fEntry.Value = StringCache[key];
                st.StringState.Add(fEntry);
            }

            foreach (ABuff buff in Buffs)
            {
                ABuffState bS = new ABuffState();
                bS.DisplayName = buff.DisplayName;
                bS.IconName = buff.IconName;
                bS.ID = buff.ID;
                bS.StrengthModifier = buff.StrengthModifier;
                bS.Duration = buff.Duration;
                bS.Decay = buff.Decay;
                bS.DecayLimit = buff.DecayLimit;
                bS.ExpirationTurn = buff.ExpirationTurn;
                bS.OriginTurn= buff.OriginTurn;
                bS.LastAppliedDecayTurn = buff.LastAppliedDecayTurn;

                foreach (BuffEffectEntry beE in buff.Effects)
                {
                    BuffEffectEntry nBeE = new BuffEffectEntry();
                    nBeE.Key = beE.Key;
                    nBeE.Modifier = beE.Modifier;
                    nBeE.ModifierType = beE.ModifierType;
                    nBeE.DisplayAsPercentage = beE.DisplayAsPercentage;
                    bS.Effects.Add(nBeE);
                }

                st.Buffs.Add(bS);
            }
        }

        /// <summary>
        /// Replaces all data with the state's data. Bases are restored and regenerated before any
        /// buff exists, then strings are restored, then buffs. Each buff is rebuilt with Duration 0
        /// so AddBuff keeps its saved ExpirationTurn. AddBuff still stamps OriginTurn with the
        /// current turn and resets the decay turn of decaying buffs. Effects reuse the state's own
        /// entry objects, and ChangeDelegates are kept.
        /// </summary>
        public void ApplyState(AGameDataState st)
        {
            FloatCache.Clear();
            StringCache.Clear();
            BaseStorage.Clear();
            BuffStorage.Clear();

            foreach (AGameDataEntry fDE in st.FloatState)
            {
                BaseStorage.Add(fDE.Key, fDE.Value);
                RegenerateKey(fDE.Key, false);
            }
            PrefixLookupCache.Clear();

            StringCache.Clear();

            foreach (AGameDataStringEntry fDE in st.StringState)
            {
                if (StringCache.ContainsKey(fDE.Key))
                {
                    ALogger.LogWarningFormat("AGameData.ApplyState - key {0} already present! ({1})", fDE.Key, fDE.Value);
                }
                else
                {
                    StringCache.Add(fDE.Key, fDE.Value);
                }
            }
            StringPrefixLookupCache.Clear();

            Buffs.Clear();
            BuffStorage.Clear();
            foreach (ABuffState bS in st.Buffs)
            {
                ABuff newBuff = ScriptableObject.CreateInstance<ABuff>();
                newBuff.DisplayName = bS.DisplayName;
                newBuff.ID = bS.ID;
                newBuff.IconName = bS.IconName;
                newBuff.StrengthModifier = bS.StrengthModifier;
                newBuff.Duration = 0;
                newBuff.ExpirationTurn = bS.ExpirationTurn;
                newBuff.OriginTurn = bS.OriginTurn;
                newBuff.LastAppliedDecayTurn = bS.LastAppliedDecayTurn;
                newBuff.Decay = bS.Decay;
                newBuff.DecayLimit = bS.DecayLimit;
                newBuff.Effects = new BuffEffectEntry[bS.Effects.Count];
                int c = 0;
                foreach (BuffEffectEntry beE in bS.Effects)
                {
                    newBuff.Effects[c] = beE;
                    c++;
                    // Regenerating here first gives a zero base to any effect key the state held
                    // no value for.
                    RegenerateKey(beE.Key, false);
                }

                AddBuff(newBuff);
            }
            MarkDirty();
        }

        /// <summary>
        /// Works only with the DebugGameDataMouseover cheat on: it adds every buffed float as a key
        /// = value line and returns true. Otherwise the text is empty and the result is false.
        /// </summary>
        public bool GetToolTipText(out string addText, out bool replaceDisplayName, out Vector2 offset, ToolTipFormat format = ToolTipFormat.TTF_Normal)
        {
            offset = Vector2.zero;
            replaceDisplayName = false;
            if (AGameConstants.Instance.Cheats.DebugGameDataMouseover)
            {
                StringBuilder builder = new StringBuilder();
                foreach (string key in FloatCache.Keys)
                {
                    builder.AppendLine(string.Format("{0} = {1}", key, FloatCache[key]));
                }
                addText = builder.ToString();
                return true;
            }
            
            addText = "";
            return false;
        }

        /// <summary>
        /// True when currVal is within bufferVal of the Max key, as with Max 100, buffer 5 and
        /// current 96. A missing Max reads as 0.
        /// </summary>
        public static bool IsAtMax(AGameData gd, string keyName, float bufferVal, float currVal)
        {
            float max = gd.GetFloatValueCap(keyName, AGameData.cCapMax);
            if (currVal >= (max - bufferVal))
                return true;
            return false;
        }

        /// <summary>
        /// True when currVal plus bufferVal is at or below the Min key, as with Min 0, buffer 1 and
        /// current -1.
        /// </summary>
        public static bool IsAtMin(AGameData gd, string keyName, float bufferVal, float currVal)
        {
            float min = gd.GetFloatValueCap(keyName, AGameData.cCapMin);
            if ((currVal + bufferVal) <= min)
                return true;
            return false;
        }

        /// <summary>
        /// Clamps the index into the table: with [10, 20, 30], index -1 gives 10 and index 5 gives
        /// 30. A null or empty table gives 0.
        /// </summary>
        public static float TableLookupHelper(List<float> tableValues, int lookupIndex)
        {
            if (tableValues == null || tableValues.Count == 0)
            {
                return 0.0f;
            }
            if (lookupIndex <= 0)
            {
                return tableValues[0];
            }
            if (lookupIndex >= tableValues.Count)
            {
                int lastIndex = tableValues.Count - 1;
                return tableValues[lastIndex];
            }
            return tableValues[lookupIndex];
        }


        /// <summary>
        /// Empty text returns before valueList is cleared, leaving its old contents. Parsing uses
        /// invariant culture. An unparseable piece logs a warning and stops, keeping the values
        /// parsed so far, unless allowSilentFailure skips it and continues.
        /// </summary>
        public static void GetFloatListHelper(string rawText, List<float> valueList, bool allowSilentFailure = false)
        {
            if (string.IsNullOrEmpty(rawText))
                return;
            List<string> splits;
            splits = AGame.Split(rawText, ':');
            if (valueList == null)
            {
                ALogger.LogWarning("GetFloatListHelper - valueList is null!");
                return;
            }
            valueList.Clear();
            foreach (string str in splits)
            {
                float parsedFloat;
                if (float.TryParse(str, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out parsedFloat))
                {
                    valueList.Add(parsedFloat);
                }
                else
                {
                    if (!allowSilentFailure)
                    {
                        ALogger.LogWarningFormat("AGameData.GetFloatList found unparseable float-text {0} in {1}", str, rawText);
                        return;
                    }
                }
            }
        }
    }
}
