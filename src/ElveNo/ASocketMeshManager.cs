/*
 * Loads socket mesh definitions and priority lists from XML text assets into two dictionaries and
 * answers lookups against them. Start publishes this component as the static Instance, then parses
 * every mesh XML before every priority XML. Each prefab entry's tag list is copied into an
 * ATagDict used for filtering. During placement, PickPrefabEntry builds a weighted table of the
 * prefab entries whose tags pass the given params and picks one, or returns null when the total
 * weight is zero. Priority lists map a building ID to a socket ID, and that socket ID to an
 * integer priority.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Mesh Entries have to exist in a single XML
    /// </summary>
    public class ASocketMeshEntry
    {
        /// <summary>
        /// Key of this entry in the manager's SocketMeshes dictionary and the value matched by
        /// CreateSingleMeshEntry.
        /// </summary>
        public string ID;
        /// <summary>
        /// When true, PickPrefabEntry picks with PickFromTopWeight instead of a plain weighted
        /// pick.
        /// </summary>
        public bool PickOnlyTopWeight;
        [XmlArrayItem(ElementName = "PrefabEntry")] public List<ASocketMeshPrefabEntry> PrefabEntries = new List<ASocketMeshPrefabEntry>();
    }

    public class ASocketMeshPrefabEntry
    {
        /// <summary>
        /// Resources path loaded by ASocketMesh.InstantiateSocketPrefab; the value "None" means
        /// place nothing.
        /// </summary>
        public string Prefab;
        /// <summary>
        /// Used only when ScaleMin and ScaleMax are not both positive; zero or less means keep the
        /// base scale.
        /// </summary>
        public float Scale;
        public float ScaleMin;
        public float ScaleMax;
        [XmlArrayItem(ElementName = "Tag")] public List<string> Tags = new List<string>();
        /// <summary>
        /// Relative weight in the table; entries whose tags fail still add no weight, and a table
        /// totalling zero yields no pick.
        /// </summary>
        public float Weight;

        // Cached
        public ATagDict SocketTags = null;
    }

    public class ASocketMeshManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Start, so lookups through Instance before then will not reach this
        /// component.
        /// </summary>
        public static ASocketMeshManager Instance;

        public List<TextAsset> SocketMeshXMLs;
        public List<TextAsset> SocketPriorityXMLs;

        private void Start()
        {
            // Set before loading so the instance is published even while the XML files are being
            // parsed.
            Instance = this;

            foreach (TextAsset tac in SocketMeshXMLs)
            {
                AddSocketMeshesFromXML(tac);
            }

            foreach (TextAsset tac in SocketPriorityXMLs)
            {
                AddSocketMeshPrioritiesFromXML(tac);
            }
        }

        /// <summary>
        /// Expects a SocketMeshes root holding SocketMesh elements. Returns how many entries were
        /// added.
        /// </summary>
        private int AddSocketMeshesFromXML(TextAsset tac)
        {

            var serializer = new XmlSerializer(typeof(ASocketMeshListWrapper));
            ASocketMeshListWrapper parsed;
            using (var stream = AGame.GenerateStreamFromString(tac.text))
            {
                parsed = serializer.Deserialize(stream) as ASocketMeshListWrapper;
            }

            // deserialize socket mesh entries
            // some socket mesh entries have multiple sub-entries to swap over seasons
            int count = 0;
            for (int i = 0; i < parsed.Entries.Length; i++)
            {
                string pID = parsed.Entries[i].ID;
                ASocketMeshEntry socketMeshEntry = parsed.Entries[i];

                // kill tags that are completely empty and can only be incorporated by error
                foreach (ASocketMeshPrefabEntry subEntry in socketMeshEntry.PrefabEntries)
                {
                    // SocketTags stays null for an entry without tags, and GenerateTable treats a
                    // null SocketTags as passing every params check.
                    if (subEntry.Tags != null && subEntry.Tags.Count > 0)
                    {
                        subEntry.SocketTags = new ATagDict();
                    }

                    foreach (string tag in subEntry.Tags)
                    {
                        subEntry.SocketTags.AddTag(tag);
                    }
                }


                // Dictionary.Add throws on an ID already loaded, which ends the load of this file
                // and of the files after it in Start.
                SocketMeshes.Add(pID, socketMeshEntry);
                count += 1;
            }

            return count;
        }

        public void AddSocketMeshPrioritiesFromXML(TextAsset priorityXML)
        {
            var serializer = new XmlSerializer(typeof(ASocketMeshPriorityListWrapper));
            ASocketMeshPriorityListWrapper parsed;
            using (var stream = AGame.GenerateStreamFromString(priorityXML.text))
            {
                parsed = serializer.Deserialize(stream) as ASocketMeshPriorityListWrapper;
            }
            
            for (int i = 0; i < parsed.SocketPrefabIDs.Count; i++)
            {
                ASocketMeshPriorityWrapper wrapper = parsed.SocketPrefabIDs[i];
                string priorityID = wrapper.PriorityListID;

                // The first list loaded under a given ID is kept, and later ones with that ID are
                // skipped with a warning.
                if (SocketMeshPriorities.ContainsKey(priorityID))
                {
                    ALogger.LogWarningFormat("List {0} already exists", priorityID);
                    continue;
                }

                ASocketMeshPriorityList newList = new ASocketMeshPriorityList();
                foreach (ASocketMeshIDsByPrioritiesWrapper subWrapper in wrapper.SocketPrefabIDs)
                {
                    int pri = subWrapper.Priority;

                    foreach (string socketID in subWrapper.PrefabIDs)
                    {
                        // Every ID in the group gets the group's Priority value.
                        newList.AddSocketPriority(socketID, pri);
                    }
                }

                SocketMeshPriorities.Add(priorityID, newList);
            }
        }

        public ASocketMeshEntry GetEntry(string socketMeshID)
        {
            ASocketMeshEntry output;
            // A null ID returns null silently; an empty ID that is not found also logs nothing.
            if (socketMeshID != null && SocketMeshes.TryGetValue(socketMeshID, out output))
            {
                return output;
            }

            if (!string.IsNullOrEmpty(socketMeshID))
            {
                ALogger.LogWarning("ASocketMeshManager.GetEntry could not find socket mesh ID "+socketMeshID);
            }

            return null;
        }

        public static AWeightedValueTable<ASocketMeshPrefabEntry> GenerateTable(ASocketMeshEntry socketMesh, ASocketMeshParams useParams)
        {
            if (socketMesh == null)
            {
                ALogger.LogWarning("Could not generate socket mesh table. Socket Mesh was null");
                return null;
            }

            AWeightedValueTable<ASocketMeshPrefabEntry> outputTable = new AWeightedValueTable<ASocketMeshPrefabEntry>();
            foreach(ASocketMeshPrefabEntry entry in socketMesh.PrefabEntries)
            {
                // Only entries whose tags validate against the params, or that have no tags, enter
                // the table, keyed by the entry object with its Weight.
                if (entry.SocketTags == null || useParams.ValidateParams(entry.SocketTags.Tags))
                {
                    outputTable.AddOrUpdate(entry, entry.Weight);
                }
            }

            return outputTable;
        }

        public static ASocketMeshPrefabEntry PickPrefabEntry(ASocketMeshEntry socketMesh, ASocketMeshParams useParams, System.Random sysRand)
        {
            AWeightedValueTable<ASocketMeshPrefabEntry> resultTable = GenerateTable(socketMesh, useParams);
            // Zero total weight covers both no passing entries and passing entries all weighted
            // zero; returning null makes IsValidPlacement fail.
            if (resultTable.GetTotalWeight() == 0f)
            {
                return null;
            }

            if (socketMesh.PickOnlyTopWeight)
            {
                return resultTable.PickFromTopWeight(sysRand);
            }

            return resultTable.Pick(sysRand, null);
        }

        public ASocketMeshPriorityList GetPriorityList(string priorityListID)
        {
            ASocketMeshPriorityList priorityList;
            if (SocketMeshPriorities.TryGetValue(priorityListID, out priorityList))
            {
                return priorityList;
            }

            ALogger.LogWarning("ASocketMeshManager.GetPriorityList could not find list "+priorityListID);
            return null;
        }

        /// <summary>
        /// Parses the XML on its own without touching the manager's dictionaries, so it needs no
        /// Instance. It returns the first entry whose ID matches, or null.
        /// </summary>
        public static ASocketMeshEntry CreateSingleMeshEntry(TextAsset socketMeshXML, string socketID)
        {
            var serializer = new XmlSerializer(typeof(ASocketMeshListWrapper));
            ASocketMeshListWrapper parsed;
            using (var stream = AGame.GenerateStreamFromString(socketMeshXML.text))
            {
                parsed = serializer.Deserialize(stream) as ASocketMeshListWrapper;
            }

            for (int i = 0; i < parsed.Entries.Length; i++)
            {
                if (parsed.Entries[i].ID.CompareTo(socketID) == 0)
                {
                    ASocketMeshEntry targetEntry = parsed.Entries[i];
                    // kill tags that are completely empty and can only be incorporated by error
                    foreach (ASocketMeshPrefabEntry subEntry in targetEntry.PrefabEntries)
                    {
                        // Prepares tags the same way AddSocketMeshesFromXML does, so the returned
                        // entry filters identically in GenerateTable.
                        if (subEntry.Tags != null && subEntry.Tags.Count > 0)
                        {
                            subEntry.SocketTags = new ATagDict();
                        }

                        foreach (string tag in subEntry.Tags)
                        {
                            subEntry.SocketTags.AddTag(tag);
                        }
                    }

                    return targetEntry;
                }
            }

            return null;
        }

        // loading/bookkeeping set
        protected Dictionary<string, ASocketMeshEntry> SocketMeshes = new Dictionary<string, ASocketMeshEntry>();
        /// <summary>
        /// Priority lists by PriorityListID, filled after all mesh entries in Start.
        /// </summary>
        protected Dictionary<string, ASocketMeshPriorityList> SocketMeshPriorities = new Dictionary<string, ASocketMeshPriorityList>();
    }

    #region XML Serialization Classes
    [XmlRoot("SocketMeshes")]
    public class ASocketMeshListWrapper
    {
        /// <summary>
        /// Each SocketMesh element directly under the root becomes one entry; a file with none
        /// leaves this null.
        /// </summary>
        [XmlElement("SocketMesh")] public ASocketMeshEntry[] Entries;
    }

    [XmlRoot("SocketMeshPriorities")]
    public class ASocketMeshPriorityListWrapper
    {
        [XmlElement("SocketMeshPriority")] public List<ASocketMeshPriorityWrapper> SocketPrefabIDs;
    }

    public class ASocketMeshPriorityWrapper
    {
        public string PriorityListID;
        [XmlElement("IDsByPriorities")] public List<ASocketMeshIDsByPrioritiesWrapper> SocketPrefabIDs;
    }

    [XmlRoot("IDsByPriorities")]
    public class ASocketMeshIDsByPrioritiesWrapper
    {
        public int Priority;
        /// <summary>
        /// Each SocketMeshID string is expected as "buildingID,socketID" and is split by
        /// ASocketMeshPriorityList.AddSocketPriority.
        /// </summary>
        [XmlArrayItem(ElementName = "SocketMeshID")] public List<string> PrefabIDs;
    }
    #endregion

    #region XML Container Classes
    public class ASocketMeshPriorityList
    {
        public Dictionary<string, string> SocketIDByBuildingID = new Dictionary<string, string>();
        public Dictionary<string, int> PrioritiesBySocketID = new Dictionary<string, int>();

        public void AddSocketPriority(string socketIDToSplit, int priority)
        {
            // Example: "Farm,FarmSocket" at priority 2 maps Farm to FarmSocket and FarmSocket to
            // 2. A value without exactly one comma is skipped with a warning.
            string[] strArr = socketIDToSplit.Split(',');
            if (strArr.Length != 2)
            {
                ALogger.LogWarningFormat("Bad formatting on {0} in priority {1}", socketIDToSplit, priority);
                return;
            }

            string buildingID = strArr[0];
            string socketID = strArr[1];

            // A building keeps the first socket it was given. Reusing a socket ID for a second
            // building makes the priority Add below throw.
            if (SocketIDByBuildingID.ContainsKey(buildingID))
            {
                ALogger.LogWarningFormat("{0} has already been added to priority list", buildingID);
                return;
            }

            SocketIDByBuildingID.Add(buildingID, socketID);
            PrioritiesBySocketID.Add(socketID, priority);
        }

        public bool TryGetSocketID(string buildingID, out string socketID)
        {
            return SocketIDByBuildingID.TryGetValue(buildingID, out socketID);
        }

        public bool TryGetPriorityFromBuildingID(string buildingID, out int priority)
        {
            // Stays int.MinValue when the building is unknown. If the socket ID is found but has
            // no priority, TryGetValue sets it to 0.
            priority = int.MinValue;

            string socketID;
            if (!TryGetSocketID(buildingID, out socketID))
            {
                return false;
            }

            return PrioritiesBySocketID.TryGetValue(socketID, out priority);
        }

        public bool TryGetPriorityFromSocketID(string socketID, out int priority)
        {
            return PrioritiesBySocketID.TryGetValue(socketID, out priority);
        }
    }
    #endregion
}
