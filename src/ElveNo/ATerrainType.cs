/*
 * Describes one terrain type read from XML: its tags, numeric and string data, transitions to
 * other terrains, texture layer variations, contour-based heights and minimap colors. Init must
 * run after deserialization, because every data lookup and the color caches are filled from
 * DataValues there. SetCurrentBiome then prepares the variations and transitions for a biome and
 * loads the contour textures that texture-based heights read. Height queries go from
 * GetTerrainHeight through the static GetTerrainHeightForLocation, which uses the location's own
 * terrain type, into GetTerrainHeightFromWorldPos. That last step scales contour noise or texture
 * strength between ContourHeightMin and ContourHeightMax, and transitions blend the result with
 * the neighbouring location's height.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using System.Linq;
using UnityEngine;

namespace ElveNo {
  public class ATerrainType {

    public static string cTerrainMoveCost = "MoveCost";
    public static string cTerrainExpansionCost = "ExpansionCost";

    /// <summary>
    /// IsResourceTileTypeValid appends this terrain's ID to form the tag a resource tile type must
    /// carry; for example, ID "Forest" gives "ValidTileResourceTerrain-Forest".
    /// </summary>
    public static string cValidTileResourceTerrainRoot = "ValidTileResourceTerrain-";

    public static string cTerrainTagLand = "Land";
    public static string cTerrainTagCanProspect = "CanProspect";
    public static string cTerrainTagInvalidPlayerStartAdjacent = "InvalidPlayerStartAdjacent";
    public static string cTerrainTagLimitNearPlayerStart = "LimitNearPlayerStart";
    public static string cTerrainTagUseWaterHexOverlay = "UseWaterHexOverlay";
    public static string cTerrainTagMountain = "Mountain";

    /// <summary>
    /// Used as the key when a destination terrain stores the inverted transition back to this
    /// terrain, to build the resource tag, in log messages and for battlefield sprite lookups.
    /// </summary>
    public string ID;

    /// <summary>
    /// May be missing from the XML; the sprite getters create a default instance on first use.
    /// </summary>
    [XmlElement(ElementName = "BattlefieldTerrain")]
    public ABattlefieldTerrain Battlefield;

    public string WorkerEntryPrefab;

    /// <summary>
    /// HasTag matches these entries by exact, case-sensitive string equality.
    /// </summary>
    [XmlArrayItem(ElementName = "Tag")]
    public List<string> Tags = new List<string>();

    public bool NoiseBlendLayerWeights;

    public bool UseBlendWeightByHeight;

    public bool ApplySmoothing;

    public bool FlattenEdges;

    public int MaxVariations;

    public int LayerVariations;

    /// <summary>
    /// Sets how many contour textures are loaded and the range of each location's ContourVariation;
    /// zero or less turns both off.
    /// </summary>
    public int ContourVariations;

    public string LayersFromTexture;

    public string ContourFromTexture;
    public string ContourNoiseName;
    private FastNoiseUnity ContourNoise;
    /// <summary>
    /// The minimum is the height when contour strength is 0 and the maximum the height at strength
    /// 1; the height scales linearly in between.
    /// </summary>
    public float ContourHeightMin;
    public float ContourHeightMax;

    public string MinimapColor;

    public string MapGenColor;

    private Color MinimapColorCache;
    private Color MapGenColorCache;
    /// <summary>
    /// Set only by SetMinimapColor; until then GetMinimapColor returns cyan for any terrain that
    /// has a MinimapColor.
    /// </summary>
    private bool MinimapColorCacheSet = false;

    [XmlArrayItem(ElementName = "Variation")]
    public List<ATerrainVariation> TerrainVariations = new List<ATerrainVariation>();

    public string BlendLayerNoiseName;
    private FastNoiseUnity BlendLayerNoise;

    /// <summary>
    /// Filled only by SetupDataDictionary: values that parse as floats go here, all others go to
    /// StringDataDict.
    /// </summary>
    protected Dictionary<string, float> DataDict = new Dictionary<string, float>();
    protected Dictionary<string, string> StringDataDict = new Dictionary<string, string>();


    /// <summary>
    /// Raw "key,value" strings from XML, parsed into the two dictionaries by SetupDataDictionary.
    /// </summary>
    [XmlArrayItem(ElementName = "Data")]
    public List<string> DataValues = new List<string>();

    /// <summary>
    /// Keyed by destination terrain ID, so there is at most one transition per destination;
    /// AddTransition resolves duplicates.
    /// </summary>
    protected Dictionary<string, ATerrainTransition> Transitions = new Dictionary<string, ATerrainTransition>();
    [XmlArrayItem(ElementName = "DecorLayer")]
    public List<ATerrainDecorLayer> Decor = new List<ATerrainDecorLayer>();

    public float InnerRadiusLength = 4.936f;
    /// <summary>
    /// While true, GetTerrainHeightForLocation returns FlatHeight and never reads contour settings.
    /// </summary>
    public bool UseFlatHeight = true;
    public float FlatHeight = 0.4f;

    /// <summary>
    /// Stays null until CreateContourVariations runs; GetContourTexture indexes it directly.
    /// </summary>
    private Texture2D[] CachedContourTextures;

    public void Init() {
      // Both dictionaries are cleared first, so calling Init again rebuilds them from DataValues
      // instead of adding to them.
      SetupDataDictionary();
    }

    public float GetData(string dataKey, float defaultVal = 0f) {
      // A key whose value was not numeric is stored only as string data, so here it yields
      // defaultVal.
      if (DataDict.ContainsKey(dataKey)) {
        return DataDict[dataKey];
      } else {
        return defaultVal;
      }
    }

    public bool HasData(string dataKey) {
      if (DataDict.ContainsKey(dataKey)) {
        return true;
      }
      return false;
    }

    public string GetStringData(string dataKey) {
      // Returns an empty string when the key is missing; HasStringData tells a missing key from an
      // empty value.
      if (StringDataDict.ContainsKey(dataKey)) {
        return StringDataDict[dataKey];
      } else {
        return "";
      }
    }

    public bool HasStringData(string dataKey) {
      if (StringDataDict.ContainsKey(dataKey)) {
        return true;
      }
      return false;
    }

    public Dictionary<string, float> GetDataTable(string tablePrefix) {
      // Keys are matched with a plain prefix test and then split on ':'. For example, the entry
      // "Yield:Wheat,2" with prefix "Yield" gives {"Wheat": 2}. Any key that does not split into
      // exactly two parts is logged and skipped.
      Dictionary<string, float> retVal = new Dictionary<string, float>();
      foreach (string key in DataDict.Keys) {
        if (key.StartsWith(tablePrefix)) {
          List<string> strs = AGame.Split(key, ':');
          if (strs.Count != 2) {
            ALogger.LogWarningFormat("malformed terrain data table entry {0}", key);
            continue;
          }
          retVal.Add(strs[1], DataDict[key]);
        }
      }
      return retVal;
    }

    public Dictionary<string, float> GetDataDict() {
      // Returns the live dictionary, not a copy, so changes made by a caller are seen by GetData
      // and HasData.
      return DataDict;
    }

    protected void SetupDataDictionary() {
      // Each entry must split on ',' into exactly two parts. For example, "MoveCost,2" stores 2 in
      // DataDict and "Sound,river" stores "river" in StringDataDict. Parsing uses the invariant
      // culture, so "0.5" reads the same on any locale. For a repeated key the first value is kept
      // and the rest are logged. A key can sit in both dictionaries if it appears once with a
      // numeric value and once without.
      DataDict.Clear();
      StringDataDict.Clear();
      foreach (string dataValRaw in DataValues) {
        List<string> dataParams = AGame.Split(dataValRaw, ',');
        if (dataParams.Count != 2) {
          ALogger.LogWarningFormat("Malformed data {1} in terrain type {0}!", ID, dataValRaw);
          continue;
        }
        string dataKey = dataParams[0];
        float dataVal = 0f;
        if (!float.TryParse(dataParams[1], NumberStyles.Float, CultureInfo.InvariantCulture, out dataVal)) {
          if (StringDataDict.ContainsKey(dataKey)) {
            ALogger.LogWarningFormat("Terrain type {0} contains duplicate data key {1}!", ID, dataKey);
            continue;
          } else {
            StringDataDict.Add(dataKey, dataParams[1]);
          }
          continue;
        }
        if (DataDict.ContainsKey(dataKey)) {
          ALogger.LogWarningFormat("Terrain type {0} contains duplicate data key {1}!", ID, dataKey);
          continue;
        }
        DataDict.Add(dataKey, dataVal);
      }
      // Init therefore also fills the color caches, so GetMinimapColor stops returning its cyan
      // placeholder.
      SetMinimapColor();
    }

    public void SetMinimapColor() {
      // The flag is set before the hex strings are converted, so the caches count as set whatever
      // the conversion yields.
      MinimapColorCacheSet = true;
      Color minimapColor = AGame.GetColorFromHex(MinimapColor);
      MinimapColorCache = minimapColor;
      Color mapGenColor = AGame.GetColorFromHex(MapGenColor);
      MapGenColorCache = mapGenColor;
    }

    /// <summary>
    /// Checks if tag exists. The special case "+0" basically means "no tag"
    /// </summary>
    public bool HasTag(string rawTag) {
      // Only one leading '+' is removed, so "+Land" and "Land" match the same tag.
      string tagVal = rawTag;
      if (tagVal.StartsWith("+")) {
        tagVal = tagVal.Remove(0, 1);
      }
      foreach (string tag in Tags) {
        if (tag == tagVal) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Return our scriptable battle banner sprite
    /// </summary>
    public Sprite GetBattleBannerSprite() {
      // Creating a default here lets both sprite getters run for terrains that define no
      // battlefield.
      if (Battlefield == null) {
        Battlefield = new ABattlefieldTerrain();
      }
      return Battlefield.GetBannerSprite(ID);
    }

    /// <summary>
    /// Return our scriptable battlefield sprite
    /// </summary>
    public Sprite GetBattlefieldSprite() {
      if (Battlefield == null) {
        Battlefield = new ABattlefieldTerrain();
      }
      return Battlefield.GetBattlefieldSprite(ID);
    }

    /// <summary>
    /// For debugging data overlays: Gets a list of keys for data we can overlay this terrain with
    /// </summary>
    public List<string> GetDefaultDataOverlayKeys() {
      // Collects the part after the colon for keys of the form "<cTileData>:<text starting with
      // cWorkable>", with no repeats.
      List<string> dataKeys = new List<string>();
      foreach (string dataID in DataDict.Keys) {
        List<string> dataComponents = AGame.Split(dataID, ':');
        // TileData with type workable, including tiles such as wilderness, virgin, stripped
        if (dataComponents.Count == 2 && dataComponents[0] == AEntityTile.cTileData && dataComponents[1].StartsWith(AWorkerManager.cWorkable)) {
          // Get tile type ID/key, e.g. the "Wheat" in "Workable:Wheat"
          string entityKey = dataComponents[1];
          if (!dataKeys.Contains(entityKey)) {
            dataKeys.Add(dataComponents[1]);
          }
        }
      }
      return dataKeys;
    }

    public bool IsResourceTileTypeValid(string tileTypeID, int forPlayer) {
      // An unknown tile type ID is logged and treated as invalid.
      AEntityInfo ei = AEntityInfoManager.Instance.Get(tileTypeID);
      if (ei == null) {
        ALogger.LogWarning(string.Format("IsResourceTileTypeValid called on invalid tile type {0}, player {1}", tileTypeID, forPlayer));
        return false;
      }
      return IsResourceTileTypeValid(ei, forPlayer);
    }

    public bool IsResourceTileTypeValid(AEntityInfo ei, int forPlayer) {
      // A forPlayer of -1 skips the player step, so only the terrain tag decides. Otherwise a tile
      // type that has the tag is still rejected when that player hides it.
      string terrainTag = cValidTileResourceTerrainRoot + this.ID;
      APlayer player = null;
      if (forPlayer != -1) {
        player = AGame.Instance.GetPlayer(forPlayer);
      }
      // Check for valid tag
      if (ei.HasTag(terrainTag) == false) {
        // different world generation terrain exclusions than player exclusions (below)
        return false;
      }
      // Check for player exclusion
      if (player != null && player.IsTileTypeHidden(ei.ID)) {
        return false;
      }
      return true;
    }

    public List<string> GetValidResourceTileTypes(int forPlayer) {
      // Runs IsResourceTileTypeValid over every resource tile type the game reports and keeps the
      // IDs that pass.
      List<string> retVal = new List<string>();
      List<AEntityInfo> eis = AGame.Instance.GetAllResourceTileTypes();
      foreach (AEntityInfo ei in eis) {
        if (IsResourceTileTypeValid(ei, forPlayer)) {
          retVal.Add(ei.ID);
        }
      }
      return retVal;
    }

    public string GetRandomValidResourceTileType(int forPlayer) {
      // Returns cSpecialTileEmpty when nothing is valid. Otherwise the index comes from the game's
      // shared random source, so the pick follows that sequence.
      List<string> validTileTypes = GetValidResourceTileTypes(forPlayer);
      if (validTileTypes.Count == 0) {
        return AEntityTile.cSpecialTileEmpty;
      }
      int rndSelection = AMath.GetRandomRangeInt(AGame.Instance.GameRand, 0, validTileTypes.Count);
      return validTileTypes[rndSelection];
    }

    public bool CheckMovementType(MovementType moveType, int forPlayer) {
      // MT_None always passes. Land and water pass when the matching tag is present. Any case that
      // fails falls through to the player's per-terrain override, which is skipped when forPlayer
      // is -1.
      if (moveType == MovementType.MT_Land) {
        if (HasTag(AEntityCharacter.cTerrainTagLandMovement)) {
          return true;
        }
      } else if (moveType == MovementType.MT_Water) {
        if (HasTag(AEntityCharacter.cTerrainTagWaterMovement)) {
          return true;
        }
      } else if (moveType == MovementType.MT_None) {
        return true;
      }
      if (forPlayer != -1 && AGame.Instance.GetPlayer(forPlayer).GetTerrainMovementOverride(ID, moveType)) {
        return true;
      }
      return false;
    }

    public void SetCurrentBiome(ABiomeData currentBiome) {
      // Order matters: variations are set up first, then each transition gets the biome and
      // normalizes its weights, and last the contour textures are loaded for texture-based
      // heights.
      SetupVariations(currentBiome);
      foreach (ATerrainTransition transition in Transitions.Values) {
        transition.SetCurrentBiome(currentBiome);
        transition.NormalizeVariationWeights();
      }
      CreateContourVariations();
    }

    public void CreateTransitions(ATerrainTransition templateTransition) {
      // Destinations not yet registered with the map controller are skipped without a warning, so
      // results depend on every terrain being registered first. An inverted copy is stored on the
      // destination, keyed by this terrain's ID.
      foreach (string terrainID in templateTransition.DestinationTerrains) {
        ATerrainType destTerrain = AMapController.Instance.GetTerrain(terrainID);
        if (destTerrain != null) {
          ATerrainTransition transition = new ATerrainTransition(templateTransition, terrainID);
          AddTransition(terrainID, transition);
          if (transition.InvertTransition) {
            ATerrainTransition invTransition = new ATerrainTransition(transition, true);
            destTerrain.AddTransition(ID, invTransition, true);
          }
        }
      }
    }

    public void AddTransition(string terrainID, ATerrainTransition transition, bool isInvertedTransition = false) {
      // An inverted transition never replaces an existing one and is dropped with a warning. A
      // forward transition replaces whatever is stored, so an explicit definition overrides an
      // inverted copy added earlier.
      bool existingTransition = Transitions.ContainsKey(terrainID);
      if (existingTransition && isInvertedTransition) {
        ALogger.LogWarningFormat("There is already a transition for {0} to {1}", transition.SourceTerrain, transition.GetDestinationTerrain());
        return;
      }
      if (existingTransition && !isInvertedTransition) {
        ALogger.LogWarningFormat("Replacing transition for {0} to {1}", transition.SourceTerrain, transition.GetDestinationTerrain());
        Transitions[terrainID] = transition;
        return;
      }
      Transitions.Add(terrainID, transition);
    }

    public bool UsesLayer(int layerIndex, int variationIndexRaw) {
      // The raw variation index is wrapped into range before the variation is read.
      int variationIndex = GetTerrainVariationIndex(variationIndexRaw);
      return TerrainVariations[variationIndex].UsesLayer(layerIndex);
    }

    public bool IsTransitionDefined(string terrainID) {
      return Transitions.ContainsKey(terrainID);
    }

    public ATerrainTransition GetTransitionTo(string terrainID, bool forHeight, bool forTexture, bool forMeshes = false) {
      // A defined transition is returned only if it covers at least one requested aspect (height,
      // texture or mesh); otherwise the result is null.
      if (IsTransitionDefined(terrainID)) {
        ATerrainTransition transition = Transitions[terrainID];
        if (forHeight && transition.TransitionHeights ||
            forTexture && transition.TransitionTextures ||
            forMeshes && transition.TransitionMesh) {
          return transition;
        }
      }
      return null;
    }

    public static int PackLayerDictKey(int terrainMeshLayerIndex, int terrainVariation) {
      // The layer index goes in the low 16 bits and the variation in the bits above. For example,
      // layer 3 with variation 2 gives 3 + 131072 = 131075. Keys stay distinct only while the
      // layer index is below 65536.
      return terrainMeshLayerIndex + (terrainVariation << 16);
    }

    private void SetupVariations(ABiomeData forBiome) {
      // Get layers, calculate new weights for transitioning terrain layers
      foreach (ATerrainVariation terrainVariation in TerrainVariations) {
        // Each variation builds its layers for the biome and then normalizes its layer weights.
        terrainVariation.SetupLayers(forBiome, ID);
        terrainVariation.NormalizeLayerWeights();
      }
    }

    public int GetTerrainVariationIndex(int terrainVariationRaw) {
      // Indexes below the count are returned unchanged, and larger ones wrap by modulo. For
      // example, raw 7 with 3 variations gives 1.
      int variationIndex = terrainVariationRaw;
      if (variationIndex >= TerrainVariations.Count) {
        variationIndex = terrainVariationRaw % TerrainVariations.Count;
      }
      return variationIndex;
    }

    public ATerrainTextureLayer GetTerrainTextureLayer(int terrainMeshLayerIndex, int terrainVariationRaw) {
      // With no variations this warns and returns null, so the weight getters fall back to 0.
      if (TerrainVariations.Count <= 0) {
        ALogger.LogWarningFormat("Terrain Type {0} does not have any variations. Needs at least 1", ID);
        return null;
      }
      int variationIndex = GetTerrainVariationIndex(terrainVariationRaw);
      return TerrainVariations[variationIndex].GetTerrainTextureLayer(terrainMeshLayerIndex);
    }

    /// <summary>
    /// Grab the Noise MAX and the Noise threshold for this terrain, which should be defined on the first texture layer
    /// </summary>
    public bool GetLayerNoiseInfo(int terrainMeshLayerIndex, int terrainVariationRaw, out float noiseMax, out float noiseThreshold) {
      // Both outputs are set to 0 and false is returned when no layer resolves.
      ATerrainTextureLayer ttLayer = GetTerrainTextureLayer(terrainMeshLayerIndex, terrainVariationRaw);
      if (ttLayer == null) {
        noiseMax = 0f;
        noiseThreshold = 0f;
        return false;
      }
      noiseMax = ttLayer.NoiseBlendWeightMax;
      noiseThreshold = ttLayer.NoiseBlendThreshold;
      return true;
    }

    public float GetBaseTextureWeight(int layerIndex, int variationIndex, Vector3 worldPos) {
      // The fixed blend weight plus the noise and height contributions, each of which is 0 when
      // its flag is off or no layer resolves.
      float weight = GetLayerWeightSimple(layerIndex, variationIndex);
      float noiseWeight = 0f;
      float heightWeight = 0f;
      ATerrainTextureLayer ttLayer = GetTerrainTextureLayer(layerIndex, variationIndex);
      if (ttLayer != null) {
        noiseWeight = GetNoiseWeight(ttLayer, worldPos);
        heightWeight = GetHeightWeight(ttLayer, worldPos);
        weight += noiseWeight + heightWeight;
      }
      return weight;
    }

    protected float GetNoiseWeight(ATerrainTextureLayer ttl, Vector3 worldPos) {
      // The result is 0 unless noise blending is on, the layer's max is positive, a noise is found
      // and the sampled value reaches the threshold. Above that the weight grows linearly; for
      // example, threshold 0.6, max 2 and noise 0.8 give (0.8 - 0.6) * 2 = 0.4.
      if (NoiseBlendLayerWeights == false) {
        return 0.0f;
      }
      float blendNoiseMax = ttl.NoiseBlendWeightMax;
      float blendNoiseThreshold = ttl.NoiseBlendThreshold;
      if (blendNoiseMax <= 0f) {
        return 0f;
      }
      FastNoiseUnity fnu = GetLayerBlendNoise();
      if (fnu == null) {
        ALogger.LogWarning("Terrain " + ID + " specified blend noise but did not provide a noise function!");
        return 0f;
      }
      Vector2 uv01 = AMeshTerrain.Instance.GetNoiseFractionFromWorldPos(worldPos);
      float noiseVal = ABiomeLayer.ConvertNoiseRange(fnu.fastNoise.GetNoise(uv01.x, uv01.y));
      if (noiseVal < blendNoiseThreshold) {
        return 0f;
      }
      return ((noiseVal - blendNoiseThreshold) * blendNoiseMax);
    }

    protected float GetHeightWeight(ATerrainTextureLayer ttl, Vector3 worldPos) {
      // Height is y divided by the terrain height. Outside [HeightBlendMinHeight,
      // HeightBlendMaxHeight] the weight is 0; inside it ramps linearly up to
      // HeightBlendMaxWeight. For example, min 0.2, max 0.6, max weight 1 and normalized height
      // 0.4 give 0.5.
      if (UseBlendWeightByHeight == false) {
        return 0f;
      }
      float heightBlendMinHeight = ttl.HeightBlendMinHeight;
      float heightBlendMaxHeight = ttl.HeightBlendMaxHeight;
      float hexHeightNormalized = worldPos.y / AMeshTerrain.Instance.TerrainHeight;
      if ((hexHeightNormalized < heightBlendMinHeight) || (hexHeightNormalized > heightBlendMaxHeight)) {
        return 0f;
      }
      return ((hexHeightNormalized - heightBlendMinHeight) / (heightBlendMaxHeight - heightBlendMinHeight)) * ttl.HeightBlendMaxWeight;
    }

    public float GetDistanceWeightForTransition(ATerrainTransition transition, float adjDistance, float transitionStrength) {
      // With no transition, the length is 3 and the weight peaks at the edge. For example,
      // adjDistance 0.5 gives (1.5 - 0.5) / 3 ≈ 0.33 times transitionStrength, and anything beyond
      // 1.5 gives 0. A transition supplies its own length and distance instead. The ratio is
      // clamped to 0..1 before scaling.
      float transitionLength = 3f;
      float halfTransitionLength = transitionLength * 0.5f;
      float distOnTransition = 0f;
      if (adjDistance <= halfTransitionLength) {
        distOnTransition = halfTransitionLength - Mathf.Abs(adjDistance);
      }
      if (transition != null) {
        transitionLength = transition.GetTransitionLength();
        distOnTransition = transition.GetDistanceOnTransition(adjDistance);
      }
      return Mathf.Clamp01(distOnTransition / transitionLength) * transitionStrength;
    }

    /// <summary>
    /// Return the value of a variation layer simply referencing the hardcoded weight, no noise or height blending
    /// </summary>
    public float GetLayerWeightSimple(int terrainMeshLayerIndex, int terrainVariationRaw) {
      // Reads only the layer's configured BlendWeight; returns 0 when the terrain has no
      // variations.
      ATerrainTextureLayer ttLayer = GetTerrainTextureLayer(terrainMeshLayerIndex, terrainVariationRaw);
      if (ttLayer == null) {
        return 0f;
      }
      return ttLayer.BlendWeight;
    }

    public float GetLayerWeight(int terrainMeshLayerIndex, int terrainVariationRaw) {
      return GetLayerWeightSimple(terrainMeshLayerIndex, terrainVariationRaw);
    }

    public float GetFlatHeight() {
      // Returns 0 when flat height is off, though GetTerrainHeightForLocation then uses contour
      // height instead.
      if (UseFlatHeight) {
        return FlatHeight;
      }
      return 0f;
    }

    public FastNoiseUnity GetLayerBlendNoise() {
      // Only a successful lookup is cached, so a missing name is searched and warned about again
      // on each call.
      if (BlendLayerNoise != null) {
        return BlendLayerNoise;
      }
      if (string.IsNullOrEmpty(BlendLayerNoiseName)) {
        return null;
      }
      if (!AMapController.Instance.NamedNoises.ContainsKey(BlendLayerNoiseName)) {
        ALogger.LogWarningFormat("Layer Blend Noise {0} for terrain type {1} could not be found", BlendLayerNoiseName, ID);
        return null;
      }
      FastNoiseUnity retVal = AMapController.Instance.NamedNoises[BlendLayerNoiseName];
      BlendLayerNoise = retVal;
      return retVal;
    }

    public bool IsContourFromTexture() {
      return !string.IsNullOrEmpty(ContourFromTexture);
    }

    public bool IsContourFromNoise() {
      return !string.IsNullOrEmpty(ContourNoiseName);
    }

    public bool GetUseContour() {
      // A texture name alone turns contours on. A noise name counts only if the named noise can be
      // resolved.
      if (IsContourFromTexture()) {
        return true;
      }
      if (IsContourFromNoise()) {
        FastNoiseUnity contourNoise;
        return GetContourNoise(out contourNoise);
      }
      return false;
    }

    private bool GetContourNoise(out FastNoiseUnity contourNoise) {
      // Caching works as in GetLayerBlendNoise: only a found noise is kept, and a missing one is
      // looked up again next time.
      if (ContourNoise != null) {
        contourNoise = ContourNoise;
        return true;
      }
      if (IsContourFromNoise()) {
        if (!AMapController.Instance.NamedNoises.ContainsKey(ContourNoiseName)) {
          ALogger.LogWarningFormat("Contour Noise {0} for terrain type {1} could not be found", ContourNoise, ID);
          contourNoise = null;
          return false;
        }
        FastNoiseUnity retVal = AMapController.Instance.NamedNoises[ContourNoiseName];
        ContourNoise = retVal;
        contourNoise = retVal;
        return true;
      }
      contourNoise = null;
      return false;
    }

    private float GetContourNoiseStrength(Vector3 worldPos, ALocation atLoc, ALocation adjLoc, float adjDistance) {
      // Noise is sampled at the world position's fraction of the terrain. Near a neighbour of a
      // different terrain, within 7 units, it is scaled down linearly: at adjDistance 3.5 the
      // noise is halved, and at 0 it becomes 0, so the height settles at ContourHeightMin there.
      FastNoiseUnity contourNoise;
      if (!GetContourNoise(out contourNoise)) {
        return 0f;
      }
      Vector2 uv01 = AMeshTerrain.Instance.GetNoiseFractionFromWorldPos(worldPos);
      float noiseVal = ABiomeLayer.ConvertNoiseRange(contourNoise.fastNoise.GetNoise(uv01.x, uv01.y));
      if (adjLoc == null) {  // Map border, so no adjacent location to blend with
        return noiseVal;
      }
      float blendThreshold = 7f; // K.I.S.S. - this is how far the smoothing penalty extends. Use a fixed amount since we always check to the neighbour location (so half across each tile)
      string theirTerrainID = atLoc.TerrainType;
      string ourTerrainID = adjLoc.TerrainType;
      if (theirTerrainID != ourTerrainID && adjDistance < blendThreshold) {
        float blendWeight = 1f - (adjDistance / blendThreshold);
        noiseVal *= (1f - blendWeight);
      }
      return noiseVal;
    }

    public void SetContourVariation(ALocation atLoc) {
      // A value above -1 is kept, so each location gets its contour variation once. The hash mixes
      // the terrain variation with the tile coordinates, so the same tile always gets the same
      // result.
      if (ContourVariations <= 0) {
        return;
      }
      if (atLoc.ContourVariation > -1) {
        // Already defined
        return;
      }
      int seed = atLoc.TerrainVariation; // Use terrain variation as seed so we reuse noise between location in clusters
      seed ^= (1619 * atLoc.TileCoord.X);
      seed ^= (31337 * atLoc.TileCoord.Y);
      seed = seed * seed * seed * 60493;
      seed = (seed >> 13) ^ seed;
      // The double modulo maps negative hashes into range; for example, seed -7 with 3 variations
      // gives ((-7 % 3) + 3) % 3 = 2.
      atLoc.ContourVariation = ((seed % ContourVariations) + ContourVariations) % ContourVariations;
    }

    private float GetContourTextureStrength(Vector3 worldPos, Vector3 refPos, int contourVariation) {
      // Strength is the grayscale of the texture pixel under the position, or 0 when no texture is
      // loaded for that variation.
      Texture2D contourTexture = GetContourTexture(contourVariation);
      if (contourTexture == null) {
        return 0f;
      }
      Color contourColor = LookupColorFromTexture(contourTexture, refPos, worldPos);
      return contourColor.grayscale;
    }

    private float GetContourTextureStrength(Vector3 worldPos, ALocation atLoc) {
      Vector3 refPos = atLoc.transform.position;
      int contourVariation = atLoc.ContourVariation;
      return GetContourTextureStrength(worldPos, refPos, contourVariation);
    }

    /// <summary>
    /// Only need to call this once per terrain when we setup variations
    /// </summary>
    public void CreateContourVariations() {
      // Loads "Terrain/<ContourFromTexture>-<index>" for each index; for example, "Hills" with 2
      // variations loads "Terrain/Hills-0" and "Terrain/Hills-1". Missing resources leave null
      // entries, which later read as 0 strength.
      if (ContourVariations <= 0) {
        return;
      }
      CachedContourTextures = new Texture2D[ContourVariations];
      string spritePath = "Terrain";
      for (int ind = 0; ind < ContourVariations; ind++) {
        Texture2D contourTexture = Resources.Load(string.Format("{0}/{1}-{2}", spritePath, ContourFromTexture, ind)) as Texture2D;
        CachedContourTextures[ind] = contourTexture;
      }
    }

    private Texture2D GetContourTexture(int variation = -1) {
      // A negative variation, including an unset -1, yields no texture.
      if (variation < 0 || variation > ContourVariations) {
        return null;
      }
      return CachedContourTextures[variation];
    }

    private Texture2D GetLayerTexture() {
      string spritePath = "Terrain";
      // Loads "Terrain/<LayersFromTexture>" from Resources each time it is called, with no
      // caching.
      Texture2D foundSprite = Resources.Load(spritePath + "/" + LayersFromTexture) as Texture2D;
      return foundSprite;
    }

    public float GetInnerRadius() {
      float xDim; float zDim;
      AMapController.Instance.GetHexDims(out xDim, out zDim);
      // Converts the fixed inner radius length into a fraction of the hex's x dimension.
      return InnerRadiusLength / xDim;  // x and z dims should be the same
    }

    public float GetTerrainHeight(bool isInTransition, int edgeDir, AAdjacentData adjData, Vector3 worldPos, ALocation useLoc) {
      Vector3 refPos = useLoc.transform.position;
      return GetTerrainHeight(isInTransition, edgeDir, adjData, worldPos, useLoc, refPos);
    }

    public float GetTerrainHeight(bool isInTransition, int edgeDir, AAdjacentData adjData, Vector3 worldPos, ALocation useLoc, Vector3 refPos) {
      // The base height uses this location. The result is the base height when there is no
      // neighbour, or when the point is neither in a transition nor on an overflow edge. The
      // neighbour's height is computed from its own side with the opposite edge, (edgeDir + 3) % 6
      // (edge 1 gives 4), and distance 0. On an overflow edge with no transition the neighbour's
      // height wins. Otherwise the two heights are blended by DistanceWeight, in reverse for
      // inverted transitions.
      ALocation adjLoc = adjData.AdjLoc;
      Vector3 adjRef = adjLoc != null ? adjLoc.transform.position : Vector3.zero;
      float adjDist = adjData.AdjDist;
      bool isOverflowEdge = adjData.IsOverflowEdge;
      float baseVal = GetTerrainHeightForLocation(useLoc, refPos, adjLoc, worldPos, adjDist, edgeDir);
      if (!isInTransition && !isOverflowEdge || adjLoc == null) {
        return baseVal;
      }
      // need to blend between the two location heights if we are in a transition
      float adjVal = GetTerrainHeightForLocation(adjLoc, adjRef, useLoc, worldPos, 0f, (edgeDir + 3) % 6);
      if (!isInTransition && isOverflowEdge) {
        return adjVal;
      }
      ATerrainTransition transition = adjData.AdjTransition;
      if (transition == null && !isOverflowEdge) {
        return baseVal;
      }
      if (transition == null && isOverflowEdge) {
        return adjVal;
      }
      float distWeight = adjData.DistanceWeight;
      float retVal = 0f;
      if (transition.IsInverted()) {
        retVal = Mathf.Lerp(adjVal, baseVal, distWeight);
      } else {
        retVal = Mathf.Lerp(baseVal, adjVal, distWeight);
      }
      return retVal;
    }

    public static float GetTerrainHeightForLocation(ALocation useLoc, ALocation adjLoc, Vector3 worldPos, float adjDist, int edgeDir) {
      Vector3 refPos = useLoc.transform.position;
      return GetTerrainHeightForLocation(useLoc, refPos, adjLoc, worldPos, adjDist, edgeDir);
    }

    public static float GetTerrainHeightForLocation(ALocation useLoc, Vector3 refPos, ALocation adjLoc, Vector3 worldPos, float adjDist, int edgeDir) {
      // Uses the location's own terrain type, not the instance this is called on. Flat terrain
      // returns at once, and contour height is read for the visualized player.
      ATerrainType terrainType = useLoc.GetTerrainType();
      float retVal = terrainType.GetFlatHeight();
      if (terrainType.UseFlatHeight) {
        return retVal;
      }
      int visPlayer = AGame.Instance.GetVisualizedPlayerNum();
      retVal = terrainType.GetTerrainHeightFromWorldPos(useLoc, refPos, worldPos, adjLoc, adjDist, edgeDir, visPlayer);
      return retVal;
    }

    public float GetTerrainHeightFromWorldPos(ALocation useLoc, Vector3 refPos, Vector3 worldPos, ALocation adjLoc, float adjDist, int edgeDir, int playerNum) {
      // Without contours the height is 0.5. Within 1.5 of the edge the height is pinned to
      // ContourHeightMin when FlattenEdges is set, or when the edge is unrevealed for the player
      // and the mesh forces blackmap terrain flat. If both contour sources are set, the texture
      // result replaces the noise result. For example, min 0.2, max 0.8 and strength 0.5 give 0.5.
      if (!GetUseContour()) {
        return 0.5f;
      }
      float flatHeight = ContourHeightMin;
      float posHeight = ContourHeightMax;
      float contourMult = 0f;
      float adjDistAbs = Mathf.Abs(adjDist);
      float flattenThreshold = 1.5f;
      if (adjDistAbs < flattenThreshold && (FlattenEdges || (useLoc.HasUnrevealedEdge(edgeDir, playerNum) && AMeshTerrain.Instance.ForceBlackmapTerrainFlat))) {
        return flatHeight;
      }
      if (IsContourFromNoise()) {
        contourMult = GetContourNoiseStrength(worldPos, useLoc, adjLoc, adjDistAbs);
      }
      if (IsContourFromTexture()) {
        contourMult = GetContourTextureStrength(worldPos, refPos, useLoc.ContourVariation);
      }
      return flatHeight + ((posHeight - flatHeight) * contourMult);
    }

    public float GetTerrainHeightFromWorldPos(ALocation useLoc, Vector3 worldPos, ALocation adjLoc, float adjDist, int edgeDir, int playerNum) {
      Vector3 refPos = useLoc.transform.position;
      return GetTerrainHeightFromWorldPos(useLoc, refPos, worldPos, adjLoc, adjDist, edgeDir, playerNum);
    }

    private float DebugValueFunc(ALocation useLoc, Vector3 worldPos) {
      // Returns worldPos's fractional z position across a square of side 2 × radius centred on the
      // location: 0 at its near edge and 1 at its far edge.
      float radius = AMeshTerrain.Instance.TerrainHexInfluenceRadius;
      Vector3 minPos = useLoc.transform.position;
      minPos.x -= radius;
      minPos.z -= radius;
      Vector3 valDiff = worldPos - minPos;
      Vector3 centerDiff = worldPos - useLoc.transform.position;
      valDiff.y = 0f;
      Vector3 testSize = new Vector3(radius * 2f, 0f, radius * 2f);
      float xTest = valDiff.x / testSize.x;
      float zTest = valDiff.z / testSize.z;
      return zTest;
    }

    private Color LookupColorFromTexture(Texture2D useTexture, Vector3 refPos, Vector3 worldPos) {
      // Maps the position into a square of side 2 × radius around refPos and then onto pixel
      // coordinates. For example, radius 5 and a point 2.5 units right of centre give xTest 0.75,
      // so the column is floor(0.75 × width).
      float radius = AMeshTerrain.Instance.TerrainHexInfluenceRadius;
      refPos.x -= radius;
      refPos.z -= radius;
      Vector3 valDiff = worldPos - refPos;
      valDiff.y = 0f;
      Vector3 testSize = new Vector3(radius * 2f, 0f, radius * 2f);
      float xTest = valDiff.x / testSize.x;
      float zTest = valDiff.z / testSize.z;
      int textureX = Mathf.FloorToInt(xTest * useTexture.width);
      int textureY = Mathf.FloorToInt(zTest * useTexture.height);
      Color pixelColor = useTexture.GetPixel(textureX, textureY);
      return pixelColor;
    }

    private Color LookupColorFromTexture(Texture2D useTexture, ALocation useLoc, Vector3 worldPos) {
      Vector3 refPos = useLoc.transform.position;
      return LookupColorFromTexture(useTexture, refPos, worldPos);
    }

    /// <summary>
    /// Returns the current min hue stat for this biome for use on the minimap and the mapgen preview
    /// </summary>
    /// <returns>The minimap color.</returns>
    public Color GetMinimapColor(bool useMapGenColor) {
      // Returns black when no minimap color is configured and cyan until SetMinimapColor has run;
      // after that it returns the cached map-generation or minimap color.
      if (string.IsNullOrEmpty(MinimapColor)) {
        return Color.black;
      }
      if (MinimapColorCacheSet == false) {
        return Color.cyan;
      }
      if (useMapGenColor) {
        return MapGenColorCache;
      }
      return MinimapColorCache;
    }
  }
}
