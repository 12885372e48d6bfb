using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Random = System.Random;

namespace ElveNo {
    /// <summary>
    /// Holds one biome's settings and layers. Init must run before Create or CreatePerPlayer so
    /// layer indices are set and invalid layers are removed.
    /// </summary>
    public class ABiomeData
    {
        public static string cCenterAtStartLoc = "STARTLOC";

        public string ID;
        public float MapCoverage = 1.0f; // %coverage
        public Vector2 MapCoverageXY = new Vector2(1, 1); // if you want to say px/py looks different per player.
        public bool AutoPlace = true; // if you want to set these up manually (for now...).
        public string CenterAt = "";


        [System.Xml.Serialization.XmlArrayItemAttribute(ElementName = "Param")]
        public List<ABiomeDataParam> DefaultParams = new List<ABiomeDataParam>();

        [System.Xml.Serialization.XmlArrayItemAttribute(ElementName = "TextureLayer")]
        public List<ATerrainTextureLayerMapEntry> TextureLayerMap = new List<ATerrainTextureLayerMapEntry>();


        public ATileCoord Offset; // offset from (0,0) where we want this place.

        public Vector2 OffsetMapFrac; // offset from (0,0) only used if starting positions are all zeroed out. It will start X,Y% in from map top-left

        public int LocalTileRadius; // force an additional requirement that all "noise" is played from from this radius around
                                    // startpos. Used for biomes that you want to start the same way no matter what the map type is.

        public bool ApplyPerPlayer; // apply per player? This is your player terrain

        public bool RandomizeLayerOrder; // randomize decoration order? (if not, they apply in order they appear in this file/

        public BiomeDataStartPositionType StartPositions; // alternate between interior and exterior coords? in-only or ex-only?

        public StartPositionControls StartPositionKnobs; // a variable passed in from the climate manager.

        public bool Skip; // if you want a biome to exist + have layers that work but never be placed (for internal reuse only)

        [System.Xml.Serialization.XmlArrayItemAttribute(ElementName = "MapSizeInfo")]
        public List<ABiomeDataMapSizeInfo> MapSizeInfos;


        // optional sugar-coating: if you set this then each layer in this biome can set "IMPORTED" and it will grab the terrain variables
        // from this biome. This makes it easier to see all variables because they'll be in one place, and it means you can easily swap biomes on maps.
        public string LayerImportBiome;

        [System.Xml.Serialization.XmlArrayItemAttribute(ElementName = "Layer")]
        public List<ABiomeLayer> Layers;

        public List<ABiomeLayer> PendingAddLayers = new List<ABiomeLayer>(); // used for adding from code or other math sources

        // this is different from above because it's the entire biome, not individual variables.
        public ABiomeData ImportedBiome;

        //////////////////////////////////
        // Plugin support

        public string PlayerCountRange; // used by plugins (layers optionally have these but if we used it here then the whole biome can vanish)

        // These are things filled in by the biome manager by instantiating and then Init'ing a biome.
        public void Init() {
            // if we're allowing a biome level import, that imports the TextureLayerMap from that biome.
            if (!string.IsNullOrEmpty(LayerImportBiome)) {
                // Runs before the layers' Init so layers that import from this biome already see
                // the replaced TextureLayerMap and the ImportedBiome reference.
                DoImport(LayerImportBiome);
            }

            // Failed layers are collected and removed after the loop, because removing from Layers
            // while enumerating it would throw.
            List<ABiomeLayer> invalidLayers = new List<ABiomeLayer>();
            foreach (ABiomeLayer layer in Layers) {
                if (!layer.Init(this)) {
                    invalidLayers.Add(layer);
                }
            }
            
            // process pending add layers and add them.
            foreach (ABiomeLayer existingAddLayer in PendingAddLayers) {
                // Each pending layer is copied into a fresh layer through AddImportedLayer, and
                // the copy is added only if its Init succeeds; a failed pending layer is dropped.
                ABiomeLayer finalLayer = new ABiomeLayer();
                finalLayer.AddImportedLayer(existingAddLayer);
                if (finalLayer.Init(this)) {
                    Layers.Add(finalLayer);
                }
            }
            // Cleared so a second Init does not add the same pending layers again.
            PendingAddLayers.Clear();
            
            foreach (ABiomeLayer invalidLayer in invalidLayers) {
                Layers.Remove(invalidLayer);
            }
            
            // Indices are assigned after all removals and additions, so they run from 0 to Count-1
            // in list order and match the final Layers positions.
            int layerIndex = 0;
            foreach (ABiomeLayer layer in Layers) {
                layer.LayerIndex = layerIndex;
                ++layerIndex;
            }
        }

        /// <summary>
        /// Does nothing for per-player biomes; those are placed through CreatePerPlayer. sizeID is
        /// not read here.
        /// </summary>
        public void Create(string sizeID, string mapTypeID) {
            if (ApplyPerPlayer) {
                return;
            }

            bool exportPNGs = ABiomeManager.ExportLayerCreationToPNG();
            List<ATileCoord> pngTiles = exportPNGs ? new List<ATileCoord>() : null;

            // Layers are visited by index so that shuffling reorders only this list and leaves the
            // stored Layers order and LayerIndex values unchanged.
            List<int> layerIDs = new List<int>(Enumerable.Range(0, Layers.Count));

            if (RandomizeLayerOrder) {
                Random rng = new Random();
                // The Random is unseeded, so the order differs between runs even on the same map.
                layerIDs = layerIDs.OrderBy(a => rng.Next()).ToList();
            }

            // A whole-map biome always places from the origin, no matter what CenterAt says.
            Offset = new ATileCoord(0, 0);
            foreach (int layerID in layerIDs) {
                ABiomeLayer layer = Layers[layerID];
                
                // The per-layer PNG tile list is reused, so it is emptied before each layer.
                pngTiles?.Clear();
                
                if (!ABiomeLayer.PassesPlayerCountRange(layer.PlayerCountRange)) {
                    continue;
                }

                AMapTypeSettings mapTypeSettings = layer.GetMapTypeSettings(mapTypeID);
                if ( mapTypeSettings.Omit) {
                    continue;
                }

                if ( layer.SpecialLayer ) {
                    // A special layer is created once, as instance 0 with warnings off, and skips
                    // the repeat, min and report handling.
                    layer.Create(0, false, ref pngTiles, layer.LayerIndex);
                    if (exportPNGs) {
                        AMapToPNGHelper.ExportMapToPNG(this, layer, pngTiles);
                    }
                    continue;
                }

                int count = layer.GetRepeatCount(mapTypeSettings, out int min);
                int numRan = 0;
                // how many times before we make sure at least one placement occurs? (For example at least 1 in the first 2 iterations)
                int warnStart = count - 1;
                int numPlacedALayer = 0;
                
                if (layer.Report || mapTypeSettings.Report) {
                    ALogger.Log(LogType.LT_SUPPRESSED, $"{layer.ID} repeat={count}, min={min}, warn after={warnStart}.");
                }
                
                bool hasWarned = false;
                for (int i = 0; i < count; ++i) {
                    bool shouldWarn = false;
                    // When min is -1, every pass may warn until the first failed warned pass;
                    // otherwise warning starts only while successes are still short of min.
                    if (min == -1 || (numRan < min && i >= (count - warnStart))) {
                        shouldWarn = !hasWarned;
                    }
    
                    List<ATileCoord> placeTiles = exportPNGs ? new List<ATileCoord>() : null;
                    // The last argument is LayerIndex plus count, so layers with different repeat
                    // counts get different values here.
                    int numPlaced = layer.Create(i, shouldWarn, ref placeTiles, layer.LayerIndex + count);
                    numPlacedALayer += numPlaced;
    
                    // if we couldn't place it enough times the chance it will place are pretty low and we are likely to warn again
                    if (numPlaced <= 0) {
                        if (shouldWarn) {
                            // A failed warned pass stops further warnings, so a layer that keeps
                            // failing logs only once.
                            hasWarned = true; 
                        }
    
                        // stop if we reached max
                        if (min >= 0 && numRan >= min) {
                            break;
                        } 
                    } else {
                        if (placeTiles != null) {
                            pngTiles?.AddRange(placeTiles);
                        }
                        
                        ++numRan;
                    }
                }

                // numPlacedALayer adds up placed amounts, not successful passes, so one pass
                // placing 3 counts as 3 against min.
                if (numPlacedALayer < min) {
                    ALogger.LogWarning(LogType.LT_SUPPRESSED, $"{layer.ID} placed only {numPlacedALayer}, less than min of {min}");
                }

                if (layer.Report || mapTypeSettings.Report) {
                    if (numPlacedALayer == 0) {
                        ALogger.LogWarning(LogType.LT_SUPPRESSED, $"{layer.ID} unable to place anything.");
                    } else {
                        ALogger.Log(LogType.LT_SUPPRESSED, $"{layer.ID} placed {numPlacedALayer} times.");
                    }
                }
                
                if (exportPNGs) {
                    AMapToPNGHelper.ExportMapToPNG(this, layer, pngTiles);
                }

            }

            // The whole-world image is exported only when per-layer export is off, so the two
            // exports never both run.
            if (!exportPNGs && ABiomeManager.ExportBiomeCreationToPNG()) {
                AMapToPNGHelper.ExportWorldMapToPNG(ID, "Complete");
            }
        }

        // Create a biome using per-player mode. This implies a "one player per call" setup, with each layer offset
        // relative to the player's assigned starting location.
        public void CreatePerPlayer(APlayer forPlayer, int layerInstance, string mapTypeID) {
            // Whole-map biomes are skipped here; they are placed by Create.
            if (!ApplyPerPlayer) {
                return;
            }
            bool exportPNGs = ABiomeManager.ExportLayerCreationToPNG();
            
            // Looked up once per call, so every layer for this player shares the same start
            // location.
            ATileCoord startLoc = ABiomeManager.Instance.GetAssignedStartingLocation(forPlayer.PlayerNum);

            List<int> layerIDs = new List<int>(Enumerable.Range(0, Layers.Count));

            if (RandomizeLayerOrder) {
                Random rng = new Random();
                layerIDs = layerIDs.OrderBy(a => rng.Next()).ToList();
            }

            foreach (int layerID in layerIDs) {
                ABiomeLayer layer = Layers[layerID];
                if (!ABiomeLayer.PassesPlayerCountRange(layer.PlayerCountRange)) {
                    continue;
                }

                AMapTypeSettings mapTypeSettings = layer.GetMapTypeSettings(mapTypeID);
                if (mapTypeSettings.Omit) {
                    continue;
                }

                Offset = GetLayerOffset(layer, startLoc);
                
                int count = layer.GetRepeatCount(mapTypeSettings, out int min);
                List<ATileCoord> pngTiles = null;
                if (exportPNGs) {
                    pngTiles = new List<ATileCoord>();
                }
                for (int i = 0; i < count; ++i) {
                    // Warnings are always on, and the instance and the last argument both count up
                    // from the caller's values on each repeat. Min is read but not enforced here.
                    layer.Create(layerInstance + i, true, ref pngTiles, forPlayer.PlayerNum + i);
                }

                if (exportPNGs) {
                    AMapToPNGHelper.ExportMapToPNG(this, layer, pngTiles);
                }
            }
            
            if (!exportPNGs && ABiomeManager.ExportBiomeCreationToPNG()) {
                AMapToPNGHelper.ExportMapToPNG(this);
            }
        }

        // the same offset for all layers
        public ATileCoord GetLayerOffset(ABiomeLayer forLayer, ATileCoord startLoc) {
            // An exact, case-sensitive match on "STARTLOC" centres on the player's start; any
            // other value places from the origin.
            if ( CenterAt == cCenterAtStartLoc) {
                return startLoc;
            }

            return new ATileCoord(0, 0);
        }

        public static string cFromTexture = "FromTexture";
        public static string cImportFromSelf = "SELF";
        public static string cBiomeTileSpecialRoot = "SPECIAL_";
        public static string cBiomeTileSpecialAnyBonus = "ANYBONUS";


        /// <summary>
        /// Takes a name like "FromTexture-X" and uses the part after the first '-'. An unknown name
        /// returns 0, which looks the same as a real index 0.
        /// </summary>
        public int GetRealTextureIndex(string layerName) {
            string moddedLayerName = layerName;
            if ( moddedLayerName.StartsWith(cFromTexture) ) {
                moddedLayerName = AGame.Split(moddedLayerName, '-')[1];
            }
            for (int i = 0; i < TextureLayerMap.Count; ++i) {
                if (TextureLayerMap[i].ID == moddedLayerName) {
                    return TextureLayerMap[i].Index;
                }
            }
            return 0;
        }


        // this looks up an imported biome (by biome name) and takes over its texture layer map; layers can then
        // import from that biome, which keeps each layer decoupled from the others.
        protected void DoImport(string importFrom) {
            // If the lookup fails, ImportedBiome stays null and the texture map keeps its own
            // entries; the later import lookups then return null with a warning.
            ImportedBiome = ABiomeManager.Instance.ExtractBiome(importFrom);
            if (ImportedBiome == null) {
                Debug.LogWarningFormat("Biome {0} could not find biome {1} to import from!", ID, importFrom);
                return;
            }

            // Replaces the map instead of merging, so this biome's own TextureLayer entries are
            // dropped.
            TextureLayerMap.Clear();
            TextureLayerMap.AddRange(ImportedBiome.TextureLayerMap);
        }

        public bool HasMapSizeInfos() {
            return (MapSizeInfos != null && MapSizeInfos.Count > 0);
        }

        public BiomeDataStartPositionType GetStartPositionType(string sizeID) {
            // Expects MapSizeInfos to be non-null; call HasMapSizeInfos first. Entries marked
            // BIOME_START_UNDEFINED fall back to StartPositions.
            foreach (ABiomeDataMapSizeInfo entry in MapSizeInfos) {
                if ( entry.SizeID == sizeID && entry.StartPositionType != BiomeDataStartPositionType.BDSTART_NONE) {
                    return entry.StartPositionType;
                }
            }

            return StartPositions;
        }

        public ABiomeLayer GetImportLayer(string layerID) {
            if (ImportedBiome == null) {
                Debug.LogWarning("biome " + ID + " cannot import layer " + layerID + " because there is no import-biome set!");
                return null;
            }

            foreach ( ABiomeLayer layer in ImportedBiome.Layers) {
                // The first layer with a matching ID wins.
                if (layer.ID == layerID) {
                    return layer;
                }
            }
            Debug.LogWarning("GetImportLayer could not find layer " + layerID + " from imported biome " + ImportedBiome.ID);
            return null;
        }

        public List<ABiomeLayer> GetImportLayersFromTagAndBiome(string layerTag, string biomeDataName) {
            string sanitizedLayerID = AGame.SanitizeTag(layerTag);
            List<ABiomeLayer> layersWithTag = new List<ABiomeLayer>();

            // Uses GetBiome, not the ImportedBiome, so this works without LayerImportBiome. An
            // unknown name gives no null check here.
            ABiomeData importedBiome = ABiomeManager.Instance.GetBiome(biomeDataName);

            foreach (ABiomeLayer layer in importedBiome.Layers) {
                if (layer.Tags.Contains(sanitizedLayerID)) {
                    layersWithTag.Add(layer);
                }
            }
            return layersWithTag;
        }

        // grab layers from this array, filtered by tags they have set.
        public List<ABiomeLayer> GetImportLayersFromTag(string layerTag) {
            if (ImportedBiome == null) {
                Debug.LogWarning("biome " + ID + " cannot import layers from tag " + layerTag + " because there is no import-biome set!");
                return null;
            }

            string sanitizedLayerID = AGame.SanitizeTag(layerTag);
            List<ABiomeLayer> layersWithTag = new List<ABiomeLayer>();

            foreach (ABiomeLayer layer in ImportedBiome.Layers) {
                if (layer.Tags.Contains(sanitizedLayerID)) {
                    layersWithTag.Add(layer);
                }
            }
            return layersWithTag;
        }

        /// <summary>
        /// Pending layers are copied and checked on the next Init; direct adds skip Init and do not
        /// get a LayerIndex until Init runs again.
        /// </summary>
        public void AddMultipleLayers(List<ABiomeLayer> layersToAdd, bool pendingAdd) {
            if (pendingAdd) {
                PendingAddLayers.AddRange(layersToAdd);
            } else {
                Layers.AddRange(layersToAdd);
            }
        }
    }
}
