/*
 * Holds the game's setup sequence and many lookup and text helpers. DoPregamePrep loads managers
 * in a fixed order and, for a new game, seeds randomness, resets turn state, prepares decks and
 * players, and builds the map. The resource helpers combine a stored value with its "Growth" and
 * per-turn keys. The display-name helpers turn game-data keys into string-table keys by matching
 * prefixes. Location and entity lookups walk the locations root, the map controller, the entity
 * registry and an ID cache. Phase updaters are queued and then applied in one batch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace ElveNo
{

public partial class AGame : MonoBehaviour
{
  /// <summary>
  /// Setup runs in a fixed order: the string table and name tables, goods (new game only),
  /// landmarks, then map setup. Everything after map setup runs only for a new game, so a loaded
  /// game stops once the map controller has been set up.
  /// </summary>
  public void DoPregamePrep( bool newGame )
  {
    // Each stage is timed by its own scoped profile, and that profile is stopped explicitly at the
    // end of the stage.
    AScopedProfile profileA = new AScopedProfile("DoPregamePrep A", false);
    StringTable = FindObjectOfType<AStringTable>().gameObject;
    CreateNameTables();

    // Goods are loaded only for a new game, so a loaded game keeps the goods it already has.
    if (newGame)
    {
      AGoodsManager.Instance.LoadGoods();
    }
    ALandmarkManager.Instance.LoadFromXML();
    profileA.Stop();

    AScopedProfile profileB = new AScopedProfile("DoPregamePrep B", false);
    // Map setup gets the same newGame flag, so a single call covers both the new-game and
    // loaded-game paths.
    AMapController.Instance.DoSetup( newGame );
    profileB.Stop();
  
    // shuffle here instead of inside ADeckContainer::Awake to make it deterministic in all cases
    if (newGame)
    {
      AScopedProfile profileC = new AScopedProfile("DoPregamePrep C", false);
      SetSeed( AMapController.Instance.MapParams.Seed ); // the game's randomness follows the map seed
      // Seeding comes before loading values, resolving imports and the deck loop below, so all of
      // them run after the seed is set.
      LoadGameValues();
      AEntityInfoManager.Instance.ResolveImports();

      // Turn state is reset to turn 0 at the turn-start phase. The next phase change is scheduled
      // two frames ahead; for example, FrameCount 500 gives a target of 502.
      TurnCount = 0;
      CurrentPhase = GamePhase.cPhaseTurnStart;
      CurrentPhaseBeginTime = 0.1f;
      NextPhaseTargetFrame = FrameCount + 2;
        
      foreach (ADeck deck in ADeckManager.Instance.GetAllManagedDecks())
      {
        // Imports are generated for every deck. Only decks whose container exists and has
        // ShuffleAtGameStart set are reshuffled; a deck with no container is not reshuffled.
        deck.GenerateImports();
        ADeckContainer container = ADeck.GetDeckContainer(deck.DeckName, ADeckManager.Instance.gameObject);

        if (container != null && container.ShuffleAtGameStart)
        {
          deck.ResetShuffle();
        }
      }
      profileC.Stop();

      AScopedProfile profileD = new AScopedProfile("DoPregamePrep D", false);
      // Player number 0 is treated as the neutral player here. It is created only when no non-null
      // player already has that number, so it is never added twice.
      if (!Players.Exists(p => p != null && p.PlayerNum == 0))
      {
        CreateNeutralPlayer();
      }
      // setup players
      foreach( APlayer plr in Players )
      {
        if (plr.IsReal()) // player is valid (not an NPC or out of the game yet)
        {
          // CurrPlayer points at each real player during these three calls. It is reset to null
          // once the loop ends.
          CurrPlayer = plr;
          
          // Every real player gets the same base research entry before its starting data is
          // imported.
          plr.SetResearched("TECHAGE1-BASE");
          plr.ImportStartingData();
          plr.InitSocialFabric();
        }
      }

      CurrPlayer = null;

      // Player decks, combat seeds and phase updates come after the player loop, so they run with
      // every real player already prepared.
      ADeckManager.Instance.CreatePlayerDecks(null);
      ACombatManager.Instance.SafeSetupCombatSimulationSeeds();
      SendPhaseUpdates();
        
      AMapController    ctrlr = AMapController.Instance;
      
      // ForceNewMap is set and the terrain is sized to the controller's width and height before
      // CreateNewMap builds the map.
      ctrlr.ForceNewMap = true;
      
      AMeshTerrain.Instance.SetTerrainSize(ctrlr.Width, ctrlr.Height);
      profileD.Stop();
      
      AScopedProfile profileE = new AScopedProfile("DoPregamePrep E", false);
      ctrlr.CreateNewMap();// make a new map
      profileE.Stop();
  
      // The AI personality check runs last, after players and the map exist.
      EnsureAIPersonalityDistribution();
    }
  }

  /// <summary>
  /// Returns the per-turn change as the growth part plus a flat per-turn amount. A
  /// "&lt;key&gt;Growth" value is a multiplier on the base. For example, base 200, growth 1.05 and
  /// per-turn 3 give (210 - 200) + 3 = 13. With no growth key only the per-turn part counts, and a
  /// missing per-turn key adds 0. A stored growth of 0 gives a growth part of minus the base.
  /// </summary>
  public float GetResourceChange(AGameData gd, string gameDataResourceKey)
  {
    float baseValue = gd.GetFloatValue(gameDataResourceKey, 0.0f);
    string changePercentageKey = string.Format("{0}Growth", gameDataResourceKey);
    // The per-turn key is the resource key followed by the cPerTurnSuffix constant.
    string perTurnKey = string.Format("{0}" + cPerTurnSuffix, gameDataResourceKey);
    
    float changePercentage = 0.0f;
    float changeFromPercentage = 0.0f;
    if (gd.CheckForFloatValue(changePercentageKey, out changePercentage))
    {
      // If we have a change percentage, then remove the quantity from the base stat
      //   value (because we have a percentage to multiply with)
      changeFromPercentage = (baseValue * changePercentage) - baseValue;
    }
    
    float perTurnValue = gd.GetFloatValue(perTurnKey, 0.0f);
    
    return changeFromPercentage + perTurnValue;
  }

  /// <summary>
  /// Builds one display line from the raw key (the name is not localized), the current value and
  /// the computed change. The offsets are added to the change and to the current value before
  /// formatting. Only the max value is read without an offset.
  /// </summary>
  public string GetResourceDisplay(AGameData gd, string resKey, float offsetCurr, float offsetChange, bool showCurrVal = true, bool showIfZero = true)
  {
    StringBuilder sb = new StringBuilder();
    string displayName = resKey;
    float maxValue = gd.GetFloatValue(string.Format("{0}Max", resKey), 0.0f);
    float changeValue = GetResourceChange(gd, resKey) + offsetChange;
    float currValue = gd.GetFloatValue(resKey, 0.0f) + offsetCurr;
    
    // An empty result happens only when both values are zero and showIfZero is false. A zero
    // current value with a non-zero change is still shown.
    if (changeValue == 0.0f && currValue == 0.0f && !showIfZero)
    {
      return string.Empty;
    }
    
    string changeText = string.Empty;
    if (showCurrVal)
    {
      if (changeValue != 0.0f)
      {
        string sign = string.Empty;
        if (changeValue > 0.0f)
        {
          sign = "+";
        }
        // F0 rounds to whole numbers. Only positive changes get an explicit "+", since negative
        // numbers carry their own minus. For example, key R-Food with current 40, max 100 and
        // change 12.6 gives "R-Food: 40 / 100 (+13)".
        changeText = string.Format("({1}{0:F0})", changeValue, sign);
      }
      
      // A max of zero or less is treated as no cap and left out of the line.
      if (maxValue > 0.0f)
      {
        sb.AppendFormat("{2}: {0:F0} / {1} {3}\n", currValue, maxValue, displayName, changeText);
      }
      else
      {
        sb.AppendFormat("{1}: {0:F0} {2}\n", currValue, displayName, changeText);
      }
    }
    else
    {
      // Change-only mode drops the parentheses. When the change is zero nothing is appended, so
      // the result is empty even if showIfZero is true.
      if (changeValue != 0.0f)
      {
        string sign = string.Empty;
        if (changeValue > 0.0f)
        {
          sign = "+";
        }
        changeText = string.Format("{1}{0:F0}", changeValue, sign);
      }
      
      if (!string.IsNullOrEmpty(changeText))
      {
        sb.AppendFormat("{1}: {0}\n", changeText, displayName);
      }
    }
    
    return sb.ToString();
  }

  /// <summary>
  /// Moves resources out of takeFrom into addTo, and also subtracts them from the owner's game
  /// data. Keys the owner doesn't hold as a float value are skipped entirely.
  /// </summary>
  public void TransferResources(AGameData resourceOwnerGameData, AResourceSet takeFrom, AResourceSet addTo)
  {
    foreach(AResourceSetEntry entry in takeFrom.Entries)
    {
      float amountToAdd = 0f;
      if (resourceOwnerGameData.CheckForFloatValue(entry.Key, out amountToAdd))
      {
        // The transfer is the smaller of the entry and the owner's amount. For example, an entry
        // of 30 with the owner holding 20 moves 20: takeFrom and the owner each drop by 20, addTo
        // gains 20, and 10 stays in takeFrom.
        float transferAmt = entry.Val;
        if (transferAmt > amountToAdd)
        {
          // Never transfer more than the owner actually has
          transferAmt = amountToAdd;
        }
        
        // Remove the resource from the actual game data
        takeFrom.AdjustBy(entry.Key, transferAmt * -1f);
        resourceOwnerGameData.AdjustBaseValueCapped(entry.Key, transferAmt * -1f);

        // Transfer the consumed resources over
        addTo.AdjustBy(entry.Key, transferAmt);
      }
    }
  }

  public void AddPhaseUpdater(IPhaseUpdater pupd)
  {
    // Additions are only queued here. PhaseUpdates itself changes only when
    // ApplyPendingPhaseUpdaterChanges runs.
    PendingPhaseUpdateAdds.Add(pupd);
  }
  /// <summary>
  /// Queued adds are applied before queued removes, so an updater queued for both in one batch is
  /// added and then removed. Both pending lists are emptied afterwards.
  /// </summary>
  public void ApplyPendingPhaseUpdaterChanges()
  {
    foreach(IPhaseUpdater pupd in PendingPhaseUpdateAdds)
    {
      PhaseUpdates.Add(pupd);
    }
    
    foreach(IPhaseUpdater pupd in PendingPhaseUpdateRemoves)
    {
      PhaseUpdates.Remove(pupd);
    }
    
    PendingPhaseUpdateAdds.Clear();
    PendingPhaseUpdateRemoves.Clear();
  }
  
  public void RemovePhaseUpdater(IPhaseUpdater pupd)
  {
    // Removal is queued just like additions and takes effect on the next apply.
    PendingPhaseUpdateRemoves.Add(pupd);
  }

  public bool GameDataDisplayAsTileCoord(string gdName)
  {
    // A key is shown as a tile coordinate purely by its prefix; the rest of the key is not
    // checked.
    if (gdName.StartsWith(ACity.cSpawnAtTypeRoot))
    {
      return true;
    }
    
    return false;
  }
  
  public bool GameDataDisplayAsPercentage(string gdName)
  {
    if (gdName.StartsWith(ALandmarkManager.cStatExpeditionChance))
    {
      return true;
    }
    
    return false;
  }
  
  public string GetSocialFabricDisplayName(string meterKey)
  {
    // Keys like this follow a fixed pattern; for example, meter key X becomes
    // "Game-SocialFabric-X-DisplayName".
    string locKey = String.Format("Game-SocialFabric-{0}-DisplayName", meterKey);
    return AStringTable.Instance.GetString(locKey);
  }

  public string GetFactionDisplayName(string factionID)
  {
    string locKey = String.Format("Game-Faction-{0}-DisplayName", factionID);
    return AStringTable.Instance.GetString(locKey);
  }
  
  public string GetPowerDisplayName(string powerID, APlayer plr)
  {
    // The power is looked up on the player's culture power manager. An unknown ID logs a warning
    // and returns an empty string instead of a display name.
    ACulturePower power = plr.GetComponent<ACulturePowerManager>().GetCulturePower(powerID);
    if (power == null)
    {
      ALogger.LogWarning("Unknown power ID " + powerID);
      return "";
    }
    
    return power.GetDisplayName();
  }
  
  public string GetDomainXPDisplayName(string resKey)
  {
    string locKey = "UI-CulturePowerLens-" + resKey;
    return AStringTable.Instance.GetString(locKey);
  }
  
  public string GetNeutralSubtypeDisplayName(int subType)
  {
    string locKey = "Game-Misc-NeutralSubtype-" + subType.ToString();
    return AStringTable.Instance.GetString(locKey);
  }
  
  /// <summary>
  /// Prefix branches are tried in order, and the first one that returns wins. A key that matches a
  /// branch but can't be resolved there falls through to the generic "Game-GameData-Misc-" key. The
  /// relationship, embassy, consume-good and religion-point checks form one else-if chain, so a
  /// relationship key without three parts skips the rest of that chain.
  /// </summary>
  public string GetGameDataDisplayName(string gdName)
  {
    // Allows "workableProd-X" and "R-X" to be used interchangeably to indicate resource X
    if (gdName.StartsWith(AWorkerManager.cWorkable))
    {
      // After stripping, the remainder goes through the normal prefix checks; cWorkable followed
      // by a resource key is handled like that resource key.
      gdName = gdName.Remove(0, AWorkerManager.cWorkable.Length);
    }
    
    // T-<tag>, R-<res>, S-<stat>, G-<goods>
    // P-<power>
    // E-<ent id>
    // CU-, TER-, CPX- 
    if (gdName.StartsWith(cGameDataResourcePrefix))
    {
      string resKey;
      // In the case of faith, we have to look up who the current religion is (as an ID)
      //   R-Faith(-CityDevotionPoints)-<religion id>
      if (gdName.StartsWith(ACity.cResCityFaith))
      {
        string devotionPointsResKeyAndReligionIDSeparator;
        string religionKey;
        // Split fills two outputs, and the second is taken as the religion ID. A real religion
        // shows its name for the visualized player; otherwise the generic player-religion faith
        // string is used.
        Split(gdName, '-', out devotionPointsResKeyAndReligionIDSeparator, out religionKey);
        if (ACity.IsReligionReal(religionKey))
        {   
          return GetReligionDisplayName(religionKey, AGame.Instance.GetVisualizedPlayer());
        }
        else
        {
          return AStringTable.Instance.GetString("Game-Resource-CityFaith-{PlayerReligion}");
        }
      }
      else
      {
        // With the prefix removed, the rest fills "Game-Resource-{0}"; for example, the prefix
        // followed by Food looks up "Game-Resource-Food".
        resKey = gdName.Remove(0, cGameDataResourcePrefix.Length);
        return GetLocString(String.Format("Game-Resource-{0}", resKey));
      }
    }
    
    if (gdName.StartsWith(cGameDataAvailableResPrefix))
    {
      string resKey = gdName.Remove(0, cGameDataAvailableResPrefix.Length);
      string innerText = GetLocString(String.Format("Game-Resource-{0}", resKey));
      // The localized format string receives the inner resource name as its {0}.
      return System.String.Format(GetLocString("Game-Resource-AvailableFormat"), innerText);
    }

    // Keys that also start with cGameDataStateNotStatPrefix are excluded here and go on to the
    // later checks. The unrest-suppression stat gets its icon sprite tag in front of its name.
    if (gdName.StartsWith(cGameDataStatPrefix) && !gdName.StartsWith(cGameDataStateNotStatPrefix))
    {
      string statKey = gdName.Remove(0, cGameDataStatPrefix.Length);
      if (gdName.StartsWith(AEntityCharacter.cStatUnrestSuppression))
      {
        return String.Format("<sprite name=\"{0}\">", GetIconNameForResource(gdName)) + " " + GetLocString(String.Format("Game-Stat-{0}", statKey));
      }
      return GetLocString(String.Format("Game-Stat-{0}", statKey));
    }
    if (gdName.StartsWith(APlayer.cPlayerRelationship))
    {
      // A relationship key must split into exactly three parts: stub, source player number and
      // destination player number. A part that doesn't parse, or an unknown player, leaves that
      // nation name empty. The format gets the destination first and the source second.
      List<string> spltEntry = Split(gdName, '-');
      if (spltEntry.Count == 3)
      {
        int srcPlayerNum = -1;
        int dstPlayerNum = -1;
        
        string dstNation = "";
        string srcNation = "";
        if (int.TryParse(spltEntry[1], out srcPlayerNum))
        {
          APlayer srcPlayer = AGame.Instance.GetPlayer(srcPlayerNum);
          if (srcPlayer != null)
            srcNation = srcPlayer.GetNationName();
        }
        
        if (int.TryParse(spltEntry[2], out dstPlayerNum))
        {
          APlayer dstPlayer = AGame.Instance.GetPlayer(dstPlayerNum);
          if (dstPlayer != null)
            dstNation = dstPlayer.GetNationName();
        }
        
        return String.Format(AStringTable.Instance.GetString("UI-Misc-OpinionOf"), dstNation, srcNation);
      }
    }

    else if (gdName.StartsWith(APlayer.cHasEmbassy) || gdName.StartsWith(APlayer.cIsPuppet) || gdName.StartsWith(APlayer.cHasCloudComputingPact))
    {
      string stubStr, playerKey;
      // The player number comes after the separator. Fake neutral players are not named and fall
      // through to the generic key. The three prefixes choose between three string-table formats,
      // and each is given the player's nation name.
      Split(gdName, '-', out stubStr, out playerKey);
      
      // if is fake neutral player
      int playerID = -1;
      int.TryParse(playerKey, out playerID);
      if (playerID != -1 && !IsFakeNeutralPlayer(playerID))
      {
        string locKey = "";
        if (gdName.StartsWith(APlayer.cHasEmbassy))
          locKey = "UI-Misc-HasEmbassy";
        else if (gdName.StartsWith(APlayer.cIsPuppet))
          locKey = "UI-Misc-IsPuppet";
        else if (gdName.StartsWith(APlayer.cHasCloudComputingPact))
          locKey = "Game-Stat-HasCloudComputingPact-{0}";
        
        return String.Format(AStringTable.Instance.GetString(locKey), AGame.Instance.GetPlayer( playerID ).GetNationName());
      }
    }
    
    else if (gdName.StartsWith(APlayer.cConsumeGoodBonus))
    {
      string stubStr, targetGoodsKey, actualConsumedKey, religionKey;
      // The key holds four dash-separated parts: stub, target goods, consumed key and religion.
      // The consumed key is compared to the faith key exactly, not by prefix.
      Split(gdName, '-', out stubStr, out targetGoodsKey, out actualConsumedKey, out religionKey);
      
      string consumedKey = actualConsumedKey;
      
      string bonusResItem = "";
      if (consumedKey.CompareTo(ACity.cResCityFaith) == 0)
      {
        string bonusText = AStringTable.Instance.GetString("Game-Resource-CityFaith-{PlayerReligion}");
        if (ACity.IsReligionReal(religionKey))
        {
          bonusResItem = String.Format("{0} ({1})", bonusText, GetReligionDisplayName(religionKey));
        }
        else
        {
          bonusResItem = bonusText;
        }
      }
      else
      {
        // Any other consumed key is resolved by calling this method again on that key.
        bonusResItem = GetGameDataDisplayName(consumedKey);
      }

      string bonusPctKey = AStringTable.Instance.GetString("UI-Misc-ConsumeGoodBonusFormat");
      string consumedIcon = "";
      // The unrest-suppression stat gets no icon. The format receives the bonus item as {0}, the
      // linked goods name as {1} and the icon as {2}.
      if (consumedKey != AEntityCharacter.cStatUnrestSuppression)
      {
        consumedIcon = String.Format("<sprite name=\"{0}\">", GetIconNameForResource(consumedKey));
      }
      string goodsDisplay = GetGoodsDisplayName(targetGoodsKey, true);
      
      return String.Format(bonusPctKey, bonusResItem, goodsDisplay, consumedIcon);
    }
    
    else if (gdName.StartsWith(ACity.cReligionPoints))
    {
      string reasonStub, religionStub;
      // Only a real religion is named here. Any other religion-points key falls through to the
      // generic key.
      Split(gdName, '-', out reasonStub, out religionStub);      
      if (ACity.IsReligionReal(religionStub))
      {   
        return GetReligionDisplayName(religionStub, AGame.Instance.GetVisualizedPlayer());
      }
    }
    
    
    // The generic fallback uses the whole key, after any workable prefix was stripped at the
    // start.
    return GetLocString(String.Format("Game-GameData-Misc-{0}", gdName));
  }
  
  /// <summary>
  /// Hidden tags come in two kinds: one exact tag, and several roots that hide every tag starting
  /// with them. IsTagVisible checks both kinds.
  /// </summary>
  private void SetupHiddenTags()
  {
    HiddenTags.Add(AEntity.cTagCheckIdle);
    HiddenTagRoots.Add(AEntity.cTagPrefixGameDataTooltip);
    HiddenTagRoots.Add(AEntity.cTagPrefixActionCardTooltip);
    HiddenTagRoots.Add(AEntity.cTagPrefixGameDataKillAtZero);
    HiddenTagRoots.Add(AEntity.cTagPrefixGameDataMeter);
    HiddenTagRoots.Add(APlayerAI.cTagAIBehaviorRoot);
  }
  
  /// <summary>
  /// A tag is visible unless it exactly matches a hidden tag or starts with any hidden root.
  /// </summary>
  public bool IsTagVisible(string tagName)
  {
    // Check for exact match first
    if (HiddenTags.Contains(tagName))
    {
      return false;
    }
    
    // Now check roots, if nothing has returned false before we're returning true
    foreach (string lookFor in HiddenTagRoots)
    {
      if (tagName.StartsWith(lookFor))
      {
        return false;
      }
    }
    
    return true;
  }
  
  public string GetTagDisplayName(string tagName, bool usePlural = false)
  {
    string locKey = "";
    string locString = "";
    
    // The plural key is used only when asked for and present in the string table; otherwise the
    // singular "Game-Tag-" key is used.
    if (usePlural)
    {
      locKey = string.Format("Game-TagPlural-{0}", tagName);
      if (AStringTable.Instance.CheckGetString(locKey, out locString))
      {
        return locString;
      }
    }
    
    locKey = string.Format("Game-Tag-{0}", tagName);
    return GetLocString(locKey);
  }
  
  public string GetDeckDisplayName(string deckName)
  {
    ADeck deck = ADeckManager.Instance.GetDeck(deckName);
    // The key is built from the DeckName of the deck the manager returns, not from the argument
    // string itself.
    return GetLocString(string.Format("Deck-{0}", deck.DeckName));
    
  }
  
  public string GetEntityTypeDetailText(string entityID)
  {
    return GetLocString(string.Format("Entity-{0}-DetailText", entityID));
  }
      
  public string GetEntityTypeDisplayName(string entityID)
  {
    return AEntityInfoManager.Instance.GetEntityInfoDisplayName(entityID);
  }
  
  public string GetDeckTargetDisplayName(string deckArea, string deckName)
  {
    string targetKey = string.Format("Deck-{0}-{1}", deckArea, deckName);
    return AStringTable.Instance.GetString(targetKey);
  }
  
  public string GetCardDisplayName(string cardID)
  {
    string locKey = string.Format("{0}-CardTitle", cardID);
    return AStringTable.Instance.GetString(locKey);
  }

  /// <summary>
  /// A null object gives a fixed placeholder string. A location gives its tile coordinate text and
  /// an entity gives its display name; anything else gives an empty string. The location check
  /// comes first, so an object with both components shows its coordinate.
  /// </summary>
  public string GetDisplayNameFromGameObject( GameObject nameObj )
  {
    if( nameObj == null )
      return "WTF";

    if (nameObj.GetComponent<ALocation>() != null)
      return string.Format("{0}", nameObj.GetComponent<ALocation>().TileCoord.ToString());
    
    if (nameObj.GetComponent<AEntity>() != null)
      return nameObj.GetComponent<AEntity>().GetDisplayName();
      
    return "";
  }

  /// <summary>
  /// A special override string is tried first, then a real location, and last the raw name in angle
  /// brackets; for example, "Foo" becomes "&lt;Foo&gt;".
  /// </summary>
  public string GetLocationDisplayName(string locationName)
  {
    string specialKey = string.Format("LOCATION-Special-{0}", locationName);
    string specialDisplayName = "";
    if (AStringTable.Instance.CheckGetString(specialKey, out specialDisplayName))
    {
      return specialDisplayName;
    }
    
    ALocation loc = GetLocation(locationName);
    if (loc != null)
    {
      return loc.GetDisplayName();
    }
    
    return string.Format("<{0}>", locationName);
  }
  
  public string GetTerrainTypeDisplayName(string terrainType)
  {
    string locKey = string.Format("Game-Terrain-{0}", terrainType);
    return AStringTable.Instance.GetString(locKey);
  }
  
  public string GetMovementTypeDisplayName(string movementType)
  {
    string locKey = string.Format("Game-MovementType-{0}", movementType);
    return AStringTable.Instance.GetString(locKey);
  }
  
  public string GetCombatRoleDisplayName(string combatRoleAsText)
  {
    string locKey = "Game-GameData-Misc-CombatRole-" + combatRoleAsText;
    return AStringTable.Instance.GetString(locKey);
  }
  
  public string GetDomainSpecializationDisplayName(string domain)
  {
    string locKey = string.Format("DomainSpecialization-{0}-DisplayName", domain);
    return AStringTable.Instance.GetString(locKey);
  }

  public string GetGoodsDisplayName(string goodsKey, bool includeNameLink = true)
  {
    string goodsID;
    return GetGoodsDisplayName(goodsKey, out goodsID, includeNameLink);
  }
  
  public string GetGoodsDisplayName(string goodsKey, out string goodsID, bool includeNameLink = true)
  {
    string locKey = "";
    string unstuffed = "";
    // The workable-goods prefix is checked before the plain goods prefix. Whatever remains becomes
    // both the lookup key and the goodsID returned to the caller.
    if (goodsKey.StartsWith(AWorkerManager.cWorkableGoods))
    {
      unstuffed = goodsKey.Remove(0, AWorkerManager.cWorkableGoods.Length);
    }
    else if (goodsKey.StartsWith(cGameDataGoodsPrefix))
    {
      unstuffed = goodsKey.Remove(0, cGameDataGoodsPrefix.Length);
    }
    else
    {
      unstuffed = goodsKey;
    }

    goodsID = unstuffed;
    // A leading "+" marks a goods tag. It is sanitized and looked up under a "GoodsTag-" key
    // instead of a "Goods-" key.
    if (unstuffed.StartsWith("+"))
    {
      string tag = SanitizeTag(unstuffed);
      locKey = string.Format("GoodsTag-{0}-DisplayName", tag);
    }
    else
    {
      locKey = string.Format("Goods-{0}-DisplayName", unstuffed);
    }

    AGoodsInfo info = AGoodsManager.Instance.GetInfo(goodsID);
    
    string linkStart = "";
    string linkStop = "";

    // The name is wrapped in a link only when goods info exists for the ID and includeNameLink is
    // set. GenerateLinkStart supplies the matching link end through its out parameter.
    if (info != null & includeNameLink)
    {
      linkStart = ALinkManager.GenerateLinkStart(ALinkType.ALT_GoodsInfo, goodsID, out linkStop, ALinkContext.ALC_WorldTooltip);
    }

    return linkStart + AStringTable.Instance.GetString(locKey) + linkStop;
  }
  
  public string GetProductionCodeDisplayName(string prodCode)
  {
    string locKey = string.Format("ProductionCode-{0}-DisplayName", prodCode);
    return AStringTable.Instance.GetString(locKey);
  }
  
  public string GetNeedTypeDisplayName(string needType, bool withIcon = false)
  {
    string locKey = "";
    if (needType.StartsWith(ACity.cNeedAdjust))
    {
      // The extra +1 also removes the one separator character after the cNeedAdjust prefix.
      locKey = needType.Remove(0, ACity.cNeedAdjust.Length + 1);
    }
    else
    {
      locKey = needType;
    }
    
    string locString = string.Format("Need-{0}-DisplayName", locKey);
    
    string iconTag = "";
    if (withIcon)
    {
      // The need info is looked up with the same stripped key used for the string-table key, and
      // its GameDataKey selects the icon.
      ANeedInfo needInfo = APopulationManager.Instance.GetNeedInfo(locKey);
      string iconKey = GetIconNameForResource(needInfo.GameDataKey);
      iconTag = "<sprite name=\"" + iconKey + "\"> ";
      
    }
    return iconTag + AStringTable.Instance.GetString(locString);
  }
  
  public string GetDiplomaticRelationshipDisplayName(DiplomaticRelationship dr)
  {
    string locKey = string.Format("Game-Misc-DiplomaticRelationship-{0}", dr.ToString());
    return AStringTable.Instance.GetString(locKey);
  }

  /// <summary>
  /// Only resource keys get an icon tag, and every other key gives an empty string. Any faith
  /// resource uses the icon for the faith key plus the player-religion suffix.
  /// </summary>
  public string GetOptionalIconName(string gameDataID)
  {
    if (gameDataID.StartsWith(AWorkerManager.cWorkable))
    {
      gameDataID = gameDataID.Remove(0, AWorkerManager.cWorkable.Length);
    }
    
    string iconName = "";
    if (gameDataID.StartsWith(cGameDataResourcePrefix))
    {
      string targ = "";
      if (gameDataID.StartsWith(ACity.cResCityFaith))
      {
        targ = Instance.GetIconNameForResource(ACity.cResCityFaith + ACity.cReligionPlayerSuffix);
      }
      else
      {
        targ = Instance.GetIconNameForResource(gameDataID);
      }
      
      iconName = string.Format("<sprite name=\"{0}\">", targ);
    }
    
    return iconName;
  }
  
  /// <summary>
  /// The workable prefix is stripped, and any faith-prefixed key is collapsed to the base faith
  /// key. "Icon" is then put in front; for example, cWorkable followed by X gives "IconX".
  /// </summary>
  public string GetIconNameForResource(string resID)
  {
    string retName = resID;
    if (retName.StartsWith(AWorkerManager.cWorkable))
    {
      retName = retName.Remove(0, AWorkerManager.cWorkable.Length);
    }
    
    if (retName.StartsWith(ACity.cResCityFaith))
    {
      retName = ACity.cResCityFaith;
    }

    return "Icon" + retName;
    
  }
  
  public string GetOutputTextForGoods(APlayer forPlayer, string goodsID, float totalAmount, string prefixText)
  {
    AGoodsInfo matchedGood = AGoodsManager.Instance.GetInfo(goodsID);
    string goodsName = GetGoodsDisplayName(goodsID);
    // Unknown goods give just the prefix, amount and name. Known goods also add their consumption
    // text in parentheses.
    if (matchedGood == null)
    {
      return string.Format("{3}{0} {1}", totalAmount, goodsName, "", prefixText);
    }
    
    string consumptionText = matchedGood.GetConsumeValuesAsText(forPlayer, true, totalAmount);
    
    return string.Format("{3}{0} {1} ({2})", totalAmount, goodsName, consumptionText, prefixText);
  }
  
  public string GetOutputTextForResource(string resourceID, float totalAmount, string prefixText)
  {
    // The link ID is "CONCEPT_" followed by the resource ID in invariant upper case.
    string linkStart = "<link=ITT_Misc|CONCEPT_" + resourceID.ToUpper(CultureInfo.InvariantCulture) + ">";
    string linkStop = "</link>";
    
    string iconKey = GetIconNameForResource(resourceID);
    string iconTag = " <sprite name=\"" + iconKey + "\">";
    // The parts come out in this order: link start, prefix, amount, icon (with a leading space), a
    // space, the name, link end. For example, amount 5 with an empty prefix gives "5 <sprite ...>
    // Name" inside the link.
    return string.Format("{4}{3}{1}{2} {0}{5}", GetGameDataDisplayName(resourceID), totalAmount, iconTag, prefixText, linkStart, linkStop);
  }
  
  /// <summary>
  /// Resource and goods keys get their special text, with goods costed for the visualized player.
  /// Anything else gives "prefix amount name".
  /// </summary>
  public string GetOutputText(string gameDataID, float totalAmount, string prefixText = "")
  {
    if (gameDataID.StartsWith(cGameDataResourcePrefix))
    {
      return GetOutputTextForResource(gameDataID, totalAmount, prefixText);
    }
    
    if (gameDataID.StartsWith(cGameDataGoodsPrefix))
    {
      APlayer visPlayer = AGame.Instance.GetVisualizedPlayer();
      return GetOutputTextForGoods(visPlayer, gameDataID, totalAmount, prefixText);
    }
    
    return string.Format("{0}{1} {2}", prefixText, totalAmount, GetGameDataDisplayName(gameDataID));
  }
  
  public string GetCultureEffectTooltipTitle(CultureEffectType cet)
  {
    string locKey = string.Format("Culture-{0}-TooltipTitle", cet.ToString());
    return AStringTable.Instance.GetString(locKey);
  }

  public List<ALocation> GetAllLocations()
  {
    List<ALocation> locs = new List<ALocation>();
    GetAllLocations(locs);
    return locs;
  }

  /// <summary>
  /// The list is cleared first, then the children of LocationsRoot are scanned. At the first child
  /// that has a map controller, collection is handed to that controller and the scan stops, so
  /// later children are not checked.
  /// </summary>
  public void GetAllLocations(List<ALocation> listToFill)
  {
    listToFill.Clear();
    for (int i = 0; i < LocationsRoot.transform.childCount; i++)
    {
      Transform child = LocationsRoot.transform.GetChild(i);
      if (child.GetComponent<AMapController>() != null)
      {
        child.GetComponent<AMapController>().GetAllLocations(listToFill);
        break;
      }
      
      ALocation loc = child.GetComponent<ALocation>();

      if (loc != null)
      {
        listToFill.Add(loc);
      }
    }
  }

  public ALocation GetLocation(string locName)
  {
    if(string.IsNullOrEmpty(locName))
    {
      return null;
    }

    if (locName.StartsWith(cLocationNamePrefix))
    {
      // A tile name must split into exactly three dash-separated parts, with x and y as the second
      // and third. For example, parts 3 and 7 give tile (3,7). A part that fails to parse leaves
      // that coordinate at 0.
      List<string> splt = Split(locName, '-');
      if (splt.Count != 3)
      {
        ALogger.LogWarningFormat("GetLocation called on malformed tile name {0}", locName);
        return null;
      }
      
      int x = 0;
      int y = 0;
      
      int.TryParse(splt[1], out x);
      int.TryParse(splt[2], out y);

      return AMapController.Instance.GetLocation(new ATileCoord(x, y));
    }

    // Other names are matched against the IDs of LocationsRoot's direct children, then against the
    // Graveyard and GreenRoom IDs.
    for (int i = 0; i < LocationsRoot.transform.childCount; i++)
    {
      ALocation child = LocationsRoot.transform.GetChild(i).GetComponent<ALocation>();
      if (child != null && child.ID == locName)
      {
        return child;
      }
    }

    if (locName == Graveyard.ID)
      return Graveyard;
    
    if (locName == GreenRoom.ID)
      return GreenRoom;

    return null;
  }
  
  /// <summary>
  /// Matching ignores case under the invariant culture. An exact ID match returns at once;
  /// otherwise a location is returned only if exactly one ID contains the text. For example, "for"
  /// matching both "Forest-1" and "Fort" returns null.
  /// </summary>
  public ALocation GetLocationFromPartial(string partialLocName, bool verbose)
  {
    // Brute force search
    List<ALocation> allLocs = GetAllLocations();
    List<ALocation> foundLocs = new List<ALocation>();
    string fuzzyLocName = partialLocName.ToLower(CultureInfo.InvariantCulture);
    foreach(ALocation testLoc in allLocs)
    {
      string testLocName = testLoc.ID.ToLower(CultureInfo.InvariantCulture);
      if (testLocName == fuzzyLocName)
      {
        return testLoc;
      }
      
      if (testLocName.Contains(fuzzyLocName))
      {
        foundLocs.Add(testLoc);
      }
    }
    
    if (foundLocs.Count == 1)
    {
      return foundLocs[0];
    }
    
    return null;
  }

  public ALocation GetClosestLocationWithEntityTag(ALocation sourceLoc, string tagToFind)
  {
    // A single leading "+" is removed so the tag can be given in either form.
    if (tagToFind.StartsWith("+"))
    {
      tagToFind = tagToFind.Remove(0, 1);
    }
    
    List<ALocation> allLocs = GetAllLocations();
    ALocation closestLocFound = null;
    int closestDist = int.MaxValue;
    List<AEntity> entsFound = new List<AEntity>();
    foreach(ALocation loc in allLocs)
    {
      loc.GetEntitiesWithTag(entsFound, tagToFind, false);
      if (entsFound.Count > 0)
      {
        int dist = sourceLoc.DistanceTo(loc, true);
        // A strict less-than keeps the first location found at the smallest distance. The result
        // stays null if no location has the tag.
        if (dist < closestDist)
        {
          closestLocFound = loc;
          closestDist = dist;
        }
      }
    }

    return closestLocFound;
  }
  
  public List<AEntity> GetAllEntities()
  {
    List<AEntity> retval = new List<AEntity>();
    foreach (ALocation loc in Locations)
    {
      List<AEntity> ents = loc.GetEntities(-1);                     
      retval.AddRange(ents);
    }
    
    return retval;
  }

  /// <summary>
  /// With clearList false, results are appended to what the list already holds. The location list
  /// goes into the shared TempGetAllEntitiesLocs field, which is overwritten on every call.
  /// </summary>
  public void GetAllEntities(List<AEntity> entListToFill, bool clearList, int forPlayer)
  {
    if (clearList == true) 
    {
      entListToFill.Clear();
    }
    
    GetAllLocations(TempGetAllEntitiesLocs);
    foreach(ALocation loc in TempGetAllEntitiesLocs)
    {
      loc.GetEntitiesAdditive(entListToFill, forPlayer);
    }
  }

  public void ClearEntityCache(string uniqueEntityID)
  {
    // Removing an ID that isn't cached does nothing.
    if (!EntityCacheByID.ContainsKey(uniqueEntityID))
    {
      return;
    }
    
    EntityCacheByID.Remove(uniqueEntityID);
  }

  /// <summary>
  /// A cached entry is used only if its entity still compares non-null. On a miss, every registered
  /// entity is written into the cache under its unique ID, and then the lookup is tried once more.
  /// </summary>
  public AEntity FindEntityByID(string uniqueEntityID, bool warnIfNotFound = true)
  {
    if (EntityCacheByID.TryGetValue(uniqueEntityID, out AEntity retval) && retval != null)
    {
      return retval;
    }
    
    // Not found in cache; go search for it.
    foreach(KeyValuePair<Type, HashSet<AEntity>> baseTypeSetKV in EntityRegistry.Registry)
    {
      foreach(AEntity testEnt in baseTypeSetKV.Value)
      {
        string testID = testEnt.GetUniqueID();
        EntityCacheByID[testID] = testEnt;
      }
    }
    
    if (EntityCacheByID.TryGetValue(uniqueEntityID, out retval) == false)
    {
      if (warnIfNotFound)
        ALogger.LogWarning("FindEntityByID could not find entity " + uniqueEntityID + "!");

      return null;
    }
    
    return retval;
  }

  /// <summary>
  /// A forPlayer of -1 queries the registry by type. Otherwise the player's entities are scanned,
  /// skipping eliminated ones and those of another type; an unknown player gives an empty list.
  /// </summary>
  public List<AEntity> FindEntitiesByType(string entType, int forPlayer = -1)
  {
    List<AEntity> result = new List<AEntity>();
    if (forPlayer == -1)
    {
      EntityRegistry.GetEntitiesByType<AEntity>(result, entType, false, -1, null);
    }
    else
    {
      APlayer player = AGame.Instance.GetPlayer(forPlayer);
      if (player == null)
        return result;
        
      foreach(AEntity ent in player.Entities)
      {
        if (ent.IsEliminated(false) || ent.TypeID != entType)
          continue;
        
        result.Add(ent);
      }
    }
    
    return result;
  }

  /// <summary>
  /// Scans every AEntity object in the scene, not just one player's list. An empty filter tag
  /// applies no tag filter.
  /// </summary>
  public List<AEntity> FindEntitiesByPlayerSlow(int playerNum, string filterTag = "")
  {
    AEntity[] allEnts = FindObjectsOfType<AEntity>();
    List<AEntity> result = new List<AEntity>();
    foreach(AEntity ent in allEnts)
    {
      if (ent == null || ent.IsEliminated(false) || ent.PlayerNum != playerNum)
        continue;
      
      if (string.IsNullOrEmpty(filterTag) || ent.HasTag(filterTag, false))
      {
        result.Add(ent);
      }
    }
    
    return result;
  }

  /// <summary>
  /// Collects one army representative per tile for the player. Units on the primary layer go into
  /// one pooled dictionary; when secondaryLayer is not cUnitLayerInvalid, units on the secondary
  /// layer go into a second one. A unit that matches both layers is counted as primary.
  /// </summary>
  public int FindAndAddArmyEntitiesByPlayer(List<AEntity> retval, int playerNum, int primaryLayer, string filterTag, int secondaryLayer = -2, AEntity currentArmyRep = null)
  {
    // Trade off caution for speed
    Dictionary<ATileCoord, AEntity> armyRepsByTileCoord = AObjectPoolManager.TileCoordEntityDictPool.Get();
    Dictionary<ATileCoord, AEntity> armyRepsSecondaryByTileCoord = null;
    if (secondaryLayer != cUnitLayerInvalid)
    {
      armyRepsSecondaryByTileCoord = AObjectPoolManager.TileCoordEntityDictPool.Get();
    }
    
    foreach(AEntity testEnt in Instance.GetPlayer(playerNum).Entities)
    {
      if (testEnt.TryGetComponent<AEntityCharacter>(out AEntityCharacter testChar))
      {
        // Player 0 entities whose InstanceID is -1 are skipped.
        if (playerNum == 0 && testEnt.InstanceID == -1)
        {
          continue;
        }

        if (testEnt.IsEliminated(false))
        {
          continue;
        }

        if (testEnt.PlayerNum != playerNum)
        {
          continue;
        }

        if (primaryLayer == cUnitLayerAll || primaryLayer == testChar.UnitLayer)
        {
          AddArmyRepByTileCoord(testEnt, armyRepsByTileCoord, primaryLayer, filterTag);
        }
        else if (secondaryLayer == cUnitLayerAll || secondaryLayer == testChar.UnitLayer)
        {
          AddArmyRepByTileCoord(testEnt, armyRepsSecondaryByTileCoord, secondaryLayer, filterTag);
        }
      }
    }

    // Returns currentArmyRep's index in retval, using the primary result before the secondary one.
    // If it isn't found, the result is 0, not -1.
    int foundInt1, foundInt2, foundInt;
    GetArmyRepListByTileCoord(retval, armyRepsByTileCoord, currentArmyRep, out foundInt1);
    GetArmyRepListByTileCoord(retval, armyRepsSecondaryByTileCoord, currentArmyRep, out foundInt2);
    foundInt = 0;
    if (foundInt1 != -1)
    {
      foundInt = foundInt1;
    }
    else if (foundInt2 != -1)
    {
      foundInt = foundInt2;
    }
    
    // Both pooled dictionaries are returned to the pool once their values have been copied into
    // retval.
    AObjectPoolManager.TileCoordEntityDictPool.Return(armyRepsByTileCoord);
    if (armyRepsSecondaryByTileCoord != null)
    {
      AObjectPoolManager.TileCoordEntityDictPool.Return(armyRepsSecondaryByTileCoord);
    }
    return foundInt;
  }
  
  /// <summary>
  /// Appends the dictionary's values to the list. The index counts entries already in the list; for
  /// example, with 4 prior entries, a rep that is the 2nd value gets index 5. A null dictionary or
  /// list adds nothing and gives -1.
  /// </summary>
  private void GetArmyRepListByTileCoord(List<AEntity> armyRepList, Dictionary<ATileCoord, AEntity> armyRepsByTileCoord, AEntity currentArmyRep,
    out int currentArmyRepIndex)
  {
    currentArmyRepIndex = -1;
    if (armyRepsByTileCoord == null || armyRepList == null)
    {
      return;
    }
    
    foreach(AEntity rep in armyRepsByTileCoord.Values)
    {
      if (currentArmyRep != null && rep == currentArmyRep)
      {
        currentArmyRepIndex = armyRepList.Count;
      }
      armyRepList.Add(rep);
    }
  }

  private void AddArmyRepByTileCoord(AEntity entToAdd, Dictionary<ATileCoord, AEntity> armyRepsByTileCoord, int unitLayer, string filterTag)
  {
    // An entity without a location is skipped. A warning is logged only if the entity still
    // reports being on the map.
    ALocation entLoc = entToAdd.CurrentLoc;
    if (entLoc == null && entToAdd.IsOnMap())
    {
      ALogger.LogWarningFormat("Invalid entity location for {0}", entToAdd.GetUniqueID());
    }
    
    if (entLoc == null)
    {
      return;
    }
    
    ATileCoord locKey = entLoc.TileCoord;
    // The first entity that passes the filter claims its tile. A tile whose earlier entity failed
    // the tag filter stays open for later entities on that tile.
    if (armyRepsByTileCoord.ContainsKey(locKey))
      return;
    
    bool doAdd = true;
    if (!string.IsNullOrEmpty(filterTag))
    {
      doAdd = entToAdd.HasTag(filterTag);
    }
    
    if (doAdd)
    {
      // The stored value is the location's army representative for the layer, which need not be
      // entToAdd itself.
      AEntity ent = entLoc.GetArmyRep(unitLayer, false);
      armyRepsByTileCoord.Add(locKey, ent);
    }
  }
}

}
