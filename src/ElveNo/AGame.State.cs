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
    // 19: saves written by the replacement serializer, whose bytes differ from format 18.
    public static int cCurrentSaveGameFormat = 19;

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
      ShouldDoAutosaves = turns > 0;
      NextAutosaveTurn = (turns > 0) ? TurnCount + turns : -1;
    }

    // File of the autosave, overwritten by each autosave.
    public static string GetAutosaveFilename()
    {
      return ASaveGameHelper.GetSaveGamePath(ASaveDirectoryType.SDT_Default) + "/AUTOSAVE" + ASaveGameHelper.cSaveExtensionAuto;
    }

    // Autosaves once the first player's action phase of an autosave turn has begun, so the save
    // resumes in that phase rather than re-running the turn start.
    protected void CheckAutosave()
    {
      if (!ShouldDoAutosaves || IsGameOver || NextAutosaveTurn < 0 || TurnCount < NextAutosaveTurn || CurrentPhase != GamePhase.cPhasePlayerAction)
      {
        return;
      }
      NextAutosaveTurn = TurnCount + Math.Max(AutosaveFrequency, 1);
      string errorText;
      if (AApplicationState.Instance.SaveGame(GetAutosaveFilename(), true, out errorText, true, false) == null)
      {
        ALogger.LogWarning("Autosave failed: " + errorText);
      }
    }

    public APlayer CreatePlayer(APlayerType playerType, APlayerSetupState setupState, bool isFromSave)
    {
      // A copy of the player template, numbered in order of creation; a new player (not one from a save)
      // also gets its first-time setup. A player without a colour takes the first one nobody has.
      GameObject playerObj = Instantiate(NewPlayerPrefab);
      int playerNum = NextFreePlayerNumber++;
      playerObj.name = "Player" + playerNum;

      if (setupState.ColorProfileIndex <= 0 && !isFromSave)
      {
        int colorIndex = 1;
        while (Players.Exists(p => p != null && p.SetupState != null && p.SetupState.ColorProfileIndex == colorIndex))
        {
          colorIndex++;
        }
        setupState.ColorProfileIndex = colorIndex;
      }
      setupState.PlayerType = playerType;

      playerObj.SetActive(true);
      APlayer newPlayer = playerObj.GetComponent<APlayer>();
      newPlayer.PlayerNum = playerNum;
      newPlayer.DoSetup(setupState);
      Players.Add(newPlayer);

      if (!isFromSave)
      {
        newPlayer.DoFirstTimeSetup();
      }
      return newPlayer;
    }

    // The neutral player (camps, wildlife, bandits) is player 0, the number ResetPlayers keeps
    // free, in the non-player colour (profile 0); it comes after the nations in turn order.
    public APlayer CreateNeutralPlayer()
    {
      GameObject playerObj = Instantiate(NewPlayerPrefab);
      playerObj.name = "Player0";
      APlayerSetupState setupState = new APlayerSetupState();
      setupState.PlayerType = APlayerType.PT_Neutral;
      setupState.ColorProfileIndex = 0;
      playerObj.SetActive(true);
      APlayer neutral = playerObj.GetComponent<APlayer>();
      neutral.PlayerNum = 0;
      neutral.DoSetup(setupState);
      neutral.LoadGameValues();
      neutral.ImportStartingData();
      Players.Add(neutral);
      neutral.DoFirstTimeSetup();
      return neutral;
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
      // Every AI gets a personality: the one its setup names, or else the next one of a shuffled list
      // of the personalities no other AI has yet (all over again once every one is taken).
      List<PlayerAIPersonality> unused = new List<PlayerAIPersonality>();
      List<APlayer> unassigned = new List<APlayer>();
      for (int i = 1; i < (int)PlayerAIPersonality.AIP_Max; ++i)
      {
        unused.Add((PlayerAIPersonality)i);
      }
      foreach (APlayer plr in Players)
      {
        if (plr.PlayerType != APlayerType.PT_AI)
        {
          continue;
        }
        PlayerAIPersonality personality;
        if (plr.SetupState != null && !string.IsNullOrEmpty(plr.SetupState.Personality)
            && Enum.TryParse(plr.SetupState.Personality, out personality) && personality != PlayerAIPersonality.AIP_Default && personality != PlayerAIPersonality.AIP_Max)
        {
          unused.Remove(personality);
          plr.GetComponent<APlayerAI>().ConfigureAIAttributes(personality);
        }
        else
        {
          unassigned.Add(plr);
        }
      }
      List<PlayerAIPersonality> pool = new List<PlayerAIPersonality>();
      foreach (APlayer plr in unassigned)
      {
        if (pool.Count == 0)
        {
          if (unused.Count == 0)
          {
            for (int i = 1; i < (int)PlayerAIPersonality.AIP_Max; ++i)
            {
              unused.Add((PlayerAIPersonality)i);
            }
          }
          pool.AddRange(unused);
          unused.Clear();
          // Fisher-Yates with the game's generator.
          for (int i = pool.Count - 1; i > 0; --i)
          {
            int j = GameRand.Next(i + 1);
            PlayerAIPersonality tmp = pool[i];
            pool[i] = pool[j];
            pool[j] = tmp;
          }
        }
        PlayerAIPersonality pick = pool[0];
        pool.RemoveAt(0);
        if (plr.SetupState != null)
        {
          plr.SetupState.Personality = pick.ToString();
        }
        plr.GetComponent<APlayerAI>().ConfigureAIAttributes(pick);
      }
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

    // The turn count that buffs and decays of an object are measured against: the game's turn.
    public int GetEffectiveTurnCountForObject(GameObject obj)
    {
      return TurnCount;
    }

    // Every tile type that can appear as a resource on some terrain ("ValidTileResourceTerrain-<terrain>" tags)
    public List<AEntityInfo> GetAllResourceTileTypes()
    {
      List<AEntityInfo> result = new List<AEntityInfo>();
      foreach (AEntityInfo ei in AEntityInfoManager.Instance.EntityInfos.Values)
      {
        if (ei != null && ei.GetTagsFromRoot(ATerrainType.cValidTileResourceTerrainRoot).Count > 0)
          result.Add(ei);
      }
      return result;
    }

    // Fills the replacement codes of a text (for the given player).
    public string ApplyReplacementStrings(string text, APlayer forPlayer = null)
    {
      if (string.IsNullOrEmpty(text))
        return text;
      // "[#NAME]" becomes the player's game value (the visualized player's without one),
      // "%PLAYER%" the player's number
      APlayer plr = (forPlayer != null) ? forPlayer : GetVisualizedPlayer();
      string result = System.Text.RegularExpressions.Regex.Replace(text, @"\[(#[A-Za-z0-9_]+)\]", m =>
      {
        if (plr == null)
          return m.Value;
        float val = plr.GetGameValue(m.Groups[1].Value, false, true, 0f);
        return (val == Mathf.Floor(val)) ? ((int)val).ToString(System.Globalization.CultureInfo.InvariantCulture) : val.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
      });
      if (plr != null)
        result = result.Replace("%PLAYER%", plr.PlayerNum.ToString(System.Globalization.CultureInfo.InvariantCulture));
      return result;
    }

    // The turn as shown to the player (turn count plus the adjustment); years once a turn-year
    // conversion is active.
    public string GetTurnCountDisplayText(int turnAdjust)
    {
      int turn = TurnCount + turnAdjust;
      if (TurnYearConversions == null || TurnYearConversions.Count == 0)
        return turn.ToString();
      // The entry with the latest starting turn not after this turn (the first entry before any)
      ATurnYearConversionEntry entry = TurnYearConversions[0];
      foreach (ATurnYearConversionEntry e in TurnYearConversions)
      {
        if (e.StartingTurnNumber <= turn && (entry.StartingTurnNumber > turn || e.StartingTurnNumber > entry.StartingTurnNumber))
          entry = e;
      }
      int years = (turn - entry.StartingTurnNumber) * entry.YearsPerTurn;
      // A BC count runs down and passes into AD after 1 BC (there is no year 0)
      int signedYear = entry.IsBC ? -(entry.StartingYear - years) : entry.StartingYear + years;
      if (entry.IsBC && signedYear >= 0)
        signedYear += 1;
      if (signedYear < 0)
        return string.Format(AStringTable.Instance.GetString("UI-TurnPanel-YearBC"), -signedYear);
      return string.Format(AStringTable.Instance.GetString("UI-TurnPanel-YearAD"), signedYear);
    }

    // Delayed cards are kept in the game's string data as "DelayedCard-<turn>-<n>" = "<cardID>,<playerNum>".
    public static string cDelayedCardPrefix = "DelayedCard-";

    public void AddDelayedCard(string cardID, int playerNum, int playOnTurn)
    {
      AGameData gd = GetComponent<AGameData>();
      string root = cDelayedCardPrefix + playOnTurn + "-";
      int n = 0;
      while (!string.IsNullOrEmpty(gd.GetStringValue(root + n)))
        n++;
      gd.SetBaseValue(root + n, cardID + "," + playerNum);
    }

    // Queues the cards delayed until this turn and drops their entries.
    public void CheckForDelayedCards(int turnCount)
    {
      AGameData gd = GetComponent<AGameData>();
      string root = cDelayedCardPrefix + turnCount + "-";
      List<AGameDataStringEntry> due = gd.FindAllStringsWithPrefix(root, false);
      if (due == null)
        return;
      foreach (AGameDataStringEntry entry in new List<AGameDataStringEntry>(due))
      {
        string cardID, playerText;
        Split(entry.Value, ',', out cardID, out playerText);
        gd.RemoveStringValue(entry.Key);
        ADeck fromDeck;
        ACard card = ACard.FindFromText(cardID, out fromDeck);
        int playerNum;
        if (card == null || !int.TryParse(playerText, out playerNum))
        {
          ALogger.LogWarningFormat("Delayed card {0} could not be found", entry.Value);
          continue;
        }
        AQueuedCard queued = new AQueuedCard();
        queued.Card = card;
        queued.PlayerNum = playerNum;
        queued.FromDeck = fromDeck;
        queued.PlayType = CardPlayType.CPT_Event;
        AddToCardQueue(queued);
      }
    }

    // A unit waiting for its path (worked off by UpdatePathUnits)
    public void RequestPathUnit(APathRequestParams request)
    {
      PathRequestedUnits.Add(request);
    }

    // Queued path requests of units, worked off once per frame.
    public void UpdatePathUnits()
    {
      if (PathRequestedUnits.Count == 0)
        return;
      // Each unit waiting for a path heads on toward its multi-turn move target
      List<APathRequestParams> requests = new List<APathRequestParams>(PathRequestedUnits);
      PathRequestedUnits.Clear();
      foreach (APathRequestParams req in requests)
      {
        AEntityCharacter unit = req.PathingEntity;
        if (unit == null || unit.CurrentLoc == null)
          continue;
        ATileCoord target;
        if (!unit.GetMultiTurnMoveTarget(out target))
          continue;
        ALocation targetLoc = AMapController.Instance.GetLocation(target);
        if (targetLoc == null)
        {
          if (req.ShowWarnings)
            ALogger.LogWarningFormat("UpdatePathUnits: no location at {0} for unit {1}", target, unit.GetUniqueID());
          continue;
        }
        List<AEntityCharacter> group = unit.GetArmyUnits(false, false);
        AEntityCharacter.OrderGroupTowardsLocation(group, targetLoc, MoveResult.MV_Allowed, unit.CurrentLoc.TileCoord.TileDistance(target));
      }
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
      // A card shown in a dialog holds the queue until the dialog closes.
      if (CardQueueDialogCard != null)
        return true;
      while (CardQueue.Count > 0)
      {
        AQueuedCard queued = CardQueue[0];
        CardQueue.RemoveAt(0);
        if (ProcessQueuedCard(queued))
          return true;
      }
      if (CardQueueCompleteCallback != null)
      {
        UnityEngine.Events.UnityAction callback = CardQueueCompleteCallback;
        CardQueueCompleteCallback = null;
        callback();
      }
      return false;
    }

    // Shows the card to a local human (true: a dialog now waits), or carries it out at once.
    protected bool ProcessQueuedCard(AQueuedCard queued)
    {
      APlayer player = GetPlayer(queued.PlayerNum);
      // Online the card is shown on the machine of its player only, not on every machine showing the current player
      bool isLocal = player != null && (ANetworkManager.CheckIsOnline() ? player.PlayerNum == ANetworkManager.Instance.LocalPlayerNum : player.IsVisualized());
      bool showDialog = player != null && player.PlayerType == APlayerType.PT_Human && isLocal && AUIManager.Instance != null;
      if (queued.IsFake)
      {
        if (showDialog && AUIManager.Instance.PseudoCardPlayDialog != null)
        {
          CardQueueDialogCard = queued;
          AUIManager.Instance.ShowFakeCardDialog(queued.FakeCard, queued.PlayerNum, OnCardQueueDialogClosed);
          return true;
        }
        return false;
      }
      if (queued.Card == null)
        return false;
      // A card queued with a target is handed to that target (added), not played.
      if (!string.IsNullOrEmpty(queued.Target))
      {
        ACardEffects.ExecuteEffectAddCard(queued.Entity, queued.Target, queued.ExtraInfo, queued.Card, queued.TargetLimit, null, player);
        return false;
      }
      if (showDialog && AUIManager.Instance.ExplorationEventDialog != null && AUIManager.Instance.ExplorationEventDialog.GetComponent<ACardPlayDialog>() != null)
      {
        CardQueueDialogCard = queued;
        queued.DialogShown = true;
        AUIManager.Instance.ShowCardDialog(queued.Card, queued.PlayerNum, queued.Entity, OnCardQueueDialogClosed, queued.PlayType, queued.FromDeck, null, queued.VisualDelay);
        return true;
      }
      // Another machine's human answers it there, and the choice comes through the host
      if (ANetworkManager.CheckIsOnline() && player != null && player.PlayerType == APlayerType.PT_Human && !isLocal)
        return false;
      PlayCardAutomatically(queued.Card, queued.Entity, player);
      return false;
    }

    // Without a dialog the card's default choice is taken (the AI's pick).
    protected void PlayCardAutomatically(ACard card, AEntity entity, APlayer player)
    {
      if (card.CanPlay(entity, false, null, true, player) != CanPlayResult.CPR_CanPlay)
      {
        ALogger.LogWarningFormat("Queued card {0} cannot be played for player {1}", card.ID, player != null ? player.PlayerNum : -1);
        return;
      }
      APlayer prevPlayer = CurrPlayer;
      if (player != null)
        CurrPlayer = player;
      if (card.ExecutionType == CardEffectExecutionType.CX_Choice)
        card.OptionChoice(card.GetDefaultChoice(entity, player, null), entity);
      else
        card.Play(entity, null, player);
      CurrPlayer = prevPlayer;
    }

    protected void OnCardQueueDialogClosed(string payload, ADialogBase fromDialog)
    {
      CardQueueDialogCard = null;
      CheckCardQueue();
    }

    public void ShowOrPlayCard(ACard card, int playerNum)
    {
      APlayer player = GetPlayer(playerNum);
      GameObject source = card.GetEntitySource();
      AEntity executor = source != null ? source.GetComponent<AEntity>() : null;
      // Choices are offered to a local human through the card queue; everything else plays now.
      if (card.ExecutionType == CardEffectExecutionType.CX_Choice && player != null && player.PlayerType == APlayerType.PT_Human)
      {
        AQueuedCard queued = new AQueuedCard();
        queued.Card = card;
        queued.PlayerNum = playerNum;
        queued.Entity = executor;
        queued.PlayType = CardPlayType.CPT_Default;
        AddToCardQueue(queued);
        CheckCardQueue();
        return;
      }
      PlayCardAutomatically(card, executor, player);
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
      if (IsGameOver && !isForced)
        return;
      IsGameOver = true;
      GameOverType = gameOverType;
      int plrNum = (forPlayer != null) ? forPlayer.PlayerNum : -1;
      ALogger.Log(LogType.LT_StatusLog, string.Format("Game over: {0} for player {1} on turn {2}", gameOverType, plrNum, TurnCount));
      GameResultLog.AddEntry(ResultLogEntryType.RLE_GameOver, plrNum, -1, gameOverType, TurnCount.ToString(), "");

      if (AAchievementManager.Instance != null && forPlayer != null && forPlayer.PlayerType == APlayerType.PT_Human && forPlayer.IsVisualized())
        AAchievementManager.Instance.OnGameOver(gameOverType);

      // The result dialog: the victory one or the defeat one
      bool isVictory = IsGameOverResultVictory(gameOverType);
      GameObject dialogObj = isVictory ? AUIManager.Instance.GameOverWinDialog : AUIManager.Instance.GameOverLoseDialog;
      if (dialogObj != null)
      {
        AUIManager.Instance.ShowGameOverDialog(gameOverType, isVictory, isForced);
      }
    }

    /// <summary>
    /// Victory and defeat by elimination: the game is lost once every human is out, and won by the
    /// last nation standing.
    /// </summary>
    public void CheckGameOverConditions()
    {
      if (IsGameOver)
        return;
      List<APlayer> remaining = GetRemainingPlayers(false, false);
      bool hadHumans = CountPlayers(APlayerType.PT_Human, true) > 0;
      if (hadHumans && CountPlayers(APlayerType.PT_Human, false) == 0)
      {
        GameOver(cGameOverLosePrefix + cGameOverTypeEliminated, GetVisualizedPlayer(), false);
        return;
      }
      if (remaining.Count == 1)
      {
        APlayer winner = remaining[0];
        if (winner.PlayerType == APlayerType.PT_Human || !hadHumans)
          GameOver(cGameOverWinPrefix + cGameOverTypeConquest, winner, false);
        else
          GameOver(cGameOverLosePrefix + cGameOverTypeConquest, GetVisualizedPlayer(), false);
      }
    }

    /// <summary>
    /// At the start of player 1's turn, before the turn count moves on: once the turn about to
    /// begin is past the limit the game ends, won when the player on screen has the highest
    /// score, lost otherwise.
    /// </summary>
    public void CheckTurnLimit()
    {
      if (IsGameOver || TurnCountLimit <= 0 || TurnCount + 1 <= TurnCountLimit)
        return;
      APlayer visPlayer = GetVisualizedPlayer();
      int best = GetHighestScorePlayer();
      if (visPlayer != null && best == visPlayer.PlayerNum)
        GameOver(cGameOverWinPrefix + cGameOverTypeTurnLimit, visPlayer, false);
      else
        GameOver(cGameOverLosePrefix + cGameOverTypeTurnLimit, visPlayer, false);
    }

    // Result keys after the win/lose prefix
    public static string cGameOverTypeEliminated = "Eliminated", cGameOverTypeConquest = "Conquest", cGameOverTypeTurnLimit = "TurnLimit";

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

    // Entity type whose name a founded religion may override (its temple)
    public static string cReligionBuildingEntity = "B_TEMPLE";
    // Region game data naming the religion founded there
    public static string cReligionBirthplace = "ReligionBirthplace";
    // Root of the IDs of religions made up by players
    public static string cCustomReligionRoot = "REL_CUSTOM_";
    // Resources path of the default religions
    public static string cDefaultReligionsPath = "Data/Religions";

    /// <summary>
    /// A founded religion (or, failing that, a default one) by ID.
    /// </summary>
    public bool GetReligionInfo(string religionKey, out AReligionInfo religionInfo)
    {
      foreach (string text in ExistingReligions)
      {
        AReligionInfo info = AReligionInfo.CreateFromText(text);
        if (info.ID == religionKey)
        {
          religionInfo = info;
          return true;
        }
      }
      return GetDefaultReligionInfo(religionKey, out religionInfo);
    }

    public bool GetDefaultReligionInfo(string religionKey, out AReligionInfo religionInfo)
    {
      foreach (AReligionInfo info in GetDefaultReligions())
      {
        if (info.ID == religionKey)
        {
          religionInfo = info;
          return true;
        }
      }
      religionInfo = null;
      return false;
    }

    protected List<AReligionInfo> GetDefaultReligions()
    {
      if (DefaultReligions == null)
      {
        DefaultReligions = new List<AReligionInfo>();
        TextAsset asset = Resources.Load(cDefaultReligionsPath) as TextAsset;
        if (asset == null)
        {
          ALogger.LogWarning("No default religions at " + cDefaultReligionsPath);
          return DefaultReligions;
        }
        System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(List<string>));
        using (System.IO.Stream stream = GenerateStreamFromString(asset.text))
        {
          foreach (string line in (List<string>)xs.Deserialize(stream))
          {
            DefaultReligions.Add(AReligionInfo.CreateFromText(line));
          }
        }
      }
      return DefaultReligions;
    }

    public string GetReligionDisplayName(string religionKey, APlayer forPlayer = null)
    {
      AReligionInfo info;
      if (GetReligionInfo(religionKey, out info))
      {
        return info.DisplayName;
      }
      return AStringTable.Instance.GetString("UI-Religion-" + religionKey);
    }

    /// <summary>
    /// The player holding the region where a religion was founded (0 when nobody does).
    /// </summary>
    public int GetReligionController(string religionKey, out AEntityTile birthLocation)
    {
      birthLocation = null;
      foreach (ACity city in GetAllCities())
      {
        if (city.GetComponent<AGameData>().GetStringValue(cReligionBirthplace) == religionKey)
        {
          birthLocation = city.GetTile();
          return city.IsVassal() ? 0 : city.PlayerNum;
        }
      }
      return 0;
    }

    /// <summary>
    /// Followers of each founded religion over every region (and the non-believers under the
    /// none key), as counts or as fractions of the world's people.
    /// </summary>
    public Dictionary<string, float> GetGlobalReligionPopulation(bool asFraction, bool includeUnfounded = false)
    {
      Dictionary<string, float> pops = new Dictionary<string, float>();
      foreach (string text in ExistingReligions)
      {
        pops[AReligionInfo.CreateFromText(text).ID] = 0f;
      }
      if (includeUnfounded)
      {
        foreach (AReligionInfo info in GetDefaultReligions())
        {
          if (!pops.ContainsKey(info.ID))
          {
            pops[info.ID] = 0f;
          }
        }
      }
      float total = 0f;
      foreach (ACity city in GetAllCities())
      {
        foreach (KeyValuePair<string, int> entry in city.GetReligiousPopulation())
        {
          float prev;
          pops.TryGetValue(entry.Key, out prev);
          pops[entry.Key] = prev + entry.Value;
          total += entry.Value;
        }
      }
      if (asFraction && total > 0f)
      {
        foreach (string key in new List<string>(pops.Keys))
        {
          pops[key] = pops[key] / total;
        }
      }
      return pops;
    }

    /// <summary>
    /// IDs of the default religions nobody has founded yet.
    /// </summary>
    public List<string> GetAvailableDefaultReligions()
    {
      List<string> available = new List<string>();
      foreach (AReligionInfo info in GetDefaultReligions())
      {
        if (!IsReligionFounded(info.ID))
        {
          available.Add(info.ID);
        }
      }
      return available;
    }

    public bool IsReligionFounded(string religionKey)
    {
      foreach (string text in ExistingReligions)
      {
        if (AReligionInfo.CreateFromText(text).ID == religionKey)
        {
          return true;
        }
      }
      return false;
    }

    public void SetupReligionNameOverrides(AReligionInfo religionInfo, string buildingName)
    {
      religionInfo.EntityTypeDisplayNameOverrides[cReligionBuildingEntity] = buildingName;
    }

    /// <summary>
    /// A blank religion for a player to name, with the first free icon.
    /// </summary>
    public AReligionInfo CreateNewCustomReligion(APlayer forPlayer)
    {
      AReligionInfo info = new AReligionInfo();
      int index = 0;
      AReligionInfo existing;
      while (GetReligionInfo(cCustomReligionRoot + index, out existing))
      {
        index++;
      }
      info.ID = cCustomReligionRoot + index;
      info.DisplayName = (forPlayer != null) ? forPlayer.GetNationName(true) : info.ID;
      int icon = 0;
      while (icon < cReligionIconCount && !IsReligionIconIndexAvailable(icon))
      {
        icon++;
      }
      info.IconName = cReligionIconNameRoot + (icon % cReligionIconCount);
      return info;
    }

    public bool IsReligionIconIndexAvailable(int iconIndex)
    {
      string iconName = cReligionIconNameRoot + iconIndex;
      foreach (string text in ExistingReligions)
      {
        if (AReligionInfo.CreateFromText(text).IconName == iconName)
        {
          return false;
        }
      }
      return true;
    }

    public List<int> GetPlayersWithStateReligion(string religionKey)
    {
      List<int> players = new List<int>();
      foreach (APlayer plr in Players)
      {
        if (plr != null && plr.IsReal() && !plr.IsEliminated && plr.GetReligion() == religionKey)
        {
          players.Add(plr.PlayerNum);
        }
      }
      return players;
    }

    public int GetFoundedReligionCount()
    {
      return ExistingReligions.Count;
    }

    /// <summary>
    /// Founds a religion in a region of the founder: refused (with the reason) when the player
    /// may not found one (secular, or the limit reached), the religion exists already, or the
    /// region is not the founder's. The region is filled with believers, it becomes the
    /// birthplace, and a player without a religion takes it up.
    /// </summary>
    public bool FoundReligion(AReligionInfo religionInfo, ACity city, APlayer founder, out string failureText)
    {
      failureText = "";
      if (religionInfo == null || string.IsNullOrEmpty(religionInfo.ID) || !ACity.IsReligionReal(religionInfo.ID))
      {
        failureText = AStringTable.Instance.GetString("UI-Religion-Invalid");
        return false;
      }
      if (founder == null || !founder.CanCreateNewReligion())
      {
        failureText = AStringTable.Instance.GetString("UI-Religion-CannotCreate");
        return false;
      }
      if (IsReligionFounded(religionInfo.ID))
      {
        failureText = AStringTable.Instance.GetString("UI-Religion-AlreadyFounded");
        return false;
      }
      if (city == null || city.PlayerNum != founder.PlayerNum || city.IsOutpost())
      {
        failureText = AStringTable.Instance.GetString("UI-Religion-InvalidRegion");
        return false;
      }
      ExistingReligions.Add(religionInfo.GetAsText());
      city.GetComponent<AGameData>().SetBaseValue(cReligionBirthplace, religionInfo.ID);
      // The religion's starting building (its holy site) stands in the birthplace
      AEntity.CreateEntity(null, AReligionInfo.cCreateReligionStartingBuildingEntity, city.GetLocation(), founder.PlayerNum, false);
      city.FullRefreshEconomy(true);
      city.AdjustReligionPoints(religionInfo.ID, city.GetPopulation() * ACity.cReligionPointsPerPop, true, ATileCoord.Invalid);
      if (!ACity.IsReligionReal(founder.GetReligion()))
      {
        founder.SetReligion(religionInfo.ID);
      }
      // A player founds one religion: the flag Mysticism set is taken back
      founder.GetComponent<AGameData>().SetBaseValue("CanFoundReligion", 0f);
      AAchievementManager.Instance.OnReligionCreated(founder);
      return true;
    }

    #endregion

    #region Combat

    /// <summary>
    /// Fights the attack of an army from attackFromLoc on targetLoc. With a simulation, the
    /// combat is run simulationCount times on the simulation seeds, the results are added to the
    /// simulation, every unit is put back as it was and gets the average damage as simulated
    /// damage (the odds preview). Otherwise the combat is fought once: the capture is stored (and
    /// shown by the combat viewer as the option says), the dead go to PendingDead, the defenders
    /// left at targetLoc retreat to a free neighbouring tile (or die), and when the attacker wins
    /// and advances its unbroken units move in and an enemy city there is taken.
    /// </summary>
    protected void DoPendingCombatInternal(ALocation attackFromLoc, ALocation targetLoc, List<AEntityCharacter> attackers, bool advanceAfterCombat, bool isAirAttack, int simulationCount, ACombatSimulation simulation = null)
    {
      ACombatManager combatManager = ACombatManager.Instance;
      List<AEntityCharacter> attackUnits = new List<AEntityCharacter>(attackers);
      ACombatManager.DetermineAttackingArmyUnits(attackUnits, targetLoc, simulation == null, out bool allAir, out ALocation fromLoc);
      if (attackUnits.Count == 0 || targetLoc == null)
      {
        return;
      }
      if (attackFromLoc == null)
      {
        attackFromLoc = fromLoc;
      }

      int attackerPlayer = attackUnits[0].PlayerNum;
      int unitLayer = (isAirAttack || allAir) ? cUnitLayerAll : attackUnits[0].UnitLayer;
      List<AEntityCharacter> defenders = new List<AEntityCharacter>();
      List<AEntityCharacter> defenderNonCombatants = new List<AEntityCharacter>();
      ACombatManager.DetermineDefendingUnits(targetLoc, attackerPlayer, unitLayer, defenders, defenderNonCombatants);

      if (simulation != null)
      {
        RunCombatSimulations(combatManager, attackFromLoc, targetLoc, attackUnits, defenders, Math.Max(1, simulationCount), simulation);
        return;
      }

      ACombatCapture capture = null;
      if (defenders.Count > 0)
      {
        capture = combatManager.CreateCapture(attackFromLoc, targetLoc, attackUnits, defenders);
      }
      ACombatSimulationResult result = combatManager.ResolveCombat(attackFromLoc, targetLoc, attackUnits, defenders, UnityEngine.Random.Range(1, int.MaxValue), capture);
      if (capture != null)
      {
        capture.WinningPlayer = result.WinningPlayer;
        combatManager.StoreCombat(capture);
      }

      ApplyCombatResult(result, targetLoc, attackUnits, defenders, defenderNonCombatants, advanceAfterCombat);

      attackFromLoc?.ClearCachedCombatSimulation();
      targetLoc.ClearCachedCombatSimulation();

      if (capture != null && AUIManager.Instance != null && (IsVisualizedPlayer(capture.AttackerPlayer) || IsVisualizedPlayer(capture.DefenderPlayer)))
      {
        AUIManager.Instance.CheckOptionsAndOpenCombatViewer(capture.ID, targetLoc.TileCoord);
      }
    }

    private void RunCombatSimulations(ACombatManager combatManager, ALocation attackFromLoc, ALocation targetLoc, List<AEntityCharacter> attackUnits, List<AEntityCharacter> defenders, int simulationCount, ACombatSimulation simulation)
    {
      List<AEntityCharacter> allUnits = new List<AEntityCharacter>(attackUnits);
      allUnits.AddRange(defenders);
      float[] startHealth = new float[allUnits.Count];
      float[] startCommand = new float[allUnits.Count];
      float[] healthLost = new float[allUnits.Count];
      float[] commandLost = new float[allUnits.Count];
      for (int u = 0; u < allUnits.Count; ++u)
      {
        AGameData data = allUnits[u].GetComponent<AGameData>();
        startHealth[u] = data.GetRawValue(AEntityCharacter.cStatHealth, out bool healthSet);
        startCommand[u] = data.GetRawValue(AEntityCharacter.cStatCommand, out bool commandSet);
      }

      string resultKey = ACombatSimulationResult.GetResultKey(targetLoc);
      if (!simulation.Results.TryGetValue(resultKey, out List<ACombatSimulationResult> results))
      {
        results = new List<ACombatSimulationResult>();
        simulation.Results.Add(resultKey, results);
      }

      for (int i = 0; i < simulationCount; ++i)
      {
        results.Add(combatManager.ResolveCombat(attackFromLoc, targetLoc, attackUnits, defenders, combatManager.GetCombatSimulationSeed(i), null));
        // Put every unit back as it was before this run
        for (int u = 0; u < allUnits.Count; ++u)
        {
          AGameData data = allUnits[u].GetComponent<AGameData>();
          healthLost[u] += startHealth[u] - data.GetRawValue(AEntityCharacter.cStatHealth, out bool healthSet);
          commandLost[u] += startCommand[u] - data.GetRawValue(AEntityCharacter.cStatCommand, out bool commandSet);
          if (healthSet)
          {
            data.SetBaseValue(AEntityCharacter.cStatHealth, startHealth[u]);
          }
          if (commandSet)
          {
            data.SetBaseValue(AEntityCharacter.cStatCommand, startCommand[u]);
          }
        }
      }

      for (int u = 0; u < allUnits.Count; ++u)
      {
        AGameData data = allUnits[u].GetComponent<AGameData>();
        data.SetBaseValue(AEntityCharacter.cSimulatedDamageHealth, healthLost[u] / simulationCount);
        data.SetBaseValue(AEntityCharacter.cSimulatedDamageCommand, commandLost[u] / simulationCount);
      }
    }

    private void ApplyCombatResult(ACombatSimulationResult result, ALocation targetLoc, List<AEntityCharacter> attackUnits, List<AEntityCharacter> defenders, List<AEntityCharacter> defenderNonCombatants, bool advanceAfterCombat)
    {
      GrantCombatXP(attackUnits, result.AttackerWon);
      GrantCombatXP(defenders, !result.AttackerWon);

      List<AEntityCharacter> leaving = new List<AEntityCharacter>();
      foreach (AEntityCharacter unit in attackUnits)
      {
        if (!unit.IsAlive())
        {
          AddPendingDead(unit);
        }
      }
      foreach (AEntityCharacter unit in defenders)
      {
        if (!unit.IsAlive())
        {
          AddPendingDead(unit);
        }
        else if (result.AttackerWon)
        {
          leaving.Add(unit);
        }
      }

      if (!result.AttackerWon)
      {
        return;
      }

      // Whoever is left on the lost tile (routed units, non-combatants) retreats, per player
      leaving.AddRange(defenderNonCombatants);
      while (leaving.Count > 0)
      {
        int plr = leaving[0].PlayerNum;
        List<AEntityCharacter> group = leaving.FindAll(u => u.PlayerNum == plr);
        leaving.RemoveAll(u => u.PlayerNum == plr);
        RetreatUnits(group, targetLoc);
      }

      if (!advanceAfterCombat)
      {
        return;
      }

      int attackerPlayer = attackUnits[0].PlayerNum;
      foreach (AEntityCharacter unit in attackUnits)
      {
        if (unit.IsUnbroken())
        {
          unit.MoveTo(targetLoc, false, false, false, true, false, out MoveResult moveResult, true);
        }
      }

      // The winner takes an enemy city standing on the tile
      AEntityTile tile = targetLoc.GetTile();
      if (tile != null && tile.GetComponent<ACity>() != null && targetLoc.PlayerNum > 0 && targetLoc.PlayerNum != attackerPlayer)
      {
        int loserPlayer = targetLoc.PlayerNum;
        ACity city = tile.GetComponent<ACity>();
        targetLoc.SetPlayer(attackerPlayer);
        city.PlayerNum = attackerPlayer;
        // The region's towns are taken with it and pay their loot
        foreach (ATown town in city.GetTowns())
        {
          town.ApplyLooting(attackerPlayer);
        }
        GetPlayer(attackerPlayer).ResetCityCache(true);
        GetPlayer(loserPlayer).OnRegionLost(city);
      }
    }

    /// <summary>
    /// Moves the units off fromLoc to a free neighbouring tile they may enter; with none, they die.
    /// </summary>
    private void RetreatUnits(List<AEntityCharacter> units, ALocation fromLoc)
    {
      AEntityCharacter first = units[0];
      ALocation retreatLoc = fromLoc.GetClosestValid(first.PlayerNum, units.Count, 1, first.MoveType, first.UnitLayer);
      foreach (AEntityCharacter unit in units)
      {
        if (retreatLoc == null)
        {
          AddPendingDead(unit);
        }
        else
        {
          unit.MoveTo(retreatLoc, false, false, false, true, false, out MoveResult moveResult, true);
        }
      }
    }

    // Surviving units gain combat XP: the winner's game value for the winning side, the survivor's
    // for the other
    private void GrantCombatXP(List<AEntityCharacter> units, bool isWinner)
    {
      foreach (AEntityCharacter unit in units)
      {
        if (!unit.IsAlive())
        {
          continue;
        }
        APlayer plr = GetPlayer(unit.PlayerNum);
        if (plr != null && plr.TryGetGameValue(isWinner ? APlayer.cGameValCombatXPWinner : APlayer.cGameValCombatXPSurvivor, out float xp) && xp != 0f)
        {
          unit.GetComponent<AGameData>().AdjustBaseValue(AEntityCharacter.cStatCombatXP, xp, true);
        }
      }
    }

    #endregion

    #region Save state

    public void Capture(AGameState state)
    {
      state.TurnCount = TurnCount;
      state.CurrentPhase = CurrentPhase;
      state.IsGameOver = IsGameOver;
      AGameData gameData = GetComponent<AGameData>();
      if (gameData != null)
      {
        state.GameData = new AGameDataState();
        gameData.CaptureState(state.GameData);
      }
      state.ResultLog = GameResultLog;
      state.GameID = GameID;
      state.FullLogText = FullLogTextSB.ToString();
      state.CurrentPlayerID = GetCurrentPlayerNum();
      state.OnlineGame = OnlineGame;
      state.GameIsValidForTelemetry = GameIsValidForTelemetry;
      state.NextFreeStackID = NextFreeStackID;
      state.ShouldDoAutosaves = ShouldDoAutosaves;
      state.NextAutosaveTurn = NextAutosaveTurn;
      state.NextFreeFakeNeutralPlayerOffset = NextFreeFakeNeutralPlayerOffset;
      state.NextFreeCommandID = NextFreeCommandID;
      if (ACommandManager.Instance != null)
      {
        state.CommandManagerLastExecutedCommandID = ACommandManager.Instance.LastExecutedCommandID;
        state.CommandManagerExecutableCommandID = ACommandManager.Instance.ExecutableCommandID;
      }
      state.CombatSimulationSeeds = new List<int>();
      if (ACombatManager.Instance != null)
      {
        state.CombatSimulationSeeds.AddRange(ACombatManager.Instance.CombatSimulationSeeds);
      }
      state.EntityInfo = new List<AEntityInfoEntry>();
      if (AEntityInfoManager.Instance != null)
      {
        foreach (KeyValuePair<string, AEntityInfo> kv in AEntityInfoManager.Instance.EntityInfos)
        {
          AEntityInfoEntry entry = new AEntityInfoEntry();
          entry.TypeID = kv.Key;
          entry.Info = kv.Value;
          state.EntityInfo.Add(entry);
        }
      }
      state.NameTables = new List<AEntityNameTableState>();
      foreach (AEntityNameTable table in NameTables.Values)
      {
        AEntityNameTableState tableState = new AEntityNameTableState();
        tableState.ID = table.ID;
        tableState.TableType = table.TableType;
        tableState.Names = new List<string>(table.Names);
        tableState.UsageCounts = new List<int>(table.UsageCounts);
        state.NameTables.Add(tableState);
      }
      state.Seed = AGameConstants.Instance != null ? AGameConstants.Instance.GetSeed() : 0;
      state.GameRand = GameRand;
      state.TurnCountLimit = TurnCountLimit;
      state.TurnCountWarning = TurnCountWarning;
      state.TurnYearConversionSet = TurnYearConversionActiveSet;
      state.ChosenAges = new List<string>(ChosenAges);
      state.ExistingReligions = new List<string>(ExistingReligions);
    }

    public void Apply(AGameState state)
    {
      TurnCount = state.TurnCount;
      CurrentPhase = state.CurrentPhase;
      IsGameOver = state.IsGameOver;
      AGameData gameData = GetComponent<AGameData>();
      if (gameData != null && state.GameData != null)
      {
        gameData.ApplyState(state.GameData);
      }
      GameResultLog = state.ResultLog ?? new AGameResultLog();
      GameID = state.GameID;
      FullLogTextSB.Clear();
      FullLogTextSB.Append(state.FullLogText);
      OnlineGame = state.OnlineGame;
      GameIsValidForTelemetry = state.GameIsValidForTelemetry;
      NextFreeStackID = state.NextFreeStackID;
      ShouldDoAutosaves = state.ShouldDoAutosaves;
      NextAutosaveTurn = state.NextAutosaveTurn;
      NextFreeFakeNeutralPlayerOffset = state.NextFreeFakeNeutralPlayerOffset;
      NextFreeCommandID = state.NextFreeCommandID;
      if (ACommandManager.Instance != null)
      {
        ACommandManager.Instance.LastExecutedCommandID = state.CommandManagerLastExecutedCommandID;
        ACommandManager.Instance.ExecutableCommandID = state.CommandManagerExecutableCommandID;
      }
      if (ACombatManager.Instance != null && state.CombatSimulationSeeds != null)
      {
        ACombatManager.Instance.CombatSimulationSeeds = new List<int>(state.CombatSimulationSeeds);
      }
      if (AEntityInfoManager.Instance != null && state.EntityInfo != null)
      {
        foreach (AEntityInfoEntry entry in state.EntityInfo)
        {
          AEntityInfoManager.Instance.EntityInfos[entry.TypeID] = entry.Info;
        }
      }
      if (state.NameTables != null)
      {
        NameTables.Clear();
        foreach (AEntityNameTableState tableState in state.NameTables)
        {
          AEntityNameTable table = new AEntityNameTable();
          table.Init(tableState.ID, tableState.TableType, tableState.Names);
          for (int i = 0; i < table.UsageCounts.Count && i < tableState.UsageCounts.Count; i++)
          {
            table.UsageCounts[i] = tableState.UsageCounts[i];
          }
          NameTables[tableState.ID] = table;
        }
      }
      if (AGameConstants.Instance != null)
      {
        AGameConstants.Instance.SetSeed(state.Seed);
      }
      // The saved generator carries on where it stopped; a save without one starts from the seed.
      GameRand = state.GameRand ?? new System.Random(state.Seed);
      TurnCountLimit = state.TurnCountLimit;
      TurnCountWarning = state.TurnCountWarning;
      TurnYearConversionActiveSet = state.TurnYearConversionSet;
      if (TurnYearConversionActiveSet >= 0 && TurnYearConversionActiveSet < TurnYearConversionSets.Count)
      {
        TurnYearConversions = TurnYearConversionSets[TurnYearConversionActiveSet];
      }
      ChosenAges = new List<string>(state.ChosenAges ?? new List<string>());
      ExistingReligions = new List<string>(state.ExistingReligions ?? new List<string>());
    }

    #endregion
  }
}
