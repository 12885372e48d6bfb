/*
 * Keeps a serializable list of string tags together with a dictionary built from it for fast
 * lookups. Tags is the persisted form and TagDict a derived index. Removals edit the list and then
 * rebuild the index through UpdateTags, while AddTag updates both at once. Tags written as
 * "name:value" serve as parameters: ParseTagAsParam finds one by prefix and splits it, and the
 * typed getters and the static bucket helpers build on that.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;
using UnityEngine;

namespace ElveNo
{
    [System.Serializable]
    public class ATagDict
    {
        [XmlArrayItem(ElementName = "Tag")] public List<string> Tags = new List<string>();

        [System.NonSerialized]
        [XmlIgnore]
        private Dictionary<string, bool> TagDict = new Dictionary<string, bool>();

        /// <summary>
        /// Rebuilds the index from Tags. Dictionary.Add throws on a repeated key, so Tags must hold
        /// no duplicates.
        /// </summary>
        public void UpdateTags()
        {
            if (TagDict == null)
            {
                TagDict = new Dictionary<string, bool>();
            }

            TagDict.Clear();
            foreach (string tag in Tags)
            {
                TagDict.Add(tag, true);
            }
        }

        public void AddTag(string tagName)
        {
            if (HasTag(tagName))
            {
                return;
            }

            // A key already indexed with a false value is flipped to true without adding a second
            // entry to Tags.
            if (TagDict.ContainsKey(tagName))
            {
                TagDict[tagName] = true;
            }
            else
            {
                Tags.Add(tagName);
                TagDict.Add(tagName, true);
            }
        }

        public void AddTags(List<string> tagList)
        {
            foreach (string tag in tagList)
            {
                AddTag(tag);
            }
        }

        /// <summary>
        /// List.Remove drops only the first match, and the index is rebuilt afterwards whether or
        /// not the tag was found.
        /// </summary>
        public void RemoveTag(string tagName)
        {
            if (!Tags.Contains(tagName))
            {
                ALogger.LogWarning("Trying to remove tag " + tagName + " but it is not present!");
            }
            else
            {
                Tags.Remove(tagName);
            }

            UpdateTags();
        }

        public void RemoveTags(List<string> tagList)
        {
            foreach (string tag in tagList)
            {
                if (!Tags.Contains(tag))
                {
                    ALogger.LogWarning("Trying to remove tag " + tag + " but it is not present!");
                }
                else
                {
                    Tags.Remove(tag);
                }
            }

            UpdateTags();
        }

        /// <summary>
        /// Matches are collected first because Tags cannot be modified while it is being
        /// enumerated.
        /// </summary>
        public void RemoveTagsStartingWith(string tagRoot)
        {
            List<string> toRemove = new List<string>();
            foreach (string tag in Tags)
            {
                if (tag.StartsWith(tagRoot))
                {
                    toRemove.Add(tag);
                }
            }

            foreach (string tag in toRemove)
            {
                Tags.Remove(tag);
            }

            UpdateTags();
        }

        public bool HasTag(string tagName)
        {
            if (TagDict.TryGetValue(tagName, out bool retval))
            {
                return retval;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the Tags list rather than the index, so it works even before UpdateTags has run,
        /// at the cost of a linear scan per tag.
        /// </summary>
        public bool HasAnyTag(List<string> tagsToCheck)
        {
            foreach (string tag in tagsToCheck)
            {
                if (Tags.Contains(tag))
                {
                    return true;
                }
            }

            return false;
        }

        private List<string> TempStringListInternal = new List<string>();

        /// <summary>
        /// Returns a reused internal list that the next call clears. Callers must copy it if they
        /// need to keep it. Its order follows the dictionary's enumeration.
        /// </summary>
        public List<string> FindTagsStartingWith(string tagPrefix)
        {
            TempStringListInternal.Clear();
            foreach (string key in TagDict.Keys)
            {
                if (TagDict[key] && key.StartsWith(tagPrefix))
                {
                    TempStringListInternal.Add(key);
                }
            }

            return TempStringListInternal;
        }

        public void Clear()
        {
            Tags.Clear();
            TagDict.Clear();
        }

        /// <summary>
        /// Adding through AddTag drops any duplicates in the source list.
        /// </summary>
        public void CopyFrom(ATagDict td)
        {
            Clear();
            foreach (string tag in td.Tags)
            {
                AddTag(tag);
            }

            UpdateTags();
        }

        public void Validate(string validationCode)
        {
            foreach (string tag in Tags)
            {
                if (!TagDict.ContainsKey(tag))
                {
                    ALogger.LogWarningFormat("TagDict on {0}, tag {1} failed validation", validationCode, tag);
                }
            }
        }

        public string ParseTagAsParam(string paramRoot, bool warnIfNotFound = false)
        {
            string key;
            string val;
            if (!ParseTagAsParam(paramRoot, out key, out val, warnIfNotFound))
            {
                return null;
            }

            return val;
        }

        /// <summary>
        /// Expects the matched tag to be "key:value": with root "Range", the tag "Range:3" gives
        /// key "Range" and value "3". When several tags match, only the first one is used, after a
        /// warning. A tag that does not split into exactly two parts is rejected.
        /// </summary>
        public bool ParseTagAsParam(string paramRoot, out string paramKey, out string paramVal, bool warnIfNotFound = false)
        {
            paramKey = "";
            paramVal = "";
            List<string> results = FindTagsStartingWith(paramRoot);
            if (results.Count == 0)
            {
                if (warnIfNotFound)
                {
                    ALogger.LogWarningFormat("ParseTagAsParam {0}, found no matching tag", paramRoot);
                }

                return false;
            }

            if (results.Count > 1)
            {
                ALogger.LogWarningFormat("ParseTagAsParam {0}, ambiguous match against {1} other results", paramRoot, results.Count);
            }

            string useTag = results[0];
            List<string> split = AGame.Split(useTag, ':');
            if (split.Count != 2)
            {
                ALogger.LogWarningFormat("ParseTagAsParam, malformed paramtag {0}", useTag);
                return false;
            }

            paramKey = split[0];
            paramVal = split[1];
            return true;
        }

        /// <summary>
        /// Passes the value of the first matching parameter tag, for example "a,b", to AGame.Split
        /// with ','.
        /// </summary>
        public List<string> ParseTagAsParams(string paramRoot, bool warnIfNotFound = false)
        {
            return AGame.Split(ParseTagAsParam(paramRoot, warnIfNotFound), ',');
        }

        /// <summary>
        /// A missing tag yields a null string, which int.TryParse rejects, so the result is false
        /// with v set to 0.
        /// </summary>
        public bool GetTagParamAsInt(string paramKey, out int v)
        {
            int parsed = 0;
            if (int.TryParse(ParseTagAsParam(paramKey, false), out parsed))
            {
                v = parsed;
                return true;
            }
            else
            {
                v = 0;
                return false;
            }
        }

        public bool GetTagParamAsFloat(string paramKey, out float v)
        {
            float parsed = 0;
            // The invariant culture makes "1.5" parse the same under every system locale.
            if (float.TryParse(ParseTagAsParam(paramKey, false), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
            {
                v = parsed;
                return true;
            }
            else
            {
                v = 0;
                return false;
            }
        }

        /// <summary>
        /// Groups tags by the first root in tagRoots that they start with, so the order of roots
        /// matters: with roots "A" then "AB", the tag "ABx" goes to "A". A root that matches
        /// nothing gets no entry, and a tag that matches no root is dropped.
        /// </summary>
        public static Dictionary<string, List<string>> CreateTagBuckets(List<string> fromTags, params string[] tagRoots)
        {
            Dictionary<string, List<string>> retval = new Dictionary<string, List<string>>();
            foreach (string tag in fromTags)
            {
                foreach (string tagRoot in tagRoots)
                {
                    if (tag.StartsWith(tagRoot))
                    {
                        if (!retval.ContainsKey(tagRoot))
                        {
                            List<string> newBucket = new List<string>();
                            retval.Add(tagRoot, newBucket);
                        }

                        retval[tagRoot].Add(tag);
                        break;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Hands back a copy of the bucket, so the caller can change it freely. An absent root
        /// gives null and false.
        /// </summary>
        public static bool PopulateFromTagBuckets(Dictionary<string, List<string>> tagBuckets,
            string useRoot,
            out List<string> retval)
        {
            if (!tagBuckets.ContainsKey(useRoot))
            {
                retval = null;
                return false;
            }

            retval = new List<string>();
            List<string> from = tagBuckets[useRoot];
            retval.AddRange(from);
            return true;
        }
    }
}
