using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Holds every entity type definition (AEntityInfo) by its ID.
    /// </summary>
    public class AEntityInfoManager : MonoBehaviour
    {
        public static AEntityInfoManager Instance;

        /// <summary>
        /// The entity definition files (root EntityInfoList, one EntityInfo element per type).
        /// </summary>
        public TextAsset[] EntityInfoXMLs;

        public Dictionary<string, AEntityInfo> EntityInfos = new Dictionary<string, AEntityInfo>();

        public void Awake()
        {
            Instance = this;
            LoadEntityInfos();
        }

        /// <summary>
        /// Reads every file of EntityInfoXMLs; a later definition of an ID replaces an earlier one.
        /// </summary>
        public void LoadEntityInfos()
        {
            EntityInfos.Clear();
            if (EntityInfoXMLs == null)
            {
                return;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(AEntityInfoListWrapper));
            foreach (TextAsset xml in EntityInfoXMLs)
            {
                if (xml == null)
                {
                    continue;
                }
                AEntityInfoListWrapper wrapper;
                using (var stream = AGame.GenerateStreamFromString(xml.text))
                {
                    wrapper = serializer.Deserialize(stream) as AEntityInfoListWrapper;
                }
                if (wrapper == null || wrapper.Entries == null)
                {
                    continue;
                }
                foreach (AEntityInfo info in wrapper.Entries)
                {
                    if (info != null && !string.IsNullOrEmpty(info.ID))
                    {
                        EntityInfos[info.ID] = info;
                    }
                }
            }
        }

        /// <summary>
        /// Null for an unknown or empty ID.
        /// </summary>
        public AEntityInfo Get(string typeID)
        {
            if (string.IsNullOrEmpty(typeID))
            {
                return null;
            }
            AEntityInfo info;
            EntityInfos.TryGetValue(typeID, out info);
            return info;
        }

        public List<AEntityInfo> GetAllWithTag(string tag)
        {
            List<AEntityInfo> result = new List<AEntityInfo>();
            foreach (AEntityInfo info in EntityInfos.Values)
            {
                if (info.HasTag(tag))
                {
                    result.Add(info);
                }
            }
            return result;
        }

        public string GetEntityInfoDisplayName(string typeID)
        {
            throw new NotImplementedException("unwritten: AEntityInfoManager.GetEntityInfoDisplayName");
        }

        public void ResolveImports()
        {
            throw new NotImplementedException("unwritten: AEntityInfoManager.ResolveImports");
        }
    }
}
