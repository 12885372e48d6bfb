using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ElveNo
{
  public partial class AGame : MonoBehaviour
  {
    // Current Game State ============================================================================================
    #region Current Game State

    // Game Log ======================================================================================================
    protected System.Text.StringBuilder FullLogTextSB = new System.Text.StringBuilder();

    // Resources =====================================================================================================
    public List<string> TrackedResources = new List<string>();

    // the list of leaders
    public List<ALeader> Leaders = new List<ALeader>();


    /// <summary>
    /// A value of -1 means no turn limit or warning is set.
    /// </summary>
    public int TurnCountLimit = -1;
    public int TurnCountWarning = -1;

    /// <summary>
    /// Index into TurnYearConversionSets; -1 means no set has been chosen.
    /// </summary>
    public int TurnYearConversionActiveSet = -1;

    public string GameOverType = "";

    // whether the game allows players to perform commands (affects AI simulation runs)
    public bool AllowCommands = true;

    public float cPhaseAutoAdvanceTime = 0.05f;

    // The scale of the character model in general, used for auto-sizing
    public float ReferenceSize = 2.0f;

    // The pixel size of the model, which effects how auto-scaling is calculated.
    public float ReferencePixels = 256.0f;

    // telemetry flag on whether this game (its map) is valid for action tracking
    public bool GameIsValidForTelemetry = true;

    // List of fixed locations in the game
    public HashSet<ALocation> Locations = new HashSet<ALocation>();

    // list of players in the game
    public List<APlayer> Players = new List<APlayer>();

    // entity registry containing all entities that exist in this game
    [NonSerialized]
    public AEntityRegistry EntityRegistry = new AEntityRegistry();

    // rand number generator for things like host-player resets
    public System.Random GameRand = new System.Random();

    // legacy flag
    public bool AllowVictory = true;
    #endregion

    // DEBUG THINGS ==================================================================================================

    #region Debug

    // allows us to skip the menus and run straight to gameplay
    public bool DebugQuickLaunch = true;

    // whether or not to run the game in hotseat mode, which will present save/load/done buttons
    public bool DebugHotseat = true;

    // debug number of AIs to spawn in quick launch mode
    public int DebugNumAIs = 3;

    // debug versions of AI configs
    public List<string> DebugAIConfigs = new List<string>();

    /// <summary>
    /// Kept under the debug region although it is a plain game-state list.
    /// </summary>
    protected List<string> ExistingReligions = new List<string>();

    protected Dictionary<ATileCoord, GameObject> DebugMarkers = new Dictionary<ATileCoord, GameObject>();

    #endregion

    // whether or not to record initial game data
    public bool AllowGameDataNotifications = true;

    // ids to deploy as needed
    private int NextFreePlayerNumber = 1;
    /// <summary>
    /// Stack and command ids start at 1, so 0 can never be a handed-out id.
    /// </summary>
    private int NextFreeStackID = 1;
    private int NextFreeCommandID = 1;

    // hidden tags that should not be drawn in the UI
    public List<string> HiddenTags = new List<string>();

    // hidden tag roots that should not be drawn in the UI
    public List<string> HiddenTagRoots = new List<string>();

    // list of turn/year conversion ranges in chronological order
    public List<ATurnYearConversionEntry> TurnYearConversions = new List<ATurnYearConversionEntry>();

    // list of subsets only used for backup
    protected List<List<ATurnYearConversionEntry>> TurnYearConversionSets = new List<List<ATurnYearConversionEntry>>();

    protected Dictionary<GameObject, float> FlyoffTimeTracker = new Dictionary<GameObject, float>();

    public List<ATextFlyoffInfo> PendingFlyoffs = new List<ATextFlyoffInfo>();


    // phase update tracking
    private List<IPhaseUpdater> PhaseUpdates = new List<IPhaseUpdater>();
    /// <summary>
    /// Adds and removes are queued so the update list is not changed while it is being iterated.
    /// </summary>
    private List<IPhaseUpdater> PendingPhaseUpdateAdds = new List<IPhaseUpdater>();
    private List<IPhaseUpdater> PendingPhaseUpdateRemoves = new List<IPhaseUpdater>();

    // entities that have died and should finish their destroy animation
    public List<AEntity> PendingDead = new List<AEntity>();

    // combat tracking
    private List<APendingCombatInfo> PendingCombats = new List<APendingCombatInfo>();

    // card stack and tentative stacks
    protected List<AQueuedCard> CardQueue = new List<AQueuedCard>();

    // entity spawning buffers
    protected Dictionary<string, List<AEntity>> EntityBuffer = new Dictionary<string, List<AEntity>>();

    // entity (tile) name table - contains overrides for locating entities based on built in names
    protected Dictionary<string, AEntityNameTable> NameTables = new Dictionary<string, AEntityNameTable>();

    // temporary code/substitution lists
    protected List<string> TempReplaceCodes = new List<string>();
    protected List<string> TempReplaceResults = new List<string>();

    // results log
    public AGameResultLog GameResultLog = new AGameResultLog();

    // color profiles
    public List<AColorProfile> ColorProfiles = new List<AColorProfile>();

    // sim deck types that are in use (used by the results log)
    public List<string> SimDeckTypes = new List<string>();

    // ages chosen for this game
    public List<string> ChosenAges = new List<string>();

    /// <summary>
    /// -1 means no quality level has been cached yet.
    /// </summary>
    public int CachedQualityLevel = -1;

    // game data that has changed
    private List<AGameData> DirtyGameData = new List<AGameData>();

    // combat simulation iterations when displaying odds in a tooltip
    public int CombatSimIterationsTooltip = 20;

    // combat simulation iterations used by the AI
    public int CombatSimIterationsAI = 3;

    // outline values in local space
    public float UnitOutlineWidth = 1.0f;

    public List<string> RegionStatKeys = new List<string>();

    // Resources required when constructing improvements
    public List<string> ConstructionResources = new List<string>();

    /// <summary>
    /// Reused temp buffers that avoid allocating new lists on each query; their contents are only
    /// valid until the next call that fills them.
    /// </summary>
    private List<APathRequestParams> PathRequestedUnits = new List<APathRequestParams>();
    // temp unit buffer to manipulate
    public List<AEntityCharacter> TempUnitList = new List<AEntityCharacter>();
    private List<AEntityCharacter> TempUnitListQuery = new List<AEntityCharacter>();
    private List<ALocation> TempGetAllEntitiesLocs = new List<ALocation>();

    // temporary entity lists
    private List<AEntity> TempEntityListPhaseUpdates = new List<AEntity>();
    private List<AEntity> TempEntityListQuery = new List<AEntity>();
    private List<AEntity> TempEntityListQueryArea = new List<AEntity>();
    private List<AEntity> TempEntityListQueryAreaByTag = new List<AEntity>();
    private List<int> TempTileCoordHashList = new List<int>();
    private List<AEntityCharacter> TempCombatSimUseArmy = new List<AEntityCharacter>();

    // entity caches
    private Dictionary<string, List<AEntity>> PooledEntities = new Dictionary<string, List<AEntity>>();
    private Dictionary<string, AEntity> EntityCacheByID = new Dictionary<string, AEntity>();

    // Temporary data lists used to store info gleaned from JSON
    private List<AGameDataStringEntry> TempGameDataStringEntryList = new List<AGameDataStringEntry>();


    // Static access -----------------------------------------------------------------
    public static AGame Instance = null;
    /// <summary>
    /// When true, ValidateGameLoadVersion accepts every save regardless of its format number.
    /// </summary>
    public static bool DebugAllowOldSaveFormats = false;

    // splitting
    private static char[] TempSplitChars = new char[1];

    // game data key constants
    public static string cGameDataResourcePrefix = "Res";
    public static string cGameDataResourceCityPrefix = "ResCity";
    public static string cGameDataStatPrefix = "Stat";
    public static string cGameDataStateNotStatPrefix = "State";
    public static string cGameDataGoodsPrefix = "Goods";
    public static string cConvertGoods = "ConvertGoods";
    public static string cGameDataAvailableResPrefix = "AvailableRes";
    public static string cGameDataAvailablePrefix = "Available";
    public static string cGameDataCardDelayRoot = "CardTurnDelay";
    public static string cPerTurnSuffix = "PerTurn";
    public static string cGameValBase = "Base";
    public static string cGameValVariance = "Variance";
    public static string cGameValIsInt = "IsInt";
    public static string cGameValSpecialCurrentPlayer = "CURRENTPLAYER";
    public static string cProjectedResource = "ProjectedResource";
    public static string cProjectedResourceBuff = "ProjectedResourceBuff";
    public static string cTurnCountDisplayOverride = "TurnCountDisplayOverride";
    public static string cDomainSelectionCount = "DomainSelectionCount";
    public static string cReligionClaimed = "ReligionClaimed";
    public static string cReligionInfo = "ReligionInfo";
    public static string cEntityTypeHomeland = "B_HOMELAND";
    public static string cTargetKeyGame = "TGTGAME";
    public static string cTargetKeyPlayer = "TGTPLR";
    public static string cTargetKeyEntity = "TGTENT";
    public static string cEntityDiscovery = "EntityDiscovery";
    public static string cLocationNamePrefix = "TILE-";
    public static string cPlayerNamePrefix = "PLR-";
    public static string cTargetNameNull = "(NULL)";
    public static string cGameOverWinPrefix = "WIN-";
    public static string cGameOverLosePrefix = "LOSE-";
    public static float cFloatCompareSmall = 0.0001f;
    /// <summary>
    /// Neutral player numbers are offset by this base so they cannot collide with real player
    /// numbers handed out from 1.
    /// </summary>
    public static int cFakeNeutralPlayerBase = 10000;
    /// <summary>
    /// Layer -1 selects all layers in a query, while -2 marks an invalid layer.
    /// </summary>
    public static int cUnitLayerInvalid = -2;
    public static int cUnitLayerAll = -1;
    public static int cUnitLayerNormal = 0;
    public static int cUnitLayerAir = 1;
    public static int cReligionIconCount = 27;
    public static int cReligionDefaults = 6;
    public static string cReligionIconNameRoot = "ReligionIcon-";
    public static string cNumFoundedReligions = "FoundedReligions";
    public static string cExecuteMultiTurnMoveCardName = "UNITACTIONS-STANDARD_ATTEMPTMULTITURNMOVE";
    public static string cVideoQualityLocalizationKey = "UI-Options-VideoQuality-";
    public static string cDefaultVideoQualityName = "High";
    public static string cVsyncCountLocalizationKey = "UI-Options-VSyncCount-";
    public static string cFrameRateLocalizationKey = "UI-Options-FrameRate-";
    /// <summary>
    /// Saves are loadable only when their SaveFormat equals this number exactly; raise it whenever
    /// the save layout changes.
    /// </summary>
    public static int cCurrentSaveGameFormat = 18;

    // Returns the filename of the hotseat save status file for the given game.
    public static string GetHotseatSaveStatusFilename(string gameID)
    {
      // Without an id, the name falls back to the current game object's ToString, so Instance must
      // already be set.
      if (string.IsNullOrEmpty(gameID))
      {
        gameID = Instance.ToString();
      }
      // For example, id "abc" gives "HOTSEAT-abc.saveinfo".
      return string.Format("HOTSEAT-{0}.saveinfo", gameID);
    }

    // Returns a descriptive word for a chance value between 0 and 1.
    public static string GetChanceDescriptor(float v)
    {
      // Bands are checked from low to high, so each return covers the range above the previous
      // bound; 0.5 gives "SOMETIMES" and anything above 0.99 gives "CERTAIN".
      if (v <= 0.0f)
        return "IMPOSSIBLE ";
      if (v <= 0.1f)
        return "NEARLY IMPOSSIBLE";
      if (v <= 0.33f)
        return "RARELY";
      if (v <= 0.66f)
        return "SOMETIMES";
      if (v <= 0.99f)
        return "LIKELY";
      return "CERTAIN";
    }

    // Returns a localized description of how heavy some damage is relative to max health.
    public static string GetDamageDescriptor(float rawDmgAmt, float maxHealth)
    {
      // A maxHealth of zero gives an infinite or NaN ratio. NaN fails every comparison and falls
      // through to the heavy result.
      float ratio = rawDmgAmt / maxHealth;
      // For example, 30 damage against 100 max health is a ratio of 0.3, which reads as light.
      if (ratio <= 0.1f)
        return AStringTable.Instance.GetString("UI-Combat-Result-None");
      if (ratio <= 0.33f)
        return AStringTable.Instance.GetString("UI-Combat-Result-Light");
      if (ratio <= 0.66f)
        return AStringTable.Instance.GetString("UI-Combat-Result-Medium");
      return AStringTable.Instance.GetString("UI-Combat-Result-Heavy");
    }

    // Strips all whitespace from the text.
    public static string RemoveWhitespace(string inputText)
    {
      // Splitting with a null separator array splits on every whitespace character. Dropping the
      // empty parts and joining them removes all whitespace, so "a b\tc" becomes "abc".
      return string.Join("", inputText.Split((string[])null, StringSplitOptions.RemoveEmptyEntries));
    }

    // Returns the localized ordinal text for a number.
    public static string GetOrdinalText(int v)
    {
      string format = AStringTable.Instance.GetString("UI-Misc-OrdinalFormat");
      string suffix = "??";
      // For a negative v the remainder is negative, so no specific suffix matches and the default
      // is used.
      int lastDigit = v % 10;
      // 11, 12 and 13 take the default suffix even though they end in 1, 2 or 3. Only that exact
      // range is checked, so 111 gets the suffix for 1.
      if (v >= 11 && v <= 13)
        suffix = AStringTable.Instance.GetString("UI-Misc-OrdinalSuffixDefault");
      else if (lastDigit == 1)
        suffix = AStringTable.Instance.GetString("UI-Misc-OrdinalSuffix1");
      else if (lastDigit == 2)
        suffix = AStringTable.Instance.GetString("UI-Misc-OrdinalSuffix2");
      else if (lastDigit == 3)
        suffix = AStringTable.Instance.GetString("UI-Misc-OrdinalSuffix3");
      else
        suffix = AStringTable.Instance.GetString("UI-Misc-OrdinalSuffixDefault");
      // The format string receives the number as {0} and the suffix as {1}.
      return string.Format(format, v, suffix);
    }

    // Checks whether a saved game matches the current save format, optionally telling the user when it doesn't.
    public static bool ValidateGameLoadVersion(ASaveGameInfo gameToLoad, bool showMessageDialog)
    {
      if (DebugAllowOldSaveFormats)
        return true;

      // A save is accepted only on an exact match; older and newer formats are both rejected.
      int saveFormat = gameToLoad.SaveFormat;
      int currentFormat = cCurrentSaveGameFormat;
      if (saveFormat == currentFormat)
        return true;

      if (showMessageDialog)
      {
        string format = AStringTable.Instance.GetString("MainMenu-Misc-SaveVersionMismatchFormat");
        string buildVersion = gameToLoad.BuildVersion;
        // Older saves may carry no build version, so "??" is shown in its place.
        if (string.IsNullOrEmpty(buildVersion))
          buildVersion = "??";
        AUIHelpers.OpenMessageDialog(string.Format(format, saveFormat, currentFormat, buildVersion), null, "", 0.0f);
      }
      return false;
    }
      // Members used across the game ==================================================================================
    #region Visualized player

    // The player whose view is shown: the last human to have the turn (or the watched AI).
    public APlayer GetVisualizedPlayer()
    {
      if (LastVisualizedPlayer != null)
        return LastVisualizedPlayer;
      return CurrPlayer;
    }

    // Number of the player whose view is shown; -1 before any player has the turn.
    public int GetVisualizedPlayerNum()
    {
      APlayer plr = GetVisualizedPlayer();
      return (plr != null) ? plr.PlayerNum : -1;
    }

    public bool IsVisualizedPlayer(int playerNum)
    {
      return GetVisualizedPlayerNum() == playerNum;
    }

    // Player numbers from cFakeNeutralPlayerBase up stand for neutral sides that have no APlayer.
    public bool IsFakeNeutralPlayer(int playerNum)
    {
      return playerNum >= cFakeNeutralPlayerBase;
    }

    #endregion

    #region Players

    // How often (in turns) the game is saved automatically; 0 turns autosaves off.
    public int AutosaveFrequency = 0;

    public void SetAutosaveFrequency(int turns)
    {
      AutosaveFrequency = turns;
      NextAutosaveTurn = (turns > 0) ? TurnCount + turns : -1;
    }

    public APlayer CreatePlayer(APlayerType playerType, APlayerSetupState setupState, bool isFromSave)
    {
      throw new NotImplementedException("unwritten: AGame.CreatePlayer");
    }

    // Removes every player, so they can be made again (e.g. from a save).
    public void ResetPlayers()
    {
      foreach (APlayer plr in Players)
      {
        if (plr != null)
        {
          RemovePhaseUpdater(plr);
          Destroy(plr.gameObject);
        }
      }
      Players.Clear();
      CurrPlayer = null;
      LastVisualizedPlayer = null;
      NextFreePlayerNumber = 1;
    }

    public void EnsureAIPersonalityDistribution()
    {
      throw new NotImplementedException("unwritten: AGame.EnsureAIPersonalityDistribution");
    }

    // All cities of all players, put in the given list (cleared first) or in a new one.
    public List<ACity> GetAllCities(List<ACity> cities = null)
    {
      if (cities == null)
        cities = new List<ACity>();
      cities.Clear();
      foreach (APlayer plr in Players)
      {
        if (plr != null)
          cities.AddRange(plr.GetAllCities());
      }
      return cities;
    }

    public int ClaimNextFreeStackID()
    {
      return NextFreeStackID++;
    }

    // Every entity in the scene, found the slow way (a search of all objects).
    public IEnumerable<AEntity> FindAllEntitiesSlow(bool includeEliminated)
    {
      List<AEntity> result = new List<AEntity>();
      foreach (AEntity ent in FindObjectsOfType<AEntity>())
      {
        if (ent == null)
          continue;
        if (!includeEliminated && ent.IsEliminated(false))
          continue;
        result.Add(ent);
      }
      return result;
    }

    #endregion

    #region Game data and logs

    public void AddDirtyGameData(AGameData gameData)
    {
      if (gameData != null && !DirtyGameData.Contains(gameData))
        DirtyGameData.Add(gameData);
    }

    // Sends one change notification per game data changed since the last update.
    public void UpdateGameData()
    {
      if (DirtyGameData.Count == 0)
        return;
      List<AGameData> dirty = new List<AGameData>(DirtyGameData);
      DirtyGameData.Clear();
      foreach (AGameData gameData in dirty)
      {
        if (gameData != null)
          gameData.CheckDirty();
      }
    }

    public void AddToFullLog(string text)
    {
      FullLogTextSB.AppendLine(text);
    }

    // Resource keys are the game data keys with the resource prefix.
    public bool IsResource(string gameDataID)
    {
      return !string.IsNullOrEmpty(gameDataID) && gameDataID.StartsWith(cGameDataResourcePrefix, StringComparison.Ordinal);
    }

    // Makes sure the key has a base value (0 when missing) before buffs are put on it.
    public void SafeSetBuffBaseValue(string gameDataID, AGameData gameData)
    {
      if (gameData == null || string.IsNullOrEmpty(gameDataID))
        return;
      if (!gameData.HasBaseValue(gameDataID))
        gameData.SetBaseValue(gameDataID, 0.0f, false);
    }

    // Whether the entity type has been discovered (kept on the game's data as EntityDiscovery-<id>).
    public bool GetEntityDiscovery(string entityTypeID)
    {
      return GetComponent<AGameData>().GetFloatValue(cEntityDiscovery + "-" + entityTypeID) != 0.0f;
    }

    public void SetEntityDiscovery(string entityTypeID, bool discovered)
    {
      GetComponent<AGameData>().SetBaseValueAsBool(cEntityDiscovery + "-" + entityTypeID, discovered);
    }

    public int GetEffectiveTurnCountForObject(GameObject obj)
    {
      throw new NotImplementedException("unwritten: AGame.GetEffectiveTurnCountForObject");
    }

    public List<AEntityInfo> GetAllResourceTileTypes()
    {
      throw new NotImplementedException("unwritten: AGame.GetAllResourceTileTypes");
    }

    // Fills the replacement codes of a text (for the given player).
    public string ApplyReplacementStrings(string text, APlayer forPlayer = null)
    {
      if (string.IsNullOrEmpty(text))
        return text;
      throw new NotImplementedException("unwritten: AGame.ApplyReplacementStrings");
    }

    // The turn as shown to the player (turn count plus the adjustment); years once a turn-year
    // conversion is active.
    public string GetTurnCountDisplayText(int turnAdjust)
    {
      int turn = TurnCount + turnAdjust;
      if (TurnYearConversions == null || TurnYearConversions.Count == 0)
        return turn.ToString();
      throw new NotImplementedException("unwritten: AGame.GetTurnCountDisplayText");
    }

    public void CheckForDelayedCards(int turnCount)
    {
      throw new NotImplementedException("unwritten: AGame.CheckForDelayedCards");
    }

    // Queued path requests of units, worked off once per frame.
    public void UpdatePathUnits()
    {
      if (PathRequestedUnits.Count == 0)
        return;
      throw new NotImplementedException("unwritten: AGame.UpdatePathUnits");
    }

    #endregion

    #region Card queue

    public void AddToCardQueue(AQueuedCard queuedCard)
    {
      if (queuedCard != null)
        CardQueue.Add(queuedCard);
    }

    public bool IsCardQueueEmpty()
    {
      return CardQueue.Count == 0;
    }

    // Shows (human) or plays (AI) the next queued card; returns false when the queue is empty.
    public bool CheckCardQueue()
    {
      if (CardQueue.Count == 0)
        return false;
      throw new NotImplementedException("unwritten: AGame.CheckCardQueue");
    }

    public void ShowOrPlayCard(ACard card, int playerNum)
    {
      throw new NotImplementedException("unwritten: AGame.ShowOrPlayCard");
    }

    #endregion

    #region Game over and emergency stop

    // Stops (or resumes) the automatic flow of turns, e.g. when validation finds a broken state.
    public void EmergencyStop(bool stop, string reason)
    {
      IsEmergencyStopped = stop;
      if (stop)
        ALogger.LogWarning("Emergency stop: " + reason);
    }

    public void GameOver(string gameOverType, APlayer forPlayer, bool isForced)
    {
      throw new NotImplementedException("unwritten: AGame.GameOver");
    }

    // Whether the game is over; isVictory tells whether it ended in a win.
    public bool GetIsGameOver(out bool isVictory)
    {
      isVictory = IsGameOver && IsGameOverResultVictory(GameOverType);
      return IsGameOver;
    }

    public bool IsGameOverResultVictory(string gameOverType)
    {
      return !string.IsNullOrEmpty(gameOverType) && gameOverType.StartsWith(cGameOverWinPrefix, StringComparison.Ordinal);
    }

    #endregion

    #region Debug markers

    public void AddDebugMarker(ATileCoord coord, string label)
    {
      if (DebugMarkerPrefab == null)
        return;
      ClearDebugMarker(coord);

      Vector3 pos = Vector3.zero;
      ALocation loc = (AMapController.Instance != null) ? AMapController.Instance.GetLocation(coord) : null;
      if (loc != null)
        pos = loc.transform.position;

      GameObject marker = Instantiate(DebugMarkerPrefab, pos, Quaternion.identity);
      TMPro.TMP_Text text = marker.GetComponentInChildren<TMPro.TMP_Text>(true);
      if (text != null)
        text.text = label;
      DebugMarkers[coord] = marker;
    }

    protected void ClearDebugMarker(ATileCoord coord)
    {
      GameObject marker;
      if (DebugMarkers.TryGetValue(coord, out marker))
      {
        if (marker != null)
          Destroy(marker);
        DebugMarkers.Remove(coord);
      }
    }

    public void SetMarkerColor(ATileCoord coord, Color color)
    {
      GameObject marker;
      if (!DebugMarkers.TryGetValue(coord, out marker) || marker == null)
        return;
      TMPro.TMP_Text text = marker.GetComponentInChildren<TMPro.TMP_Text>(true);
      if (text != null)
        text.color = color;
    }

    public void ClearAllDebugMarkers()
    {
      foreach (GameObject marker in DebugMarkers.Values)
      {
        if (marker != null)
          Destroy(marker);
      }
      DebugMarkers.Clear();
    }

    #endregion

    #region Religion

    public bool GetReligionInfo(string religionKey, out AReligionInfo religionInfo)
    {
      throw new NotImplementedException("unwritten: AGame.GetReligionInfo");
    }

    public bool GetDefaultReligionInfo(string religionKey, out AReligionInfo religionInfo)
    {
      throw new NotImplementedException("unwritten: AGame.GetDefaultReligionInfo");
    }

    public string GetReligionDisplayName(string religionKey, APlayer forPlayer = null)
    {
      throw new NotImplementedException("unwritten: AGame.GetReligionDisplayName");
    }

    public int GetReligionController(string religionKey, out AEntityTile birthLocation)
    {
      throw new NotImplementedException("unwritten: AGame.GetReligionController");
    }

    public Dictionary<string, float> GetGlobalReligionPopulation(bool asFraction, bool includeUnfounded = false)
    {
      throw new NotImplementedException("unwritten: AGame.GetGlobalReligionPopulation");
    }

    public List<string> GetAvailableDefaultReligions()
    {
      throw new NotImplementedException("unwritten: AGame.GetAvailableDefaultReligions");
    }

    public void SetupReligionNameOverrides(AReligionInfo religionInfo, string buildingName)
    {
      throw new NotImplementedException("unwritten: AGame.SetupReligionNameOverrides");
    }

    public AReligionInfo CreateNewCustomReligion(APlayer forPlayer)
    {
      throw new NotImplementedException("unwritten: AGame.CreateNewCustomReligion");
    }

    public bool IsReligionIconIndexAvailable(int iconIndex)
    {
      throw new NotImplementedException("unwritten: AGame.IsReligionIconIndexAvailable");
    }

    public List<int> GetPlayersWithStateReligion(string religionKey)
    {
      throw new NotImplementedException("unwritten: AGame.GetPlayersWithStateReligion");
    }

    public int GetFoundedReligionCount()
    {
      throw new NotImplementedException("unwritten: AGame.GetFoundedReligionCount");
    }

    #endregion

    #region Combat

    protected void DoPendingCombatInternal(ALocation attackFromLoc, ALocation targetLoc, List<AEntityCharacter> attackers, bool advanceAfterCombat, bool isAirAttack, int simulationCount, ACombatSimulation simulation = null)
    {
      throw new NotImplementedException("unwritten: AGame.DoPendingCombatInternal");
    }

    #endregion

    #region Save state

    public void Capture(AGameState state)
    {
      throw new NotImplementedException("unwritten: AGame.Capture");
    }

    public void Apply(AGameState state)
    {
      throw new NotImplementedException("unwritten: AGame.Apply");
    }

    #endregion
  }
}
