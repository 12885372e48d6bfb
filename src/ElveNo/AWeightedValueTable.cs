using System.Collections.Generic;
using UnityEngine;
using System;
namespace ElveNo {
    [System.Serializable]
    public class AWeightedValueTable<T> {
        /// <summary>
        /// TotalWeight is kept as the running sum of the values, so every change must go through
        /// these methods.
        /// </summary>
        Dictionary<T, float> Table = new Dictionary<T, float>();
        float TotalWeight;

        //Add the keyvalue pair, override if the key already exists
        public void AddOrUpdate(T k, float v) {
            if (Table.ContainsKey(k)) {
                float res = Table[k];
                // The old weight is taken out of the total before the new one goes in, so the sum
                // stays exact.
                TotalWeight -= res;
                TotalWeight += v;
                Table[k] = v;
            }
            else {
                Table.Add(k, v);
                TotalWeight += v;
            }
        }

        //Remove the supplied key and its associated weight, if present in the table
        public void RemoveKey(T keyToRemove) {
            if (Table.ContainsKey(keyToRemove)) {
                TotalWeight -= Table[keyToRemove];
                Table.Remove(keyToRemove); //actual removal is done by the dict
            }
        }

        public List<T> GetKeys() {
            List<T> result = new List<T>();
            foreach (var k in Table.Keys) {
                result.Add(k);
            }
            return result;
        }

        public void Clear() {
            TotalWeight = 0;
            Table.Clear();
        }

        public bool IsEmpty() {
            if (Table.Keys.Count == 0) {
                return true;
            }
            return false;
        }

        public float GetTotalWeight() {
            return TotalWeight;
        }

        T PickInternal(float r, T defaultVal) {
            float cumulative = 0f;
            foreach (var e in Table.Keys) {
                float val = Table[e];
                // Walks the cumulative ranges in dictionary order; e.g. weights 2 and 3 with r=2.5
                // fall in the second key's range of 2 to 5.
                if ((r - cumulative) < val) {
                    return e;
                }
                cumulative += val;
            }
            //failsafe
            string keys = "";
            int maxKeyspersist = 5;
            int keysAddCount = 0;
            foreach (var e in Table.Keys) {
                keys += e + "|";
                keysAddCount++;
                if (keysAddCount >= maxKeyspersist) {
                    keys += "...";
                    break;
                }
            }
            ALogger.LogWarningFormat("Pick: rand val {0}, did not match any on table of {1} weights: {2}", r, Table.Keys.Count, keys);
            return defaultVal;
        }

        /// <summary>
        /// pick a weighted-random value
        /// </summary>
        /// <returns></returns>
        public T Pick(T defaultVal) {
            float thisTotal = GetTotalWeight();
            // An empty or zero-weight table returns the default without drawing a random number.
            if (thisTotal <= 0f) {
                return defaultVal;
            }
            float r = AMath.GetRandomRange(AGame.Instance.GameRand, 0f, thisTotal);
            return PickInternal(r, defaultVal);
        }
        /// <summary>
        /// pick a weighted-random value, also outputs the weight of the picked value
        /// </summary>
        /// <param name="usedWeight"></param>
        /// <returns></returns>
        public T Pick(T defaultVal, out float usedWeight) {
            float thisTotal = GetTotalWeight();
            if (thisTotal <= 0f) {
                usedWeight = 0f;
                return defaultVal;
            }
            float r = AMath.GetRandomRange(AGame.Instance.GameRand, 0f, thisTotal);
            T retVal = PickInternal(r, defaultVal);
            // Looks up the returned key, so a default value that is not in the table throws here.
            usedWeight = Table[retVal];
            return retVal;
        }
        /// <summary>
        /// pick a weighted-random value using the given random generator
        /// </summary>
        /// <param name="sysRand"></param>
        /// <returns></returns>
        public T Pick(System.Random sysRand, T defaultVal) {
            float thisTotal = GetTotalWeight();
            if (thisTotal <= 0f) {
                return defaultVal;
            }
            float r = AMath.GetRandomRange(sysRand, 0f, thisTotal);
            return PickInternal(r, defaultVal);
        }
        /// <summary>
        /// pick a weighted-random value, based on a given 0-1 value
        /// </summary>
        /// <param name="randVal"></param>
        /// <returns></returns>
        public T Pick(float randVal, T defaultVal) {
            float thisTotal = GetTotalWeight();
            if (thisTotal <= 0f) {
                return defaultVal;
            }
            // randVal is scaled by the total, e.g. 0.5 on a total of 10 gives r=5.
            float r = randVal * thisTotal;
            return PickInternal(r, defaultVal);
        }
        /// <summary>
        /// pick randomly from the entries with the highest weighted value, no normalizing or filtering
        /// </summary>
        /// <returns></returns>
        public T PickFromTopWeight() {
            List<T> maxEntries = GetTopWeightedEntries();
            // The upper bound is exclusive, used as a list index; an empty table gives an empty
            // list to pick from.
            if (maxEntries.Count == 0) {
                return default(T);
            }
            int r = AMath.GetRandomRangeInt(AGame.Instance.GameRand, 0, maxEntries.Count);
            return maxEntries[r];
        }
        /// <summary>
        /// pick randomly from the entries with the highest weighted value, no normalizing or filtering
        /// </summary>
        /// <returns></returns>
        public T PickFromTopWeight(System.Random sysRand) {
            List<T> maxEntries = GetTopWeightedEntries();
            if (maxEntries.Count == 0) {
                return default(T);
            }
            int r = AMath.GetRandomRangeInt(sysRand, 0, maxEntries.Count);
            return maxEntries[r];
        }

        //dump out the weight-key pair values
        public void DebugDumpToStringList(List<string> outputText) {
            outputText.Clear();
            foreach (var e in Table.Keys) {
                string newStr = string.Format("{0}: {1}", e.ToString(), Table[e]);
                outputText.Add(newStr);
            }
        }

        /// <summary>
        /// Copy debug dump to dictionary.  Values given append an index to guarantee no duplicates
        /// </summary>
        /// <param name="outputDict"></param>
        public void DebugDumpToDict(Dictionary<string, float> outputDict, bool appendIndex = true) {
            outputDict.Clear();
            int i = 0;
            foreach (var e in Table.Keys) {
                string keyName; 
                if (appendIndex) {
                    // The running index keeps keys unique even when two keys give the same text.
                    keyName = string.Format("{0}_{1}", e, i);
                }
                else {
                    keyName = e.ToString();
                }
                
                i++;
                outputDict.Add(keyName, Table[e]);
            }
        }

        public void DebugDumpToLog() {
            foreach (var e in Table.Keys) {
                Debug.LogFormat("{0}: {1}", e.ToString(), Table[e]);
            }
        }

        public float GetWeightFor(T k) {
            if (Table.ContainsKey(k)) {
                return Table[k];
            }
            // -1 marks a missing key, since a stored weight can be zero.
            return -1f;
        }

        public List<T> GetTopWeightedEntries() {
            List<T> topEntries = new List<T>();
            // Keys that tie at the highest weight are all kept, so a random pick among them stays
            // even.
            float maxVal = float.MinValue;
            foreach (var e in Table.Keys) {
                var thisVal = Table[e];
                if (thisVal == maxVal) {
                    topEntries.Add(e);
                }
                else if (thisVal > maxVal) {
                    topEntries.Clear();
                    topEntries.Add(e);
                    maxVal = thisVal;
                }
            }
            return topEntries;
        }

        public void Create(List<T> keyList, List<float> weightList) {
            for (int i = 0; i < keyList.Count; i++) {
                // The weight list must be at least as long as the key list; repeated keys keep
                // their last weight.
                AddOrUpdate(keyList[i], weightList[i]);
            }
        }

        /// <summary>
        /// Create a string-filled copy of this data set
        /// </summary>
        /// <param name="outTable"></param>
        public void DebugCreateStringVersion(AWeightedValueTable<string> outTable, Func<T, string> conversionFunc) {
            outTable.Clear();
            foreach (var e in Table) {
                string keyStr = conversionFunc(e.Key); 
                // Keys that convert to the same string overwrite each other here, while both
                // weights are still added to the total.
                outTable.Table[keyStr] = e.Value;
                outTable.TotalWeight += e.Value;
            }
        }
        #region Rule Manipulation
        public AWeightedValueTable<T> Copy() {
            var retVal = new AWeightedValueTable<T>();
            retVal.TotalWeight = TotalWeight;
            // The dictionary is copied, so the copy can change without touching this table.
            retVal.Table = new Dictionary<T, float>(this.Table);
            return retVal;
        }
        #endregion
    }
}
