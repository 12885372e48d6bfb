/// <summary>
/// The biome manager is a singleton gameobject that has information about all the biomes in the game.
/// </summary>


using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.IO;

namespace ElveNo
{
    public class ABiomeManager : MonoBehaviour
    {
        // Instance getter
        public static ABiomeManager Instance;
        private void Awake()
        {
            // The last ABiomeManager to run Awake becomes Instance; any access through Instance
            // before an Awake has run finds it null.
            Instance = this;
        }

        //Temp access to text assets
        public List<ATextAssetWrapper> BiomeFiles;
        /// <summary>
        /// Read by LoadGeneratorsFromXML, which must run before GetGeneratorFromXML can return
        /// anything.
        /// </summary>
        public TextAsset GeneratorXML;
        /// <summary>
        /// Base size table; entries are matched by SizeID ignoring case, and a zero Width, Height
        /// or MaxPlayers in an entry means keep the value already present.
        /// </summary>
        public List<ABiomeDataMapSizeInfo> DefaultMapSizes = new List<ABiomeDataMapSizeInfo>();

        /// <summary>
        /// Set by LoadBiomeSet only after the XML has been parsed.
        /// </summary>
        public string CurrentBiomeSetName;
        public string DefaultMapSizeID = "Medium";
        public string DefaultBiomeSetID = "";

        /// <summary>
        /// Applied whenever a resolved or default size ends up with MaxPlayers of 0.
        /// </summary>
        public int DefaultMaxPlayers = 8;

        /// <summary>
        /// GetNextNoiseSeed hands out this value and then increments it, so after
        /// SetNextNoiseSeed(5) successive calls return 5, 6, 7.
        /// </summary>
        protected int NextNoiseSeed;

        /// <summary>
        /// Clamp bounds applied by UpdateMapSizeInfo: a width below 30 becomes 30 and one above 200
        /// becomes 200, each with a warning.
        /// </summary>
        public int MinMapWidth = 30;
        public int MinMapHeight = 30;
        public int MaxMapWidth = 200;
        public int MaxMapHeight = 200;

        /// <summary>
        /// Keyed by each ABiomeData.ID with the dictionary's default case-sensitive comparer;
        /// rebuilt on every successful LoadBiomeSet.
        /// </summary>
        public Dictionary<string, ABiomeData> Biomes = new Dictionary<string, ABiomeData>();
        /// <summary>
        /// Maps player number, starting at 1, to start tile; once filled, GetStartingTilePositions
        /// returns these values instead of generating new ones.
        /// </summary>
        public Dictionary<int, ATileCoord> AssignedStartingPositions = new Dictionary<int, ATileCoord>();

        /// <summary>
        /// Maps ID to generator across all XML generator kinds; on a duplicate ID the first one
        /// added is kept.
        /// </summary>
        public Dictionary<string, IMapGenerator> MapGenerators = new Dictionary<string, IMapGenerator>();

        /// <summary>
        /// Static, so it is shared by every instance; the Export methods compare it by enum order,
        /// so any level at or above a threshold turns that export on.
        /// </summary>
        public static AMapGenDebugStyle MapGenDebugStyle;


        /// <summary>
        /// Replaced wholesale by LoadGeneratorsFromXML, which fills MapGenerators from its lists.
        /// </summary>
        protected AMapGeneratorContainer GeneratorContainer = new AMapGeneratorContainer();

        protected TextAsset GetBiomeSetTextAsset(string biomeID)
        {
            // Linear scan; the first entry whose ID matches ignoring case wins, and null means no
            // such set.
            foreach(var current in BiomeFiles)
            {
                if(current.ID.Equals(biomeID, StringComparison.OrdinalIgnoreCase))
                {
                    return current.Asset;
                }
            }
            return null;
        }

        public List<string> GetAllMapSizeIDs()
        {
            List<string> retVal = new List<string>();
            // The returned IDs keep the order of DefaultMapSizes, duplicates included.
            foreach(var current in DefaultMapSizes)
            {
                retVal.Add(current.SizeID);
            }
            return retVal;
        }

        public ABiomeDataMapSizeInfo GetDefaultMapSizeInfo()
        {
            foreach (var current in DefaultMapSizes)
            {
                if (current.SizeID.Equals(DefaultMapSizeID, StringComparison.OrdinalIgnoreCase))
                {
                    // The MaxPlayers fallback below is set on this new object, leaving the
                    // DefaultMapSizes entry itself unchanged.
                    ABiomeDataMapSizeInfo retVal = new ABiomeDataMapSizeInfo(current);
                    if (retVal.MaxPlayers == 0)
                    {
                        retVal.MaxPlayers = DefaultMaxPlayers;
                    }
                    return retVal;
                }
            }
            // Used only when DefaultMapSizeID matches no entry; these fixed values skip the
            // min/max clamping.
            return new ABiomeDataMapSizeInfo { Width = 84, Height = 54, MaxPlayers = 8, SizeID = DefaultMapSizeID };
        }

        public void SetNextNoiseSeed(int nextSeed)
        {
            NextNoiseSeed = nextSeed;
        }

        public int GetNextNoiseSeed()
        {
            return NextNoiseSeed++;
        }

        /// <summary>
        /// A null mapSizeInfo is replaced with a new one, so callers get the result through the ref
        /// even when they pass null.
        /// </summary>
        public bool ResolveMapSizeInfo(string biomeSetName, string mapSizeID, ref ABiomeDataMapSizeInfo mapSizeInfo)
        {
            if(mapSizeInfo == null )
            {
                mapSizeInfo = new ABiomeDataMapSizeInfo();
            }
            mapSizeInfo.SizeID = mapSizeID;
            // Defaults are applied first so that a biome override only needs the fields it
            // changes. For example, a default Medium of 84x54 plus a biome Medium with Width 100
            // and Height 0 yields 100x54.
            bool foundMatch = UpdateMapSizeInfo(DefaultMapSizes, mapSizeID, ref mapSizeInfo);

            // Want to include overrides by biome here
            foreach (var current in Biomes.Values)
            {
                // Only the first biome in dictionary order that has any size infos is used. Its
                // result replaces foundMatch, so a size found in the defaults but missing from
                // that biome still returns false.
                if(current.HasMapSizeInfos())
                {
                    foundMatch = UpdateMapSizeInfo(current.MapSizeInfos, mapSizeID, ref mapSizeInfo);
                    break;
                }
            }
            return foundMatch;
        }

        protected bool UpdateMapSizeInfo(List<ABiomeDataMapSizeInfo> mapSizeInfos, string mapSizeID, ref ABiomeDataMapSizeInfo finalMapSizeInfo)
        {
            bool foundMatch = false;
            foreach (var current in mapSizeInfos)
            {
                // IDs are compared ignoring case, and only the first matching entry is applied.
                if (current.SizeID.Equals(mapSizeID, StringComparison.OrdinalIgnoreCase))
                {
                    if (current.Width != 0)
                    {
                        finalMapSizeInfo.Width = current.Width;
                    }
                    if (current.Height != 0)
                    {
                        finalMapSizeInfo.Height = current.Height;
                    }
                    if (current.MaxPlayers != 0)
                    {
                        finalMapSizeInfo.MaxPlayers = current.MaxPlayers;
                    }
                    foundMatch = true;
                    break;
                }
            }
            // The fallback and clamping below run even when no entry matched, so an all-zero new
            // info comes out as 30x30 with DefaultMaxPlayers players.
            if (finalMapSizeInfo.MaxPlayers == 0)
            {
                finalMapSizeInfo.MaxPlayers = DefaultMaxPlayers;
            }
            // For example, a width of 250 is logged and set to MaxMapWidth (200), and a width of
            // 12 becomes MinMapWidth (30).
            if (finalMapSizeInfo.Width < MinMapWidth)
            {
                ALogger.LogWarning(string.Format("BiomeManager: Unusual width size for {0}: {1}. Resetting to {2}", mapSizeID, finalMapSizeInfo.Width, MinMapWidth));
                finalMapSizeInfo.Width = MinMapWidth;
            }
            else if (finalMapSizeInfo.Width > MaxMapWidth)
            {
                ALogger.LogWarning(string.Format("BiomeManager: Unusual width size for {0}: {1}. Resetting to {2}", mapSizeID, finalMapSizeInfo.Width, MaxMapWidth));
                finalMapSizeInfo.Width = MaxMapWidth;
            }
            if (finalMapSizeInfo.Height < MinMapHeight)
            {
                ALogger.LogWarning(string.Format("BiomeManager: Unusual height size for {0}: {1}. Resetting to {2}", mapSizeID, finalMapSizeInfo.Height, MinMapHeight));
                finalMapSizeInfo.Height = MinMapHeight;
            }
            else if (finalMapSizeInfo.Height > MaxMapHeight)
            {
                ALogger.LogWarning(string.Format("BiomeManager: Unusual height size for {0}: {1}. Resetting to {2}", mapSizeID, finalMapSizeInfo.Height, MaxMapHeight));
                finalMapSizeInfo.Height = MaxMapHeight;
            }
            return foundMatch;
        }

        public List<string> GetAllBiomeSetIDs(bool includeHidden = false)
        {
            List<string> retVal = new List<string>();
            foreach (var current in BiomeFiles)
            {
                // Hidden sets are skipped unless includeHidden is true; the order follows
                // BiomeFiles.
                if (!current.HideFromUI || includeHidden)
                {
                    retVal.Add(current.ID);
                }
            }
            return retVal;
        }

        public bool LoadBiomeSet(string biomeSetID)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<ABiomeData>));

            List<ABiomeData> allBiomes;
            TextAsset biomeAsset = GetBiomeSetTextAsset(biomeSetID);
            // A missing or empty asset returns false before Biomes is touched, so the previously
            // loaded set stays active.
            if (biomeAsset == null || string.IsNullOrEmpty(biomeAsset.text))
            {
                ALogger.LogWarning("Unable to Load BiomeSet " + biomeSetID);
                return false;
            }
            // A deserialization error surfaces as an exception here, before CurrentBiomeSetName or
            // Biomes are changed.
            using (Stream stream = AGame.GenerateStreamFromString(biomeAsset.text))
            {
                allBiomes = serializer.Deserialize(stream) as List<ABiomeData>; ;
            }
            CurrentBiomeSetName = biomeSetID;
            // The old biomes are dropped only after parsing succeeded; a repeated ID in the file
            // makes Add throw partway through, leaving a partly filled dictionary.
            Biomes.Clear();
            for(int cb=0;cb< allBiomes.Count; cb++)
            {
                Biomes.Add(allBiomes[cb].ID, allBiomes[cb]);
                // Init runs after each biome is added to Biomes, one biome at a time in file
                // order.
                allBiomes[cb].Init();
            }

            return true;
        }

        // R = get Xml Text from a given biomeSet (biomeFile), from there, extract BiomeData from the given biome.  blah.

        public ABiomeData ExtractBiome(string fromBiome, string biomeID = "")
        {
            // Parses the set again without touching Biomes; fromBiome must name an existing set
            // with an asset, because the asset's text is read directly.
            XmlSerializer serializer = new XmlSerializer(typeof(List<ABiomeData>));

            List<ABiomeData> allBiomes;

            using (Stream stream = AGame.GenerateStreamFromString(GetBiomeSetTextAsset(fromBiome).text))
            {
                allBiomes = serializer.Deserialize(stream) as List<ABiomeData>; ;
            }

            foreach(var current in allBiomes)
            {
                // An empty biomeID returns the first biome in the file; otherwise IDs are compared
                // exactly, with case, unlike the set lookup.
                if(string.IsNullOrEmpty(biomeID) || current.ID == biomeID )
                {
                    return current;
                }
            }
            return null;
        }

        public ABiomeData GetBiome(string biomeName)
        {
            // The two warnings separate "nothing loaded yet" from "unknown name", and both cases
            // return null.
            if (Biomes.Count == 0)
            {
                ALogger.LogWarningFormat("GetBiome for {0} called but no biomes loaded yet", biomeName);
                return null;
            }
            if (Biomes.ContainsKey(biomeName))
            {
                return Biomes[biomeName];
            }
            else
            {
                ALogger.LogWarningFormat("GetBiome for {0}, no such biome found", biomeName);
            }

            return null;
        }

        public ATileCoord GetAssignedStartingLocation(int playerNum)
        {
            if (AssignedStartingPositions.ContainsKey(playerNum))
            {
                return AssignedStartingPositions[playerNum];
            }
            ALogger.LogWarningFormat("Could not fnid assigned starting location for player {0}", playerNum);
            // After the warning, an unassigned player gets tile (0, 0).
            return new ATileCoord(0, 0);
        }

        public List<ATileCoord> GetStartingTilePositions(string sizeID)
        {
            List<ATileCoord> retVal = new List<ATileCoord>();

            // Maybe the biome set has already defined where the players start?
            if(AssignedStartingPositions.Keys.Count > 0 )
            {
                foreach( ATileCoord current in AssignedStartingPositions.Values)
                {
                    retVal.Add(current);
                }
                return retVal;
            }

            if(Biomes.Count == 0)
            {
                ALogger.LogWarning("Cannot find start positions with no biomes loaded");
                // Returns null here but a list on the other paths, so callers must handle both.
                return null;
            }

            StartPositionControls positionControls = new StartPositionControls();

            BiomeDataStartPositionType type = BiomeDataStartPositionType.BDSTART_NONE;
            // The first biome in dictionary order whose type for sizeID is not BDSTART_NONE
            // decides the method, and only that biome's StartPositionKnobs are kept.
            foreach (var current in Biomes.Values)
            {
                type = current.GetStartPositionType(sizeID);
                if(type != BiomeDataStartPositionType.BDSTART_NONE)
                {
                    positionControls = current.StartPositionKnobs;
                    break;
                }
            }
            if(type == BiomeDataStartPositionType.BDSTART_NONE)
            {
                ALogger.Log("No biome set controls starting position, using random");
                type = BiomeDataStartPositionType.BDSTART_RANDOM;
            }

            if (type == BiomeDataStartPositionType.BDSTART_RANDOM)
            {
                retVal = AMapController.Instance.GenerateStartPositionsRandom();
            }
            else if(type == BiomeDataStartPositionType.BDSTART_SEPARATED)
            {
                // Only the separated method receives the controls; the random and halves calls
                // take no arguments.
                retVal = AMapController.Instance.GenerateStartPositionSeparated(positionControls);
            }
            else if(type == BiomeDataStartPositionType.BDSTART_HALVES)
            {
                retVal = AMapController.Instance.GenerateStartPositionHalves();
            }


            // Keys run from 1 to n in list order; Add cannot collide, because this point is
            // reached only when the dictionary was empty.
            int playerNum = 1;  // Not index, so starts at 1
            foreach (ATileCoord current in retVal)
            {
                AssignedStartingPositions.Add(playerNum, current);
                playerNum++;
            }
            // A count mismatch is only logged; the positions stay assigned.
            if(AssignedStartingPositions.Keys.Count != AGame.Instance.GetRealPlayerCount(true))
            {
                ALogger.LogWarningFormat("assigned {0} start positions but {1} real players!", AssignedStartingPositions.Keys.Count, AGame.Instance.GetRealPlayerCount(true));
            }
            return retVal;
        }

        public void LoadGeneratorsFromXML()
        {
            // GeneratorXML must be assigned; the parsed container replaces GeneratorContainer
            // before the registry is rebuilt.
            TextAsset xmlFile = GeneratorXML;
            using (Stream stream = AGame.GenerateStreamFromString(xmlFile.text))
            {
                XmlSerializer mapSizeDeserializer = new XmlSerializer(typeof(AMapGeneratorContainer));
                GeneratorContainer = mapSizeDeserializer.Deserialize(stream) as AMapGeneratorContainer;
            }

            MapGenerators.Clear();
            // The kinds are added in this order: clusters, patterns, terrain selectors,
            // landmasses, lines, customs. On an ID shared across kinds, the earlier kind keeps the
            // slot and the later one is only logged.
            foreach(var current in GeneratorContainer.MapGenClusters)
            {
                if(MapGenerators.ContainsKey(current.ID))
                {
                    ALogger.LogWarning("Map generator ID collision " + current.ID + "!");
                }
                else
                {
                    MapGenerators.Add(current.ID, current);
                }
            }
            foreach (var current in GeneratorContainer.MapGenPatterns)
            {
                if (MapGenerators.ContainsKey(current.ID))
                {
                    ALogger.LogWarning("Map generator ID collision " + current.ID + "!");
                }
                else
                {
                    MapGenerators.Add(current.ID, current);
                }
            }
            foreach (var current in GeneratorContainer.MapGenTerrainSelectors)
            {
                if (MapGenerators.ContainsKey(current.ID))
                {
                    ALogger.LogWarning("Map generator ID collision " + current.ID + "!");
                }
                else
                {
                    MapGenerators.Add(current.ID, current);
                }
            }
            foreach (var current in GeneratorContainer.MapGenLandmasses)
            {
                if (MapGenerators.ContainsKey(current.ID))
                {
                    ALogger.LogWarning("Map generator ID collision " + current.ID + "!");
                }
                else
                {
                    MapGenerators.Add(current.ID, current);
                }
            }
            foreach (var current in GeneratorContainer.MapGenLines)
            {
                if (MapGenerators.ContainsKey(current.ID))
                {
                    ALogger.LogWarning("Map generator ID collision " + current.ID + "!");
                }
                else
                {
                    MapGenerators.Add(current.ID, current);
                }
            }
            foreach (var current in GeneratorContainer.MapGenCustoms)
            {
                if (MapGenerators.ContainsKey(current.ID))
                {
                    ALogger.LogWarning("Map generator ID collision " + current.ID + "!");
                }
                else
                {
                    MapGenerators.Add(current.ID, current);
                }
            }
        }

        public IMapGenerator GetGeneratorFromXML(string generatorName)
        {
            // Case-sensitive lookup; unknown names return null with no warning.
            if( MapGenerators.ContainsKey(generatorName))
            {
                return MapGenerators[generatorName];
            }
            else
            {
                return null;
            }
        }


        public float GetMapPlacementScaleFactor()
        {
            // Gives the map's tile count relative to a 100x100 map: 84x54 gives 4536/10000 =
            // 0.4536, and 200x200 gives 4.0.
            float standardSize = 10000;
            float mapSize = AMapController.Instance.Width * AMapController.Instance.Height;
            return (mapSize/standardSize);
        }

        public ATileCoord GetOffsetTileCoord(ATileCoord c, AMapGenAnchor useAnchor)
        {
            // Apply variance
            Vector2 generatorAnchor = useAnchor.Offset;
            // Variance is rolled only when at least one axis is positive; each axis then shifts by
            // a random amount between -Variance and +Variance.
            if (useAnchor.Variance.x > 0 || useAnchor.Variance.y > 0)
            {
                // Give randomish variance.
                float variance = UnityEngine.Random.Range(0, 2.0f * useAnchor.Variance.x) - useAnchor.Variance.x;
                generatorAnchor.x += variance;

                variance = UnityEngine.Random.Range(0, 2.0f * useAnchor.Variance.y) - useAnchor.Variance.y;
                generatorAnchor.y += variance;
            }

            // The offset is a fraction of half the map size, floored. With width 84, Offset.x 0.5
            // gives floor(21) = 21 and -0.5 gives -21; the result is not clamped to the map.
            int offsetX = Mathf.FloorToInt(AMapController.Instance.Width * 0.5f * generatorAnchor.x);
            int offsetY = Mathf.FloorToInt(AMapController.Instance.Height * 0.5f * generatorAnchor.y);
            return new ATileCoord(c.X + offsetX, c.Y + offsetY);
        }

        public ATileCoord SelectValidAnchorCoordByTerrainType(ATileCoord c, AMapGenAnchor useAnchor, string placementTerrain)
        {
            int safetyCount = 0;
            int safetyMax = 1000;
            // Each try draws a fresh offset. With zero variance every try gives the same coord, so
            // the loop either succeeds at once or spends all 1000 tries.
            while (safetyCount < safetyMax)
            {
                safetyCount++;
                ATileCoord testCoord = GetOffsetTileCoord(c, useAnchor);
                ALocation loc = AMapController.Instance.GetLocation(testCoord);
                // Off-map coords, which have a null location, still use up a try.
                if (loc == null)
                {
                    continue;
                }
                else if (loc.GetTerrainType().ID == placementTerrain)
                {
                    return testCoord;
                }
            }
            ALogger.LogWarning(string.Format("Could not find valid anchor coord on terrain {0} after {1} attempts!", placementTerrain, safetyCount));
            // Callers must check for the invalid coord that MakeInvalid returns.
            return ATileCoord.MakeInvalid();
        }

        public ATileCoord SelectValidAnchorCoordAvoidTag(ATileCoord c, AMapGenAnchor useAnchor, string avoidTerrainTag, int avoidDist)
        {
            int safetyCount = 0;
            int safetyMax = 100;
            // The tag is sanitized once, so every CountLocationsInAreaByTerrainTag call uses the
            // same form.
            avoidTerrainTag = AGame.SanitizeTag(avoidTerrainTag);
            while (safetyCount < safetyMax)
            {
                safetyCount++;
                ATileCoord testCoord = GetOffsetTileCoord(c, useAnchor);
                if (AMapController.Instance.GetLocation(testCoord) == null)
                {
                    continue;
                }
                else if (AMapController.Instance.CountLocationsInAreaByTerrainTag(testCoord, avoidDist, avoidTerrainTag,true) <= 0)
                {
                    return testCoord;
                }
            }
            return ATileCoord.MakeInvalid();
        }

        public static bool ExportLayerCreationToPNG()
        {
            // Thresholds by enum order: layers need MGD_DumpMajorStagesAndLayers or above, biomes
            // need MGD_DumpMajorStages or above, and noise needs MGD_DumpMajorStagesLayersAndNoise
            // or above.
            return MapGenDebugStyle >= AMapGenDebugStyle.MGD_DumpMajorStagesAndLayers;
        }
        public static bool ExportBiomeCreationToPNG()
        {
            return MapGenDebugStyle >= AMapGenDebugStyle.MGD_DumpMajorStages;
        }
        public static bool ExportLayerNoiseToPNG()
        {
            return MapGenDebugStyle >= AMapGenDebugStyle.MGD_DumpMajorStagesLayersAndNoise;
        }
    }
}
