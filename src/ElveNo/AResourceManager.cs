/*
 * Groups resource names under meta-resource names and stores a float value for each resource
 * within its group. AddMetares updates both dictionaries, and the two lookups read them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    public class AResourceManager : MonoBehaviour
    {
        public static AResourceManager Instance;
        
        protected Dictionary<string, List<string>> MetaResources = new Dictionary<string, List<string>>();
        protected Dictionary<string, Dictionary<string, float>> ResourceValues = new Dictionary<string, Dictionary<string, float>>();

        public void Awake()
        {
            Instance = this;
        }

        //This adds the meta resource to the dictionary, which includes a list of resources under that resource and the value of that resource in the resValue dictionary.
        public void AddMetares(string metaRes, string resName, float resVal = 0f)
        {
            if(!MetaResources.ContainsKey(metaRes))
            {
                MetaResources.Add(metaRes, new List<string>());
            }
            // The name is appended before the duplicate check, so a repeated name appears twice in
            // the list while its value stays the first one given.
            MetaResources[metaRes].Add(resName);

            if (!ResourceValues.ContainsKey(metaRes))
            {
                ResourceValues.Add(metaRes, new Dictionary<string, float>());
            }

            if(ResourceValues[metaRes].ContainsKey(resName))
            {
                ALogger.LogWarningFormat("Duplicate metares value for {0} {1} {2}", metaRes, resName, resVal);
                return;
            }
            ResourceValues[metaRes].Add(resName, resVal);
        }

        public List<string> GetResourceTypes(string forMetares)
        {
            if (MetaResources.ContainsKey(forMetares))
            {
                // The stored list itself is returned, so a caller that edits it changes the
                // registry. An unknown meta-resource gets a fresh empty list.
                return MetaResources[forMetares];
            }
            return new List<string>();
        }

        public float GetResourceValue(string resName, string metaRes)
        {
            // Both an unknown meta-resource and an unknown name return 0, the same value
            // AddMetares uses by default, so a missing entry cannot be told apart from a zero
            // value.
            if (!ResourceValues.ContainsKey(metaRes))
            {
                return 0f;
            }

            Dictionary<string, float> toCheck = ResourceValues[metaRes];
            if (toCheck.ContainsKey(resName))
            {
                return toCheck[resName];
            }
            return 0f;
        }

    }
}
