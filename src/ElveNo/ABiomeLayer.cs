using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// One layer of a biome (read from XML): a map generator applied some number of times to place
    /// terrain or entities.
    /// </summary>
    [Serializable]
    public class ABiomeLayer
    {
        public string ID;
        public int LayerIndex;
        public string PlayerCountRange;
        public bool Report;
        public bool SpecialLayer;
        public List<string> Tags = new List<string>();

        /// <summary>
        /// ID of the map generator (ABiomeManager.MapGenerators) that gives the placement field.
        /// </summary>
        public string Generator;
        /// <summary>
        /// How many times the layer is placed (before the map type's multiplier), and how many
        /// placements it should reach at least (-1: no minimum).
        /// </summary>
        public int Repeat = 1;
        public int MinRepeat = -1;
        /// <summary>
        /// Multiplies the repeat count by the map's area against a 100x100 map.
        /// </summary>
        public bool ScaleRepeatByMapSize;
        /// <summary>
        /// Set to a layer ID of the biome's import biome to take that layer's settings.
        /// </summary>
        public string ImportLayerID;

        /// <summary>
        /// What the field's weights place: the first entry whose range holds the weight.
        /// </summary>
        [XmlArrayItem(ElementName = "Entry")]
        public List<ABiomeDataEntry> Entries = new List<ABiomeDataEntry>();

        [XmlArrayItem(ElementName = "MapType")]
        public List<AMapTypeSettings> MapTypeSettings = new List<AMapTypeSettings>();

        [XmlIgnore]
        public ABiomeData Biome;
        [XmlIgnore]
        public IMapGenerator MapGenerator;
        /// <summary>
        /// The seed offset of the placement being made (the generators add it to their noise seed).
        /// </summary>
        [XmlIgnore]
        public int CurrentSeedOffset;

        /// <summary>
        /// Maps a noise value from [-1, 1] to [0, 1].
        /// </summary>
        public static float ConvertNoiseRange(float noiseValue)
        {
            return (noiseValue + 1f) * 0.5f;
        }

        /// <summary>
        /// Ranges are "N" (exactly N real players), "N-M" (N to M), "N+" (at least N) or empty (any).
        /// Text that does not parse passes.
        /// </summary>
        public static bool PassesPlayerCountRange(string playerCountRange)
        {
            if (string.IsNullOrEmpty(playerCountRange) || AGame.Instance == null)
            {
                return true;
            }
            int count = AGame.Instance.GetRealPlayerCount(true);
            string range = playerCountRange.Trim();
            int min;
            int max;
            if (range.EndsWith("+"))
            {
                return !int.TryParse(range.TrimEnd('+'), out min) || count >= min;
            }
            string[] parts = range.Split('-');
            if (parts.Length == 2 && int.TryParse(parts[0], out min) && int.TryParse(parts[1], out max))
            {
                return count >= min && count <= max;
            }
            if (int.TryParse(range, out min))
            {
                return count == min;
            }
            ALogger.LogWarning("Unreadable player count range " + playerCountRange);
            return true;
        }

        /// <summary>
        /// Takes an imported layer's settings when asked to, finds the generator; false (the layer
        /// is dropped) when there is none.
        /// </summary>
        public bool Init(ABiomeData biome)
        {
            Biome = biome;
            if (!string.IsNullOrEmpty(ImportLayerID))
            {
                ABiomeLayer imported = biome.GetImportLayer(ImportLayerID);
                if (imported == null)
                {
                    return false;
                }
                AddImportedLayer(imported);
            }
            MapGenerator = ABiomeManager.Instance.GetGeneratorFromXML(Generator);
            if (MapGenerator == null)
            {
                ALogger.LogWarning(string.Format("Biome {0} layer {1}: no map generator {2}", biome.ID, ID, Generator));
                return false;
            }
            for (int i = 0; i < Entries.Count; ++i)
            {
                Entries[i].MatchIndex = i;
            }
            return true;
        }

        /// <summary>
        /// Places this layer's instance; returns the number of tiles placed.
        /// </summary>
        public int Create(int instanceIndex, bool warnOnFailure, ref List<ATileCoord> placedTiles, int seedOffset)
        {
            AMapController map = AMapController.Instance;
            CurrentSeedOffset = seedOffset;

            // A per-player biome places around its player's start; a whole-map biome from the map centre.
            ATileCoord center = Biome.Offset;
            if (!Biome.ApplyPerPlayer)
            {
                center = new ATileCoord(map.Width / 2 + Biome.Offset.X, map.Height / 2 + Biome.Offset.Y);
            }

            Dictionary<ATileCoord, float> field = MapGenerator.GetPlacementField(this, center);
            int placed = 0;
            foreach (KeyValuePair<ATileCoord, float> kv in field)
            {
                if (Biome.LocalTileRadius > 0 && kv.Key.TileDistance(center, true) > Biome.LocalTileRadius)
                {
                    continue;
                }
                ALocation loc = map.GetLocation(kv.Key);
                if (loc == null)
                {
                    continue;
                }
                ABiomeDataEntry entry = FindEntry(kv.Value, loc);
                if (entry == null)
                {
                    continue;
                }
                if (ApplyEntry(entry, loc))
                {
                    placed++;
                    if (placedTiles != null)
                    {
                        placedTiles.Add(kv.Key);
                    }
                }
            }

            if (placed == 0 && warnOnFailure)
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, string.Format("Biome {0} layer {1} instance {2} placed nothing", Biome.ID, ID, instanceIndex));
            }
            return placed;
        }

        /// <summary>
        /// The entry whose range holds the weight (the top of the range counts only at 1) and whose
        /// required terrain tags the location's current terrain has.
        /// </summary>
        protected ABiomeDataEntry FindEntry(float weight, ALocation loc)
        {
            foreach (ABiomeDataEntry entry in Entries)
            {
                bool inRange = weight >= entry.MinVal && (weight < entry.MaxVal || (entry.MaxVal >= 1f && weight >= 1f));
                if (!inRange)
                {
                    continue;
                }
                if (entry.RequiredTerrainTags != null && entry.RequiredTerrainTags.Count > 0)
                {
                    ATerrainType tt = loc.GetTerrainType();
                    bool hasAll = tt != null;
                    if (hasAll)
                    {
                        foreach (string tag in entry.RequiredTerrainTags)
                        {
                            if (!tt.Tags.Contains(AGame.SanitizeTag(tag)))
                            {
                                hasAll = false;
                                break;
                            }
                        }
                    }
                    if (!hasAll)
                    {
                        continue;
                    }
                }
                return entry;
            }
            return null;
        }

        protected bool ApplyEntry(ABiomeDataEntry entry, ALocation loc)
        {
            switch (entry.EntryType)
            {
                case BiomeDataEntryType.BDE_TERRAIN:
                    if (AMapController.Instance.GetTerrain(entry.Data) == null)
                    {
                        return false;
                    }
                    loc.TerrainType = entry.Data;
                    return true;
                case BiomeDataEntryType.BDE_TILE:
                    if (loc.GetTile() != null)
                    {
                        return false;
                    }
                    AMapController.Instance.CreateMapTile(entry.Data, loc.TileCoord, -1);
                    return true;
                case BiomeDataEntryType.BDE_UNIT:
                {
                    AEntityInfo info = AEntityInfoManager.Instance.Get(entry.Data);
                    if (info == null)
                    {
                        return false;
                    }
                    AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, null, loc), entry.Data, loc, -1, false);
                    return true;
                }
                default:
                    return false;
            }
        }

        /// <summary>
        /// The layer's settings for the map type, or the defaults (placed, multiplier 1) when it has none.
        /// </summary>
        public AMapTypeSettings GetMapTypeSettings(string mapTypeID)
        {
            if (MapTypeSettings != null && !string.IsNullOrEmpty(mapTypeID))
            {
                foreach (AMapTypeSettings settings in MapTypeSettings)
                {
                    if (string.Equals(settings.Name, mapTypeID, StringComparison.OrdinalIgnoreCase))
                    {
                        return settings;
                    }
                }
            }
            return new AMapTypeSettings();
        }

        public int GetRepeatCount(AMapTypeSettings settings, out int minCount)
        {
            float count = Repeat * settings.ScaleCountMultiplier;
            if (ScaleRepeatByMapSize)
            {
                count *= ABiomeManager.Instance.GetMapPlacementScaleFactor();
            }
            minCount = MinRepeat;
            return Mathf.Max(0, Mathf.RoundToInt(count));
        }

        /// <summary>
        /// Copies the imported layer's settings (not its index or import link).
        /// </summary>
        public void AddImportedLayer(ABiomeLayer importedLayer)
        {
            ID = importedLayer.ID;
            PlayerCountRange = importedLayer.PlayerCountRange;
            Report = importedLayer.Report;
            SpecialLayer = importedLayer.SpecialLayer;
            Tags = new List<string>(importedLayer.Tags);
            Generator = importedLayer.Generator;
            Repeat = importedLayer.Repeat;
            MinRepeat = importedLayer.MinRepeat;
            ScaleRepeatByMapSize = importedLayer.ScaleRepeatByMapSize;
            Entries = new List<ABiomeDataEntry>(importedLayer.Entries);
            MapTypeSettings = new List<AMapTypeSettings>();
            foreach (AMapTypeSettings settings in importedLayer.MapTypeSettings)
            {
                AMapTypeSettings copy = new AMapTypeSettings();
                copy.Clone(settings);
                MapTypeSettings.Add(copy);
            }
        }
    }
}
