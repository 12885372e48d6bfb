/*
 * Loads entity type definitions from XML assets into a dictionary keyed by ID when the component
 * wakes, and publishes the component through the static Instance for lookups by ID or tag. Loading
 * does not follow Import links. ResolveImports must be called afterwards to merge each imported
 * definition's lists and names into the definition that imports it. Resolution is depth first: a
 * set of the IDs on the current chain detects cycles, and each info is marked so that it is merged
 * at most once.
 */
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
        /// <summary>
        /// Set in Awake, so it stays null until this component has woken, and the last instance to
        /// wake replaces any earlier one.
        /// </summary>
        public static AEntityInfoManager Instance;

        /// <summary>
        /// The entity definition files (root EntityInfoList, one EntityInfo element per type).
        /// </summary>
        public TextAsset[] EntityInfoXMLs;

        /// <summary>
        /// Filled by LoadEntityInfos. ResolveImports changes the AEntityInfo objects held here in
        /// place and never adds or removes keys.
        /// </summary>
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
            // Cleared first so that a repeated call rebuilds from the assets instead of piling
            // onto earlier entries.
            EntityInfos.Clear();
            if (EntityInfoXMLs == null)
            {
                return;
            }
            // One serializer serves every file, since all of them share the same root type.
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
                    // Entries with a null or empty ID are dropped without a warning.
                    if (info != null && !string.IsNullOrEmpty(info.ID))
                    {
                        // The indexer is used instead of Add, so a duplicate ID overwrites the
                        // earlier entry instead of throwing.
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
            // The result follows the dictionary's enumeration order, which is not guaranteed to be
            // file order.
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
            AEntityInfo info = Get(typeID);
            if (info == null)
            {
                // An unknown ID falls back to the raw ID, so callers always get text to show.
                return typeID;
            }
            return info.GetDisplayName(null);
        }

        public void ResolveImports()
        {
            // An entity info that names another in Import takes that one's lists first (its own entries after
            // them, so its starting data is applied last) and its names where it has none. The imported info is
            // resolved first; a missing or circular import is left out with a warning.
            HashSet<string> resolving = new HashSet<string>();
            // Only fields of the infos change during this loop, never the dictionary itself, so
            // enumerating Values while resolving does not fail.
            foreach (AEntityInfo info in EntityInfos.Values)
            {
                ResolveImport(info, resolving);
            }
        }

        protected void ResolveImport(AEntityInfo info, HashSet<string> resolving)
        {
            // An info that is already resolved, or has no import, is marked and left alone, so
            // each info is merged at most once however many infos import it.
            if (info.ImportResolved || string.IsNullOrEmpty(info.Import))
            {
                info.ImportResolved = true;
                return;
            }
            AEntityInfo imported = Get(info.Import);
            // Add returns false when this ID is already on the current chain, which means there is
            // a cycle. For A imports B and B imports A: A adds "A" and recurses into B, and B adds
            // "B" and recurses into A. There Add("A") fails, so A is marked without merging. B
            // then merges A's own lists, and the outer A merges B's lists, whose copies of A's
            // entries are skipped as duplicates.
            if (imported == null || !resolving.Add(info.ID))
            {
                ALogger.LogWarning(string.Format("Entity info {0}: cannot import {1}", info.ID, info.Import));
                info.ImportResolved = true;
                return;
            }
            // The imported info is resolved first so that chains carry through. If A imports B and
            // B imports C, C's entries reach A through B.
            ResolveImport(imported, resolving);
            // The ID is removed after the recursion returns, so two separate infos importing the
            // same one are not mistaken for a cycle.
            resolving.Remove(info.ID);

            // MergeImported always builds a new list, so the importing info never shares a list
            // instance with the imported one.
            info.ActionCards = MergeImported(imported.ActionCards, info.ActionCards);
            info.ActionCardsTurnStart = MergeImported(imported.ActionCardsTurnStart, info.ActionCardsTurnStart);
            info.Attachments = MergeImported(imported.Attachments, info.Attachments);
            info.PlacementData = MergeImported(imported.PlacementData, info.PlacementData);
            info.RevealHiddenData = MergeImported(imported.RevealHiddenData, info.RevealHiddenData);
            info.StartingData = MergeImported(imported.StartingData, info.StartingData);
            info.Tags = MergeImported(imported.Tags, info.Tags);
            // Names and icons are only filled where the importing info left them null or empty.
            // Its own values are never overwritten.
            if (string.IsNullOrEmpty(info.Icon)) info.Icon = imported.Icon;
            if (string.IsNullOrEmpty(info.IconName)) info.IconName = imported.IconName;
            if (string.IsNullOrEmpty(info.Portrait)) info.Portrait = imported.Portrait;
            if (string.IsNullOrEmpty(info.TileSpriteName)) info.TileSpriteName = imported.TileSpriteName;
            info.ImportResolved = true;
        }

        /// <summary>
        /// Imported entries come first, then the own entries that imported lacks. For example,
        /// imported [a, b] and own [b, c] give [a, b, c]. Duplicates inside a single list are kept.
        /// With both lists null the result is an empty list, never null.
        /// </summary>
        protected static List<string> MergeImported(List<string> imported, List<string> own)
        {
            List<string> result = new List<string>();
            if (imported != null)
            {
                result.AddRange(imported);
            }
            if (own != null)
            {
                foreach (string entry in own)
                {
                    if (imported == null || !imported.Contains(entry))
                    {
                        result.Add(entry);
                    }
                }
            }
            return result;
        }
    }
}
