/*
 * Keeps one player's economy, diplomacy, research, megaproject, messaging and save state, mostly
 * as keyed values in the AGameData component on the same game object. Most reads and writes build
 * a key from a constant root plus IDs, so a key format has to match between its getter and setter.
 * UpdatePhase drives the turn: at turn start it expires buffs, runs city mechanics, pays interest,
 * social-fabric and deployed-unit income, then spends knowledge on research. Projected income is
 * shown through buffs on "ProjectedResource-<key>" entries; each producer removes its own buff
 * root before adding new buffs, so repeated refreshes replace them rather than stack. Capture and
 * Apply copy the player's lists to and from an APlayerState for saving.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
  public partial class APlayer : MonoBehaviour, IPhaseUpdater {
    /// <summary>
    /// Pays interest on a stored resource into the manifest: the stored amount times the rate is
    /// floored, results below 0.0001 add nothing, and anything above the cap is cut to it. Example:
    /// 250 stored at 0.05 gives 12.5, floored to 12; with a cap of 10 the entry is 10.
    /// </summary>
    protected void GetInterestIncomeInternal(AResourceManifest outputManifest, string resKey) {
      AGameData gameDataSource = GetComponent<AGameData>();
      float interestFactor = GetInterestIncomeFactor(resKey, out float maxAmount);
      // The floor keeps interest in whole units, so 0.9 becomes 0 and is dropped by the check
      // below.
      float finalAmount = Mathf.Floor(gameDataSource.GetFloatValue(resKey, 0f) * interestFactor);
      if (finalAmount < 0.0001f) {
        return;
      }
      
      // The cap is applied after the zero check, so it only trims an amount that is already
      // positive.
      if (finalAmount>maxAmount) {
        finalAmount = maxAmount;
      }

      AResourceEntry interestEntry = new AResourceEntry(resKey, finalAmount);
      outputManifest.AddEntry(interestEntry);
    }

    /// <summary>
    /// Both factors are 1 plus a stored modifier, so a missing key leaves cost unchanged; a stored
    /// 0.25 gives 1.25 and a stored -0.2 gives 0.8.
    /// </summary>
    public void GetPowerCostFactor(string checkPower, out float scalarFactor, out float progressiveFactor) {
      AGameData gameDataSource = GetComponent<AGameData>();
      // Key format is "<scalar root>-<power>", and the progressive factor below uses its own root
      // with the same suffix.
      string checkKey = cPowerCostScalar+"-"+checkPower;
      float checkValue = gameDataSource.GetFloatValue(checkKey);
      scalarFactor = 1f + checkValue;

      checkKey = cPowerCostProgressive+"-"+checkPower;
      checkValue = gameDataSource.GetFloatValue(checkKey);
      progressiveFactor = 1f + checkValue;
    }

    /// <summary>
    /// Runs every alert watching this data key; an alert whose CheckAlert returns true has fired
    /// and is removed, so each alert fires at most once.
    /// </summary>
    public void CheckDataAlerts(string dataKey) {
      List<ADataAlert> removalList = null;
      // Removal waits until after the loop because changing a List<T> while a foreach enumerates
      // it throws InvalidOperationException.
      foreach (ADataAlert checkAlert in DataAlerts) {
        if (checkAlert.DataKey == dataKey && checkAlert.CheckAlert(this)) {
          // The removal list is only allocated when something fires, since this runs on every data
          // change of the key.
          if (removalList == null) {
            removalList = new List<ADataAlert>();
          }
          removalList.Add(checkAlert);
        }
      }

      // A null list means no alert fired and there is nothing to remove.
      if (removalList != null) {
        foreach (ADataAlert removed in removalList) {
          DataAlerts.Remove(removed);
        }
      }
    }

    /// <summary>
    /// Registers one alert per data key; a second registration for the same key is refused with a
    /// warning and the first alert's thresholds stay in force.
    /// </summary>
    public void AddDataAlert(string dataKey, List<float> thresholds, float maxVal, string msgKey) {
      foreach (ADataAlert existingAlert in DataAlerts) {
        if (existingAlert.DataKey == dataKey) {
          ALogger.LogWarning("Duplicate data alert registered for " + dataKey + ", aborting");
          return;
        }
      }

      ADataAlert newAlert = new ADataAlert();
      newAlert.DataKey = dataKey;
      // The thresholds are copied into the alert's own list, so later changes to the caller's list
      // do not reach the alert.
      newAlert.Thresholds.Clear();
      newAlert.Thresholds.AddRange(thresholds);
      newAlert.MaxVal = maxVal;
      newAlert.MessageKey = msgKey;
      // Setup runs only after all fields are assigned, so it sees the final thresholds, maximum
      // and message key.
      newAlert.Setup();
      DataAlerts.Add(newAlert);
    }

    /// <summary>
    /// Drops every alert on the key and also clears any shown alerts that came from it for this
    /// player.
    /// </summary>
    public void ClearDataAlert(string dataKey) {
      List<ADataAlert> removeList = new List<ADataAlert>();
      foreach (ADataAlert removeAlert in DataAlerts) {
        if (removeAlert.DataKey == dataKey) {
          removeList.Add(removeAlert);
        }
      }

      // Removal is done from a separate list because DataAlerts cannot change during its own
      // foreach.
      foreach (ADataAlert doRemove in removeList) {
        DataAlerts.Remove(doRemove);
        AAlertManager.Instance.ClearAlertsMatchingDataAlert(doRemove, PlayerNum, true, true);
      }
    }

    /// <summary>
    /// Adds the unit's income to finalAmounts per resource. Each data entry under the
    /// deployed-generator root is split on '-' into root, resource and calculation type. Example: a
    /// per-population value of 0.5 in a city of 8 with scale 0.3 adds 1.2.
    /// </summary>
    private void GetIncomeFromDeployedUnit(AEntityCharacter fromUnit, ACity deployCity, ref Dictionary<string,float> finalAmounts, float externalScaleFactor) {
      AGameData unitData = fromUnit.GetComponent<AGameData>();
                                       
      // A unit with no generator entries adds nothing and leaves finalAmounts as it was, possibly
      // still null.
      List<AGameDataEntry> incomeKeys = unitData.FindAllWithPrefix(cDeployedResourceGenerator);
      foreach (AGameDataEntry incomeEntry in incomeKeys) {
        // The first field is discarded; only the resource key and the calculation type are used.
        AGame.Split(incomeEntry.Key, '-', out string _, out string resourceKey, out string calcType);
        float incomeAmount = incomeEntry.Value;

        // Starting at 0 means an unknown calculation type contributes nothing after its warning.
        float multiplier = 0f;
        switch (calcType) {
          // Per-population income scales with the host city's population and is 0 when the unit
          // stands in no city.
          case cDeployedResourceGeneratorTypePerPopulation: {
            multiplier = 0f;
            if (deployCity != null) {
              multiplier = deployCity.GetPopulation();
            }
            break;
          }
          // Base income is the raw value, independent of where the unit stands.
          case cDeployedResourceGeneratorTypeBase: {
            multiplier = 1f;
            break;
          }
          default: {
            ALogger.LogWarning("Unknown deployed resource generator type " + calcType + " on entity " + fromUnit.GetUniqueID());
            break;
          }
        }

        // The scale factor is 1 for this player's own units and the foreign-merchant factor for
        // other players' units in this player's cities.
        float finalIncome = incomeAmount * multiplier * externalScaleFactor;
        // Zero or negative results are skipped, so the dictionary only ever holds positive sums.
        if (finalIncome > 0f) {
          // The dictionary is created lazily through the ref parameter, so the caller sees null
          // when no unit produced anything.
          if (finalAmounts == null) {
            finalAmounts = new Dictionary<string, float>();
          }
          // Income of every unit for the same resource is summed under one key.
          string serCtx = resourceKey;
          if (!finalAmounts.ContainsKey(serCtx)) {
            finalAmounts.Add(serCtx, 0f);
          }

          float curAmount = finalAmounts[serCtx];
          finalAmounts[serCtx] = (curAmount + finalIncome);
        }
      }
    }

    /// <summary>
    /// Turns summed deployed income into one projection buff per resource and, when
    /// generateResources is set, also pays it into the stored resource.
    /// </summary>
    private void CreateDeployedIncomeBuffs(Dictionary<string,float> finalAmounts, string deployIncomeBuffRoot, bool generateResources) {
      // Null means no unit produced income, so no buffs are added.
      if (finalAmounts == null) {
        return;
      }
      AGameData gameDataSource = GetComponent<AGameData>();
      foreach (string resKey in finalAmounts.Keys) {
        // Buff ID is "<root>:DEPLOY:<resource>", which begins with the root that
        // UpdateDeployedUnitIncomeProjections removes before calling here.
        string buffID = string.Format("{0}:DEPLOY:{1}", deployIncomeBuffRoot, resKey);
        string gameDataID = string.Format("{0}-{1}", AGame.cProjectedResource, resKey);
        // The buff adds to "ProjectedResource-<resource>", so the shown income includes the
        // deployed amount.
        gameDataSource.AddBuff(buffID, gameDataID, finalAmounts[resKey], GameDataModifierType.GDMT_Add);

        // Only the turn-start call pays the income; other calls just refresh the projection.
        if (generateResources) {
          gameDataSource.AdjustBaseValue(resKey, finalAmounts[resKey], true);
        }
      }
    }

    /// <summary>
    /// Recomputes deployed-unit income in three steps: own units stationed outside own cities,
    /// foreign units stationed in own cities (scaled), then old buffs under both roots are removed
    /// and new ones added. With generateResources the amounts are also paid, which UpdatePhase does
    /// once at turn start.
    /// </summary>
    public void UpdateDeployedUnitIncomeProjections(bool generateResources) {
      //STEP 1
      //income from our own units deployed outside of our own cities
      List<AEntityCharacter> deployedUnits = GetAllDeployedUnits(-1);
      
      // Kept in two dictionaries so the two income kinds get separate buff roots and can be
      // cleared independently.
      Dictionary<string,float> deployedIncomeAmounts = null;
      Dictionary<string,float> deployedForeignIncomeAmounts = null;

      // A unit with no deployed tile is still counted, with a null city, so only its base income
      // applies.
      foreach (AEntityCharacter deployedUnit in deployedUnits) {
        AEntityTile unitDeployedTile = deployedUnit.GetDeployedTile();
        ACity deployedCity = null;
        if (unitDeployedTile != null) {
          deployedCity = unitDeployedTile.GetCity();
          if (deployedCity != null) {
            // A unit inside a city of its own owner earns nothing here.
            if (deployedCity.GetPlayer().PlayerNum == deployedUnit.PlayerNum) {
              continue; //this unit is home.
            }
          }
        }
        
        // Own units earn at full scale.
        GetIncomeFromDeployedUnit(deployedUnit, deployedCity, ref deployedIncomeAmounts, 1f);
      }

      //STEP 2
      //income from foreign units deployed in our cities, scaled by the foreign merchant factor
      List<ACity> allCities = GetAllCities();
      
      // The foreign-merchant factor falls back to 0.3 when the game defines no value for it.
      if (!TryGetGameValue(cGameValueTradeIncomeScaleFromForeignMerchants, out float foreignUnitIncomeScale)) {
        foreignUnitIncomeScale = 0.3f;
      }

      // The loop visits this player's cities, because foreign income is generated where the
      // foreign unit is hosted.
      foreach (ACity city in allCities) {
        AEntityTile cityTile = city.GetTile();
        if (cityTile == null) {
          ALogger.LogWarning("city found with no valid tile!");
          continue;
        }
        
        // Units deployed at the city's own tile location are the ones counted as hosted by the
        // city.
        List<AEntityCharacter> foreignUnits = cityTile.CurrentLoc.GetDeployedUnits();
        if (foreignUnits == null || foreignUnits.Count == 0) {
          continue;
        }
        
        // Units of this player in its own city are skipped; only other players' units count here.
        foreach (AEntityCharacter foreignUnit in foreignUnits) {
          if (foreignUnit.PlayerNum == PlayerNum) {
            continue; //this bit is about other folks
          }
          
          //the city being processed is the city this income gets generated in
          GetIncomeFromDeployedUnit(foreignUnit, city, ref deployedForeignIncomeAmounts, foreignUnitIncomeScale);
        }
      }
      
      //STEP 3
      //clear out previous deployed and foreign deployed buffs, then apply the new ones to the projections
      string deployIncomeBuffRoot = AGame.cProjectedResourceBuff + ":DEPLOY";
      // Both roots are removed before new buffs are added; without this each refresh would add
      // another copy of the same income to the projection.
      string deployIncomeForeignBuffRoot = AGame.cProjectedResourceBuff + ":DEPFOREIGN";
      
      AGameData gameDataSource = GetComponent<AGameData>();
      // The buffs created in CreateDeployedIncomeBuffs carry IDs beginning with these roots.
      gameDataSource.RemoveBuffs(deployIncomeBuffRoot);
      gameDataSource.RemoveBuffs(deployIncomeForeignBuffRoot);
      
      // Own and foreign income are applied separately, each under its own root.
      CreateDeployedIncomeBuffs(deployedIncomeAmounts, deployIncomeBuffRoot, generateResources);
      CreateDeployedIncomeBuffs(deployedForeignIncomeAmounts, deployIncomeForeignBuffRoot, generateResources);
    }
    
    /// <summary>
    /// Collects air units from every location controlled by this player's cities that can reach
    /// targetLoc, excluding units already in existingUnits; the returned list holds each unit once.
    /// </summary>
    public List<AEntityCharacter> GetPossibleAirReinforcements(ALocation targetLoc, List<AEntityCharacter> existingUnits, bool isAttacker) {
      List<AEntityCharacter> allSources = new List<AEntityCharacter>();
      
      List<ACity> allPlayerCities = GetAllCities();
      // One list is reused for every city's controlled-location hashes.
      List<int> orderedLocations = new List<int>();
      // Every city contributes candidates, so a unit appears in the result if any of its locations
      // qualifies.
      foreach (ACity city in allPlayerCities) {
        city.GetControlledLocations(orderedLocations);
        foreach (int tileHash in orderedLocations) {
          ATileCoord tileCoord = ATileCoord.FromHash(tileHash);
          ALocation homeLoc = AMapController.Instance.GetLocation(tileCoord);
          // Each hash is turned back into a tile coordinate and then the map's location for it.
          GetAirReinforcementsFromLocation(allSources, homeLoc, targetLoc, existingUnits, isAttacker);
        }
      }
      return allSources;
    }

    //helper method for getting air units at a location that can reinforce the target location.
    private void GetAirReinforcementsFromLocation(List<AEntityCharacter> retval, ALocation fromLoc, ALocation targetLoc, List<AEntityCharacter> existingUnits, bool isAttacker) {
      // Only units in the air layer of the location are candidates.
      List<AEntityCharacter> deployedUnits = fromLoc.GetArmy(AGame.cUnitLayerAir);
      if (deployedUnits == null || deployedUnits.Count == 0) {
        return;
      }
      
      // Distance is measured from the unit's location to the target, and every unit here shares
      // it.
      int rangeToTarget = fromLoc.TileCoord.TileDistance(targetLoc.TileCoord);
      // A distance of 0 means the source is the target itself, which cannot reinforce itself.
      if (rangeToTarget == 0) {
        return; //not a valid move - can't support self.
      }

      // The health threshold is read once per location and applies to all its units.
      float healthThreshold = GetGameValue(cGameValueAirInterceptHealthThreshold);
      foreach (AEntityCharacter checkUnit in deployedUnits) {
        
        //if we're looking at defense reinforcements, exclude the units in the existing defense
        if (existingUnits != null && existingUnits.Contains(checkUnit)) {
          // Units already defending are not offered again as reinforcements.
          continue;
        }

        //if we're looking at offense reinforcements, exclude already 'reinforcing' units
        if (retval.Contains(checkUnit)) {
          // A unit already added from another location is skipped, keeping the result free of
          // duplicates.
          continue;
        }

        //unit's allowed range must be >= the distance from origin to target
        AGameData unitData = checkUnit.GetComponent<AGameData>();
        // The intercept range is a float stat read as an integer tile count.
        int unitAirRange = unitData.GetFloatValueAsInt(AEntityCharacter.cStatAirInterceptRange);
        // Example: a unit with range 3 reaches targets at distance 1 to 3 and is skipped at
        // distance 4.
        if (unitAirRange < rangeToTarget) {
          continue;
        }
        
        //unit must meet minimum health.
        float unitHealthFrac = checkUnit.GetHealthFrac();
        // Health is compared as a fraction, so a threshold of 0.5 needs at least half health.
        if (unitHealthFrac < healthThreshold) {
          continue;
        }

        // The unit passed every filter and becomes a reinforcement candidate.
        retval.Add(checkUnit);
      }
    }
    
    /// <summary>
    /// Picks the city a building moves to when it must be relocated: the least-populated city that
    /// does not already have a building of that type; null when none qualifies.
    /// </summary>
    public ACity GetBuildingRelocationTargetCity(AEntity relocateEnt) {
      // Cities are gathered into a new list so sorting does not reorder a shared list.
      List<ACity> allCities = new List<ACity>();
      GetAllCities(allCities, true, false, false);
      // Sorts by population ascending, so smaller cities are tried first.
      allCities.Sort((cA, cB) => {
        float popA = cA.GetPopulation();
        float popB = cB.GetPopulation();
        if (popA < popB) {
          return -1;
        }
        if (popA > popB) {
          return 1;
        }
        // Equal populations are ordered by tile coordinate hash, so the same state always gives
        // the same choice.
        ALocation locA = cA.GetLocation();
        ALocation locB = cB.GetLocation();
        int hashA = locA.TileCoord.GetHashCode();
        int hashB = locB.TileCoord.GetHashCode();
        if (hashA < hashB) {
          return -1;
        }
        if (hashA > hashB) {
          return 1;
        }
        return 0;
      });
      
      // The first city without this building type is returned.
      for (int i = 0; i < allCities.Count; i++) {
        ACity checkCity = allCities[i];
        if (checkCity.HasBuilding(relocateEnt.TypeID)) {
          continue; //already has a building
        }
        return checkCity;
      }
      
      // The warning is only raised when more than one city was available to choose from.
      if (allCities.Count > 1) {
        ALogger.LogWarning(string.Format("Could not find valid relocation city for {0}, from {1}, player {2}", relocateEnt.GetUniqueID(), relocateEnt.CurrentLoc.TileCoord.ToString(), PlayerNum));
      }
      return null;
    }

    /// <summary>
    /// Refreshes the player's derived data after a region is lost; the parameter is not read.
    /// </summary>
    public void OnRegionLost(ACity lostRegion) {
      // Caches are reset first so the recounts and the elimination check below work from current
      // city lists.
      ResetCityCache(true);
      ResetTradeCache();
      ComputeCityCount();
      ComputeUpkeep();
      // Runs last, after city count and upkeep are recomputed, so it judges the player's state
      // after the loss.
      DetermineElimination();
    }

    /// <summary>
    /// Stores strength comparisons in game data: own total, the sum of real rivals still in play,
    /// own strength over that sum, own strength over the strongest rival and, with a faction, a
    /// faction ratio.
    /// </summary>
    public void ComputeStrength() {
      AGameData gameDataSource = GetComponent<AGameData>();
      string curFaction = GetFaction();
      
      // Own strength is stored first so it is available even if the loop finds no rival.
      float myStrength = GetTotalStrength();
      gameDataSource.SetBaseValue(cTotalStrength, myStrength);
      
      // compoundStrength sums rival strengths; the num counter is incremented but not read later.
      float compoundStrength = 0f;
      int num = 0;
      float topRivalStrength = 0f;
      // Faction ratio numerator starts at own strength, and rivals of the same faction are added
      // to it.
      float totalPlayerStrength = myStrength;
      float totalFactionStrength = 0f;
      
      // Skips itself, neutral players and eliminated players, so only live nations are compared.
      foreach (APlayer checkPlayer in AGame.Instance.Players) {
        // Players that are not real or are eliminated are left out of every total.
        if (checkPlayer.PlayerNum == PlayerNum || !checkPlayer.IsReal() || checkPlayer.GetIsEliminated()) {
          continue;
        }

        float checkStrength = checkPlayer.GetTotalStrength();
        if (checkStrength > topRivalStrength) {
          topRivalStrength = checkStrength;
        }
        // Every counted rival contributes to the total, regardless of faction.
        compoundStrength += checkStrength;
        num++;

        // Faction sides are only split when this player has a faction; otherwise the faction
        // totals stay unused.
        if (!string.IsNullOrEmpty(curFaction)) {
          string checkPlayerFaction = checkPlayer.GetFaction();
          // Rivals of the same faction join this player's side; all others, including those
          // without a faction, go to the opposing side.
          if (curFaction.CompareTo(checkPlayerFaction) == 0) {
            totalPlayerStrength += checkStrength;
          } else {
            totalFactionStrength += checkStrength;
          }
        }
      }

      // Stores the total of rival strength before computing the ratio from it.
      gameDataSource.SetBaseValue(cTotalOtherStrength, compoundStrength);
      // The ratio stays 0 when there are no rivals or they have no strength.
      float otherStrengthRatio = 0f;
      if (compoundStrength > 0f) {
        otherStrengthRatio = myStrength / compoundStrength;
      }
      gameDataSource.SetBaseValue(cTotalOtherStrengthRatio, otherStrengthRatio);

      // Example: own 150 against a top rival of 100 gives 1.5.
      float topRivalStrengthRatio = myStrength / topRivalStrength;
      gameDataSource.SetBaseValue(cTotalStrengthVsTopRivalRatio, topRivalStrengthRatio);

      // The faction ratio is only written when this player belongs to a faction.
      if (!string.IsNullOrEmpty(curFaction)) {
        // The opposing total is raised to at least 1 so the division below has a positive divisor.
        if (totalFactionStrength < 1f) {
          totalFactionStrength = 1f;
        }
        // Example: own 100 plus an ally of 50 against 200 of other factions gives 0.75.
        float compTotalFactionStrength = totalPlayerStrength / totalFactionStrength;
        gameDataSource.SetBaseValue(cTotalOtherFactionStrengthRatio, compTotalFactionStrength);
      }
    }

    /// <summary>
    /// Records build progress of a tagged building on the player under "&lt;root&gt;-&lt;entity
    /// ID&gt;" as a 0-1 fraction.
    /// </summary>
    public void TrackBuildingProgress(AProductionQueue pq, AEntityInfo targetInfo, bool forceComplete) {
      // Only entity types tagged for player tracking are recorded.
      if (targetInfo.HasTag(cTrackBuildingProgressOnPlayer)) {
        AGameData gameDataSource = GetComponent<AGameData>();
        string curKey = cTrackedBuildingProgress + "-" + targetInfo.ID;
        // A forced completion writes 1 without consulting the queue.
        if (forceComplete) {
          gameDataSource.SetBaseValue(curKey, 1f);
        } else {
          pq.GetProductionProgress(out float partialAmount, out float finalAmount, out float percAmount, out int numTurns);
          // Progress is partial over final amount, e.g. 30 of 120 gives 0.25.
          float cityProgress = partialAmount/ finalAmount;
          gameDataSource.SetBaseValue(curKey, cityProgress);
        }
      }
    }

    public string GetSpecialPower() {
      AGameData gameDataSource = GetComponent<AGameData>();
      return gameDataSource.GetStringValue(cSpecialPower);
    }

    public string GetFaction() {
      AGameData gameDataSource = GetComponent<AGameData>();
      return gameDataSource.GetStringValue(cFaction);
    }

    /// <summary>
    /// Returns true with the faction name when one is set; an empty or missing value counts as no
    /// faction.
    /// </summary>
    public bool HasAnyFaction(out string plrFaction) {
      plrFaction = GetFaction();
      if (string.IsNullOrEmpty(plrFaction)) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Contribution key is the root with the faction ID appended directly, with no separator.
    /// </summary>
    public float GetFactionContribution(string factionID) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string contributionKey = cFactionContributionRoot + factionID;
      return gameDataSource.GetFloatValue(contributionKey);
    }

    /// <summary>
    /// Adds to the stored contribution, so negative points reduce it.
    /// </summary>
    public void AddFactionContribution(string factionID, float factionPts) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string contributionKey = cFactionContributionRoot + factionID;
      gameDataSource.AdjustBaseValue(contributionKey, factionPts);
    }

    /// <summary>
    /// Players without a faction receive no faction rewards.
    /// </summary>
    public void DoFactionBonuses() {
      if (!HasAnyFaction(out string plrFaction)) {
        return;
      }
      
      // Standing is looked up for the faction, and both reward calls run with it.
      float factionStanding = AFactionManager.Instance.GetFactionStanding(plrFaction);
      AFactionManager.Instance.ApplyFactionRewards(this, plrFaction, factionStanding);
      AFactionManager.Instance.ApplyRankRewards(this, plrFaction);
    }
    
    /// <summary>
    /// Counts the real rivals still in play whose regard for this player reaches the threshold and,
    /// with applyGameData, stores income per qualifying player times that count. The two
    /// dictionaries are optional outputs keyed by player number.
    /// </summary>
    public void ComputeRelationshipIncome( bool applyGameData, Dictionary<int, float> generatedIncome, Dictionary<int, float> relationshipValues) {
      AGameData gameDataSource = GetComponent<AGameData>();
      float qualifyingThreshold = GetGameValue(cGameValueDiplomacyIncomeRelationshipThreshold);
      float incomeAmount = GetGameValue(cGameValueDiplomacyIncomePerQualifyingPlayer);

      // Qualifying players are counted from zero on each call.
      int numQualifyingPlayers = 0;
      // Both outputs are cleared first so Add below does not meet keys from an earlier call.
      generatedIncome?.Clear();
      relationshipValues?.Clear();
      
      // Skips neutral, eliminated and this player itself.
      foreach (APlayer checkPlayer in AGame.Instance.Players) {
        if (!checkPlayer.IsReal() || checkPlayer.GetIsEliminated() || checkPlayer.PlayerNum==PlayerNum) {
          continue;
        }

        // The value read is how the other player regards this one, taken from the other player's
        // data.
        float checkRelationship = checkPlayer.GetRelationshipValue(PlayerNum);
        // Example: with a threshold of 50, a relationship of 50 qualifies and 49 does not.
        if (checkRelationship >= qualifyingThreshold) {
          numQualifyingPlayers++;
        }

        // Every counted rival gets an entry here, whether or not it qualified.
        generatedIncome?.Add(checkPlayer.PlayerNum, incomeAmount);
        relationshipValues?.Add(checkPlayer.PlayerNum, checkRelationship);
      }

      // Without applyGameData the call only fills the outputs and leaves stored income unchanged.
      if (applyGameData) {
        // Example: 3 qualifying players at 5 each gives 15.
        float relationshipIncomeAmount = incomeAmount * numQualifyingPlayers;
        gameDataSource.SetBaseValue(cRelationshipDiplomacyIncome, relationshipIncomeAmount);
        // Data-linked actions are run so that anything linked to the income key sees the new
        // value.
        CheckDataLinkActions(cRelationshipDiplomacyIncome);
      }
    }

    /// <summary>
    /// True when an active megaproject ID is stored, whatever its progress.
    /// </summary>
    public bool HasMegaproject() {
      if (string.IsNullOrEmpty(GetActiveMegaproject())) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// The active project is stored as a string value under a fixed key.
    /// </summary>
    public string GetActiveMegaproject() {
      AGameData gameDataSource = GetComponent<AGameData>();
      return gameDataSource.GetStringValue(AMegaprojectManager.cActiveMegaproject);
    }

    /// <summary>
    /// Returns the stage after afterStageID in the project's stage order, or "" when it is the last
    /// stage, the project has no stages, or no stage matches.
    /// </summary>
    public string GetNextMegaprojectStage(string projectID, string afterStageID) {
      AMegaprojectInfo projectInfo = AMegaprojectManager.Instance.GetInfo(projectID);
      // A project with no stages logs a warning and returns "".
      if (projectInfo.Stages.Count == 0) {
        ALogger.LogWarning("Invalid project info for " + projectID + ", no stages found!");
        return "";
      }
      
      // Stages are scanned in order and the stage following the match is returned.
      for (int i = 0; i < projectInfo.Stages.Count; i++) {
        AMegaprojectStage checkStage = projectInfo.Stages[i];
        if (checkStage.StageID.CompareTo(afterStageID) != 0) {
          continue;
        }
        
        // Example: with stages A, B, C and afterStageID B, the next index is 2 and C is returned.
        int nextStageIndex = i + 1;
        // The last stage has no successor, so "" is returned.
        if (nextStageIndex >= projectInfo.Stages.Count) {
          return "";
        }

        return projectInfo.Stages[nextStageIndex].StageID;
      }

      // Reached only when afterStageID is not among the project's stages.
      ALogger.LogWarning("GetNextMegaprojectStage couldnt' find matching stage for " + afterStageID + ", project " + projectID);
      return "";
    }

    /// <summary>
    /// Finds the stage the player is working on: the first stage, in order, whose state is
    /// FirstAttempt or PreviousAttempt; the last stage when all are complete; otherwise "" with a
    /// warning.
    /// </summary>
    public string GetLatestMegaprojectStage(string projectID) {
      AMegaprojectInfo projectInfo = AMegaprojectManager.Instance.GetInfo(projectID);
      if (projectInfo.Stages.Count == 0) {
        ALogger.LogWarning("Invalid project info for " + projectID + ", no stages found!");
        return "";
      }

      // Becomes false as soon as any stage is not completed, which decides the fallback below.
      bool allStagesComplete = true;
      // Stages are read from this player's data in their defined order.
      foreach (AMegaprojectStage projectStage in projectInfo.Stages) {
        MegaprojectStageState curState = GetMegaprojectStageStateFromData(projectID, projectStage.StageID);
        if (curState != MegaprojectStageState.MSS_Completed) {
          allStagesComplete = false;
        }
        // The first open stage ends the search, so earlier open stages win over later ones.
        switch (curState) {
          case MegaprojectStageState.MSS_FirstAttempt:
          case MegaprojectStageState.MSS_PreviousAttempt: {
            return projectStage.StageID;
          }
        }
      }

      // With every stage complete the last stage is reported as the latest.
      if (allStagesComplete) {
        return projectInfo.Stages[projectInfo.Stages.Count - 1].StageID;
      }

      ALogger.LogWarning("Could not determine latest stage for " + projectID + "!");
      return "";
    }

    /// <summary>
    /// A project counts as complete when its last stage is marked completed.
    /// </summary>
    public bool IsMegaprojectComplete(string projectID) {
      AMegaprojectInfo projectInfo = AMegaprojectManager.Instance.GetInfo(projectID);
      // The last stage is taken by position in the stage list.
      AMegaprojectStage lastStage = projectInfo.Stages[projectInfo.Stages.Count - 1];
      MegaprojectStageState curState = GetMegaprojectStageStateFromData(projectID, lastStage.StageID);
      if (curState == MegaprojectStageState.MSS_Completed) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// A stage is unlocked once it has been opened for an attempt or completed.
    /// </summary>
    public bool IsMegaprojectStageUnlocked(string projectID, string stageID) {
      AMegaprojectInfo projectInfo = AMegaprojectManager.Instance.GetInfo(projectID);
      MegaprojectStageState dataSourceState = GetMegaprojectStageStateFromData(projectID, stageID);
      // Any other stored state counts as locked.
      switch (dataSourceState) {
        case MegaprojectStageState.MSS_FirstAttempt:
        case MegaprojectStageState.MSS_PreviousAttempt:
        case MegaprojectStageState.MSS_Completed: {
          return true;
        } 
      }

      return false;
    }
    /// <summary>
    /// Combines stored state with the attempt cooldown: completed stays completed, a stage not
    /// opened reads as locked, and an open stage reads as on cooldown until the next allowed turn.
    /// </summary>
    public MegaprojectStageState GetMegaprojectStageState(string projectID, string stageID) {
      MegaprojectStageState state = GetMegaprojectStageStateFromData(projectID, stageID);
      // Completion is checked first so a completed stage never shows as locked or on cooldown.
      if (state == MegaprojectStageState.MSS_Completed) {
        return state;
      }
      
      // Locked is decided from stored data before the cooldown is considered.
      if (!IsMegaprojectStageUnlocked(projectID, stageID)) {
        return MegaprojectStageState.MSS_Locked;
      }
      
      // Cooldown applies to the whole project, so every open stage shows it at once.
      if (!CanAttemptMegaproject(projectID)) {
        return MegaprojectStageState.MSS_Cooldown;
      }

      // An open stage with no cooldown returns its stored attempt state.
      return state;
    }

    /// <summary>
    /// Reads stage state stored as the enum's name under
    /// "&lt;root&gt;&lt;project&gt;-&lt;stage&gt;-STATE".
    /// </summary>
    public MegaprojectStageState GetMegaprojectStageStateFromData(string projectID, string stageID) {
      AGameData gameDataSource = GetComponent<AGameData>();
      // Must match the key format SetMegaprojectStageState writes.
      string lookupKey = string.Format("{0}{1}-{2}-STATE", AMegaprojectManager.cProjectStageRoot, projectID, stageID);
      string dataValue = gameDataSource.GetStringValue(lookupKey);
      MegaprojectStageState state = MegaprojectStageState.MSS_Locked;
      // Enum.TryParse overwrites state with the parsed name, and with the enum's default value
      // when parsing fails.
      Enum.TryParse(dataValue, out state);
      return state;
    }

    /// <summary>
    /// Stores the state as its enum name, so GetMegaprojectStageStateFromData can parse it back.
    /// </summary>
    public void SetMegaprojectStageState(string projectID, string stageID, MegaprojectStageState stageState) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string lookupKey = string.Format("{0}{1}-{2}-STATE", AMegaprojectManager.cProjectStageRoot, projectID, stageID);
      // Writes the name as a string value, not a number.
      gameDataSource.SetBaseValue(lookupKey, stageState.ToString());
    }

    /// <summary>
    /// Reads the turn from which the project may be attempted again; 0 when never set.
    /// </summary>
    public int GetNextMegaprojectAttemptTurn(string projectID) {
      AGameData gameDataSource = GetComponent<AGameData>();
      // Key format "<root><project>-NEXTATTEMPT", shared with the setter below.
      string lookupKey = string.Format("{0}{1}-NEXTATTEMPT", AMegaprojectManager.cProjectStageRoot, projectID);
      return gameDataSource.GetFloatValueAsInt(lookupKey);
    }

    /// <summary>
    /// Stored as a number under the same key GetNextMegaprojectAttemptTurn reads.
    /// </summary>
    public void SetNextMegaprojectAttemptTurn(string projectID, int nextValidTurn) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string lookupKey = string.Format("{0}{1}-NEXTATTEMPT", AMegaprojectManager.cProjectStageRoot, projectID);
      gameDataSource.SetBaseValue(lookupKey, nextValidTurn);
    }

    /// <summary>
    /// An attempt is allowed when no turn was set or the game has reached the stored turn.
    /// </summary>
    public bool CanAttemptMegaproject(string projectID) {
      int nextTurn = GetNextMegaprojectAttemptTurn(projectID);
      // 0 is the value of an unset key, so a project never attempted is always allowed.
      if (nextTurn == 0) {
        return true;
      }

      // Example: stored turn 13 blocks on turn 12 and allows on turn 13.
      if (AGame.Instance.TurnCount >= nextTurn) {
        return true;
      }

      return false;
    }

    public int GetMaxArmySize() {
      return GetGameValueInt(ALocation.cMaxArmySize);
    }

    /// <summary>
    /// Fills foundUnits with the units this player spawned in a region and returns their count; IDs
    /// whose entity no longer exists are skipped with a warning.
    /// </summary>
    public int GetUnitsBySpawnRegion(List<AEntityCharacter> foundUnits, ACity spawnRegion) {
      // The list is cleared first, so the caller's earlier contents never appear in the result.
      foundUnits.Clear();
      // Regions are keyed by the unique ID of the region's tile, the same key
      // AddEntityToSpawnRegion uses.
      string regionKey = spawnRegion.GetTile().GetUniqueID();
      // An unknown region returns 0 with foundUnits left empty.
      if (!EntitiesBySpawnRegionDict.ContainsKey(regionKey)) {
        return 0;
      }

      List<string> spawnRegionEntities =  EntitiesBySpawnRegionDict[regionKey];
      // Entities are stored as IDs and resolved on each call.
      foreach (string entityID in spawnRegionEntities) {
        AEntity entRef = AGame.Instance.FindEntityByID(entityID);
        // A missing entity is skipped with a warning but its ID remains stored.
        if (entRef == null) {
          ALogger.LogWarning("UnitsBySpawnRegionDict had stale/null entity for " + entityID + "!");
          continue;
        }
        AEntityCharacter checkChar = entRef.GetComponent<AEntityCharacter>();
        foundUnits.Add(checkChar);
      }
      
      // The count is of entities actually resolved, not of stored IDs.
      return foundUnits.Count;
    }

    public void AddEntityToSpawnRegion(AEntity useEnt, ACity spawnRegion) {
      string regionKey = spawnRegion.GetTile().GetUniqueID();
      AddEntityToSpawnRegion(useEnt, regionKey);
    }
    
    /// <summary>
    /// Records an entity under a region key, creating the region's list on first use; an ID already
    /// present is not added twice.
    /// </summary>
    public void AddEntityToSpawnRegion(AEntity useEnt, string regionKey) {
      // Lists are created lazily, so only regions that ever spawned something have entries.
      if (!EntitiesBySpawnRegionDict.ContainsKey(regionKey)) {
        List<string> addKeys = new List<string>();
        EntitiesBySpawnRegionDict.Add(regionKey, addKeys);
      }
      
      string entityID = useEnt.GetUniqueID();
      List<string> spawnRegionEntities =  EntitiesBySpawnRegionDict[regionKey];
      // Duplicate IDs are ignored, keeping each entity counted once per region.
      if (spawnRegionEntities.Contains(entityID)) {
        return;
      }
      
      spawnRegionEntities.Add(entityID);
    }
    
    public void RemoveEntityFromSpawnRegion(AEntity useEnt, ACity spawnRegion) {
      string regionKey = spawnRegion.GetTile().GetUniqueID();
      RemoveEntityFromSpawnRegion(useEnt, regionKey);
    }
    
    /// <summary>
    /// Removes an entity's ID from the region list; an unknown region or ID leaves the data
    /// unchanged.
    /// </summary>
    public void RemoveEntityFromSpawnRegion(AEntity useEnt, string regionKey) {
      if (!EntitiesBySpawnRegionDict.ContainsKey(regionKey)) {
        return;
      }
      string entityID = useEnt.GetUniqueID();
      List<string> spawnRegionEntities =  EntitiesBySpawnRegionDict[regionKey];
      // The break right after Remove ends the loop before the enumerator advances again, so
      // changing the list inside the foreach does not throw.
      foreach (string checkID in spawnRegionEntities) {
        if (checkID == entityID) {
          // List.Remove deletes the first matching ID; the list never holds duplicates.
          spawnRegionEntities.Remove(entityID);
          break;
        }
      }
    }

    /// <summary>
    /// Telemetry snapshots are only taken for human players.
    /// </summary>
    protected void DoAutoReport() {
      if (PlayerType != APlayerType.PT_Human) {
        return;
      }
      ATelemetryManager.Instance.OnTakePlayerSnapshot(this);
    }

    /// <summary>
    /// Adds one short key and value pair to the telemetry lists: the report total when
    /// useReportTotals is set, else the projected income when useProjected is set, else 0.
    /// </summary>
    private void PrepEconTelemetry(AGameData plrData, List<string> dataKeys, List<string> dataVals,
      string shortKey, string dataKey, bool useReportTotals, bool useProjected) {
      //# of XX produced last turn
      float numProduced = 0f;
      // Report totals take precedence when both flags are set.
      if (useReportTotals) {
        string lookupKey = cReportVal + "-" + dataKey;
        numProduced = plrData.GetFloatValue(lookupKey);
      } else if (useProjected) {
        string lK = string.Format("{0}-{1}", AGame.cProjectedResource, dataKey);
        numProduced = plrData.GetFloatValue(lK);
      }
      
      // Formats with up to two decimals and no trailing zeros, so 3.5 gives "3.5" and 7 gives "7".
      string strVal = string.Format("{0:0.##}", numProduced);
      dataKeys.Add(shortKey);
      dataVals.Add(strVal);
    }
    
    /// <summary>
    /// Maps a resource key to its short telemetry name, returning "" for any resource not listed.
    /// </summary>
    private string GetShortTelemetryName(string resKey) {
      if (resKey == ACity.cResCityFood) {
        return "FOOD";
      }

      if (resKey == ACity.cResCityFaith) {
        return "FTH";
      }

      if (resKey == ACity.cProductionPoints) {
        return "PROD";
      }

      if (resKey == APlayer.cResCoin) {
        return "COIN";
      }

      if (resKey == APlayer.cResKnowledge) {
        return "KNOW";
      }

      if (resKey == APlayer.cResCulture) {
        return "CULT";
      }

      if (resKey == APlayer.cResImprovementPoints) {
        return "IP";
      }

      if (resKey == APlayer.cResSpecialists) {
        return "SPEC";
      }

      if (resKey == APlayer.cResArcana) {
        return "ARCA";
      }
      
      return "";
    }

    /// <summary>
    /// Sets every resource-prefixed base value to 0; entries under other prefixes are untouched.
    /// </summary>
    public void ZeroAllResources() {
      AGameData gameDataSource = GetComponent<AGameData>();
      // Only entries that already exist are reset; no new resource keys are created.
      List<AGameDataEntry> allResources = gameDataSource.FindAllWithPrefix(AGame.cGameDataResourcePrefix);
      foreach (AGameDataEntry resourceEntry in allResources) {
        gameDataSource.SetBaseValue(resourceEntry.Key, 0f);
      }
    }

    /// <summary>
    /// Copies shared knowledge from another player: map reveal and visibility, specializations,
    /// unlocks, movement overrides, and contact with the other players, each set to peace with a
    /// reset relationship.
    /// </summary>
    public void CopyCommonStateFrom(APlayer fromPlayer) {
      int fromPlayerNum = fromPlayer.PlayerNum;
      // Reveal is only ever added, so tiles this player already saw stay revealed.
      foreach (ALocation checkLoc in AMapController.Instance.GetAllLocations()) {
        if (checkLoc.GetIsRevealed(fromPlayerNum)) {
          checkLoc.SetRevealed(true, PlayerNum);
        }
        // Visibility storage is copied unless it holds the sentinel value.
        int visStorage = checkLoc.GetVisibleStorage(fromPlayerNum);
        // The sentinel marks no visibility data, and copying it would corrupt visibility counts.
        if (visStorage != ALocation.cVisStorageSentinelValue) {
          checkLoc.AdjustVisible(PlayerNum, visStorage);
        }
      }
      
      // Specializations are replaced wholesale, not merged.
      Specializations.Clear();
      foreach (int checkZoneID in fromPlayer.Specializations.Keys) {
        string specName = fromPlayer.Specializations[checkZoneID];
        Specializations.Add(checkZoneID, specName);
      }

      // Unlocks are cleared first and rebuilt through UnlockEntity, which skips duplicates.
      Unlocks.Clear();
      foreach (string unlockKey in fromPlayer.Unlocks) {
        UnlockEntity(unlockKey);
      }

      // Movement overrides are replaced by the other player's list.
      MovementTypeOverrides.Clear();
      foreach (string movKey in fromPlayer.MovementTypeOverrides) {
        MovementTypeOverrides.Add(movKey);
      }
      
      // Contact goes both ways: each player marks the other as discovered.
      foreach (APlayer checkOther in fromPlayer.GetAllOtherPlayers(true)) {
        // SetDiscoveredPlayer keeps an earlier meeting turn if the two players had already met.
        SetDiscoveredPlayer(checkOther.PlayerNum, true);
        checkOther.SetDiscoveredPlayer(PlayerNum, true);

        // SetDiplomaticRelationship updates both sides and notifies, and does nothing when the
        // relationship is already peace.
        SetDiplomaticRelationship(checkOther.PlayerNum, DiplomaticRelationship.DR_Peace, true);
        // Relationship values start over instead of inheriting the other player's standing.
        ResetRelationshipValue(checkOther.PlayerNum);
      }
    }

    /// <summary>
    /// Lists the discounts this player holds on one card as source and value pairs and returns how
    /// many were found. Keys are "&lt;root&gt;&lt;source&gt;-&lt;cardID&gt;"; split at the first
    /// dash, e.g. root+"TEMPLE-TECH-IRON" gives source "TEMPLE" and card "TECH-IRON".
    /// </summary>
    public int GetTechSpecificDiscounts(string cardID, List<string> discountSources, List<int> discountValues) {
      // Both output lists are required; a null list returns 0 without touching the other.
      if (discountSources == null || discountValues == null) {
        return 0;
      }
      
      // Outputs are cleared so only this call's matches are returned.
      discountSources.Clear();
      discountValues.Clear();
      
      AGameData gameData = GetComponent<AGameData>();
      // Every discount entry is scanned and filtered by card ID below.
      List<AGameDataEntry> findSources = gameData.FindAllWithPrefix(cTechDiscountSpecificTechDataRoot);
      foreach (AGameDataEntry src in findSources) {
        // Strips the root so only "<source>-<cardID>" remains.
        string stringContents = src.Key.Remove(0, cTechDiscountSpecificTechDataRoot.Length);
        // Only the first dash separates, so card IDs may contain dashes but sources may not.
        int firstDash = stringContents.IndexOf('-');
        if (firstDash < 0) {
          ALogger.LogWarning("malformed tech discount key " + stringContents);
          continue;
        }
        
        // The source is everything before the first dash.
        string discountSrc = stringContents.Substring(0, firstDash);
        // The card ID is everything after the first dash.
        string discountCardID = stringContents.Remove(0, discountSrc.Length + 1);
        // Exact, case-sensitive match against the requested card.
        if (discountCardID.CompareTo(cardID) == 0) {
          discountSources.Add(discountSrc);
          // Values are floored to whole numbers, so 2.9 becomes 2.
          discountValues.Add(Mathf.FloorToInt(src.Value));
        }
      }
      
      // The count matches both lists, which are filled in step.
      return discountSources.Count;
    }
    
    /// <summary>
    /// True when any specialization is known for the tier of the first chosen domain.
    /// </summary>
    public bool HasPossibleGovernment() {
      ADomainManager domainMgr = GetComponent<ADomainManager>();
      // The tier of the first chosen domain limits which specializations are considered.
      string firstDomainID = domainMgr.GetFirstChosenDomain(true);
      int firstTier = domainMgr.GetDomainTier(firstDomainID);
      List<string> specializationsKnownForSelectedDomains = domainMgr.GetAllKnownDomainSpecializations(true,-1, firstTier);
      
      bool canChooseSpec = false;
      // Any known specialization means a government can be chosen.
      if (specializationsKnownForSelectedDomains.Count > 0) {
        canChooseSpec = true;
      }

      return canChooseSpec;
    }

    /// <summary>
    /// Returns the definition card named in the scaling-stats game data string, or null when that
    /// string is empty.
    /// </summary>
    public ACard GetScalingStatsCard() {
      ACard checkStatsCard = null;

      AGameData gameDataSource = GetComponent<AGameData>();
      // The key is a fixed string, read from this player's data.
      string statsIDFind = gameDataSource.GetStringValue("TriggerOnEntityCreateTag-ScalingStats-STATBUFF");
      if (!string.IsNullOrEmpty(statsIDFind)) {
        // Looked up in the definition zone, so the card template is returned rather than a drawn
        // copy.
        checkStatsCard = ADeckManager.Instance.FindCardAuto(statsIDFind, DeckZone.DZ_Definition);
      }

      return checkStatsCard;
    }

    /// <summary>
    /// Reads the numeric value from the payload of the first effect of the card's first choice; 0
    /// when there is no such card.
    /// </summary>
    public float GetScalingStatsCardValue() {
      ACard checkStatsCard = GetScalingStatsCard();
      // Without a card the value is 0.
      if (checkStatsCard == null) {
        return 0f;
      }
      // Only the first choice's first effect is read; any others are ignored.
      ACardEffect firstEffect = checkStatsCard.Choices[0].Effects[0];
      // The payload is split with this player as context, so game values in it resolve against
      // this player.
      ACardOperatorInfo parms = ACardEffect.SplitOperatorPayload(firstEffect.PayloadWrapper, null, this, null, null);

      return parms.Val;
    }

    /// <summary>
    /// Stored as a float and read as a flag.
    /// </summary>
    public bool AreAirUnitsUnlocked() {
      AGameData gameDataSource = GetComponent<AGameData>();
      return gameDataSource.GetFloatValueAsBool(cAirUnitsUnlocked);
    }

    /// <summary>
    /// Decides whether the improvement-point warning is due: not before the minimum turn, not
    /// sooner than the interval after the last warning (an interval of 0 disables repeats), and
    /// only when improvement points or specialists reach their thresholds.
    /// </summary>
    public bool CheckImprovementPointsAlertNeeded() {
      // No warning is raised before this turn.
      int minTurn = GetGameValueInt(APlayer.cGameValueWarningMinTurnImprovementPoints);
      if (AGame.Instance.TurnCount < minTurn) {
        return false;
      }
      
      AGameData gameDataSource = GetComponent<AGameData>();
      // The last warning turn is kept by the UI manager, not in game data.
      int lastWarningTurn = AUIManager.Instance.LastImprovementPointWarningTurn;
      // 0 means no warning yet, so the interval check only applies after the first warning.
      if (lastWarningTurn > 0) {
        int checkInterval = GetGameValueInt(APlayer.cGameValueWarningIntervalImprovementPoints);
        // After the first warning, an interval of 0 stops further warnings entirely.
        if (checkInterval == 0) {
          return false;//interval of 0 == turn off this warning
        }
        
        // Example: last warning on turn 10, interval 5; turn 14 is too early, turn 15 proceeds.
        if (AGame.Instance.TurnCount - lastWarningTurn < checkInterval) {
          return false;
        }
      }
      
      // Either resource reaching its threshold is enough to warn.
      float checkIPVal = gameDataSource.GetFloatValue(cResImprovementPoints);
      float incomeThreshold = GetGameValue(cGameValueWarningThresholdImprovementPoints);
      if (checkIPVal >= incomeThreshold) {
        return true;
      }

      // Specialists are checked only when improvement points are below their threshold.
      float checkSpecVal = gameDataSource.GetFloatValue(cResSpecialists);
      float specIncomeThreshold = GetGameValue(cGameValueWarningThresholdSpecialists);
      if (checkSpecVal >= specIncomeThreshold) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns the stored tile count, or -1 when the region has none recorded.
    /// </summary>
    public int GetTransportRegionNumTiles(int transportRegionID) {
      if (TransportRegionNumTiles.ContainsKey(transportRegionID)) {
        return TransportRegionNumTiles[transportRegionID];
      }
      return -1;
    }

    /// <summary>
    /// Inserts or overwrites the tile count for the region.
    /// </summary>
    public void SetTransportRegionNumTiles(int transportRegionID, int numTiles) {
      if (TransportRegionNumTiles.ContainsKey(transportRegionID)) {
        TransportRegionNumTiles[transportRegionID] = numTiles;
        return;
      }
      TransportRegionNumTiles.Add(transportRegionID, numTiles);
    }

    /// <summary>
    /// Only entity types with active presence tracking change a counter; the delta is added to the
    /// tracker key.
    /// </summary>
    public void AdjustEntityTrackingCount(string entityType, int deltaVal) {
      // The tracker code returned here is the game data key that gets adjusted.
      if (!IsEntityPresenceTracking(entityType, out string ctrVarCode)) {
        return;
      }
      
      AGameData gameDataSource = GetComponent<AGameData>();
      gameDataSource.AdjustBaseValue(ctrVarCode, deltaVal);
    }

    /// <summary>
    /// Looks for a tracking entry whose second dash-separated field names the entity type; the
    /// first such entry decides, returning true with its third field as tracker code when its value
    /// is non-zero.
    /// </summary>
    public bool IsEntityPresenceTracking(string entityType, out string trackerCode) {
      // Empty code on every false return.
      trackerCode = "";
      AGameData gameDataSource = GetComponent<AGameData>();
      // Fills the shared buffer instead of allocating a new list on every call.
      gameDataSource.FindAllWithPrefix(ref TempEntityTrackingQuery, cEntityTrackingKeyRoot);
      // No tracking entries at all means nothing is tracked.
      if (TempEntityTrackingQuery.Count == 0) {
        return false;
      }

      for (int i = 0; i < TempEntityTrackingQuery.Count; i++) {
        AGameDataEntry checkEntry = TempEntityTrackingQuery[i];
        // The first field (the root) is discarded; the third becomes the tracker code.
        AGame.Split(checkEntry.Key, '-', out string _, out string matchEntityType,
          out string retVal);
        // Entries for other entity types are skipped.
        if (matchEntityType.CompareTo(entityType) != 0) {
          continue;
        }

        // A value of 0 marks tracking as off for this type.
        if (checkEntry.Value != 0f) {
          trackerCode = retVal;
          return true;
        }

        // A matching entry set to 0 ends the search with false; later entries for the same type
        // are not checked.
        return false;
      }
      
      return false;
    }
    
    /// <summary>
    /// Blocks help popups for blockTurns turns from the current turn.
    /// </summary>
    public void BlockHelpMessages(int blockTurns) {
      // Example: blocking 3 turns on turn 10 stores 13.
      HelpBlockUntilTurn = AGame.Instance.TurnCount + blockTurns;
    }

    /// <summary>
    /// Help popups are off while turns end automatically, and otherwise shown unless the block turn
    /// has not yet passed.
    /// </summary>
    public bool CanGetHelpPopups() {
      // Automatic turns never show help popups.
      if (AutoEndTurn) {
        return false;
      }
      // -1, the field's starting value, means no block was ever set.
      if (HelpBlockUntilTurn< 0) {
        return true;
      }
      // The block turn itself is still blocked; with 13 stored, popups return on turn 14.
      if (AGame.Instance.TurnCount > HelpBlockUntilTurn) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Choosing any age clears the sim-deck draw trackers; the age name is not read.
    /// </summary>
    public void OnAddChosenAge(string chosenAgeName) {
      AGameData gameDataSource = GetComponent<AGameData>();
      gameDataSource.RemoveBaseValues(cSimDeckCardDrawTrackerRoot, true);
    }

    /// <summary>
    /// Stored as an integer and cast back to the enum.
    /// </summary>
    public PlayerReminderStatus GetReminderStatus(string reminderKey) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string lookupKey = cReminderDataRoot + reminderKey;
      // An unset key reads as 0, which casts to the enum's zero value.
      return (PlayerReminderStatus) gameDataSource.GetFloatValueAsInt(lookupKey);
    }

    /// <summary>
    /// Saves the status as its integer value under the same key GetReminderStatus reads.
    /// </summary>
    public void SetReminderStatus(string reminderKey, PlayerReminderStatus reminderStatus) {
      string lookupKey = cReminderDataRoot + reminderKey;
      AGameData gameDataSource = GetComponent<AGameData>();
      gameDataSource.SetBaseValue(lookupKey, (int)reminderStatus);
    }

    /// <summary>
    /// Key format "&lt;type&gt;-&lt;id&gt;"; SplitReminderKey reverses it at the first dash.
    /// </summary>
    public string GetReminderKey(PlayerReminderType reminderType, string keyID) {
      return reminderType + "-" + keyID;
    }

    // Entities of this player
    public List<AEntity> Entities = new List<AEntity>();
    // Entity count per type ID
    public Dictionary<string, int> EntityCounts = new Dictionary<string, int>();
    /// <summary>
    /// Entity counts per tag, stored for reuse between lookups.
    /// </summary>
    public Dictionary<string, int> EntityCountByTagCache = new Dictionary<string, int>();
    // Entities whose game data is linked to a player game data key
    public Dictionary<string, List<AEntity>> DataLinkEntities = new Dictionary<string, List<AEntity>>();
    // Unique IDs of the entities spawned per spawn region key
    public Dictionary<string, List<string>> EntitiesBySpawnRegionDict = new Dictionary<string, List<string>>();

    /// <summary>
    /// This player's own decks, made by AddDeck from shared deck definitions.
    /// </summary>
    public List<ADeck> Decks = new List<ADeck>();
    /// <summary>
    /// Entity types and other keys unlocked outright, checked by CheckUnlock and IsBuildUnlocked.
    /// </summary>
    public List<string> Unlocks = new List<string>();
    // Zone ID -> specialization name
    public Dictionary<int, string> Specializations = new Dictionary<int, string>();
    /// <summary>
    /// Movement type overrides copied by CopyCommonStateFrom and saved with the player.
    /// </summary>
    public List<string> MovementTypeOverrides = new List<string>();
    /// <summary>
    /// Help topics already shown, saved with the player.
    /// </summary>
    public List<string> HelpTopicHistory = new List<string>();
    /// <summary>
    /// Turn until which help popups stay blocked; -1 when never blocked.
    /// </summary>
    public int HelpBlockUntilTurn = -1;
    /// <summary>
    /// Alerts watching game data keys, at most one per key (AddDataAlert refuses duplicates).
    /// </summary>
    public List<ADataAlert> DataAlerts = new List<ADataAlert>();
    /// <summary>
    /// Religion sources of this player.
    /// </summary>
    public List<AReligionSource> ReligionSources = new List<AReligionSource>();
    /// <summary>
    /// Debug collections kept from previous turns and saved with the player.
    /// </summary>
    public List<AHierarchicalDebugCollection> PreviousTurnDebugs = new List<AHierarchicalDebugCollection>();
    /// <summary>
    /// Random generator of this player's AI; saved, and kept on load when the save has none.
    /// </summary>
    public System.Random AIRand;

    // Subregions waiting to merge, index-aligned with their targets
    public List<ACity> PendingRegionMergeFrom = new List<ACity>();
    /// <summary>
    /// Merge targets, index-aligned with PendingRegionMergeFrom.
    /// </summary>
    public List<ACity> PendingRegionMergeTo = new List<ACity>();

    // Tile count per transport region ID
    public Dictionary<int, int> TransportRegionNumTiles = new Dictionary<int, int>();
    // Move cost adjustment per terrain type ID
    public Dictionary<string, float> TerrainMoveCostAdjustCache = new Dictionary<string, float>();

    // Reused query buffers
    public List<string> TempDomainRewardQueryList = new List<string>();
    /// <summary>
    /// Buffer for IsEntityPresenceTracking, refilled on each call.
    /// </summary>
    public List<AGameDataEntry> TempEntityTrackingQuery = new List<AGameDataEntry>();
    /// <summary>
    /// Reused game data entry buffer.
    /// </summary>
    public List<AGameDataEntry> TempGameDataEntryList = new List<AGameDataEntry>();
    /// <summary>
    /// Reused buffers of string data entries.
    /// </summary>
    public List<AGameDataStringEntry> TempActionGameDataStringList = new List<AGameDataStringEntry>();
    public List<AGameDataStringEntry> TempTriggerGameDataStringList = new List<AGameDataStringEntry>();
    public List<AGameDataStringEntry> TempPersistentTriggerGameDataStringList = new List<AGameDataStringEntry>();

    // ---- Accessors ----

    public bool GetIsEliminated() {
      return IsEliminated;
    }

    public ACard GetCurrentTech() {
      return CurrentTech;
    }

    public int GetColorProfileIndex() {
      return SetupState.ColorProfileIndex;
    }

    public string GetSelectedCulturePower() {
      return SelectedCulturePowerID;
    }

    public void SetSelectedCulturePower(string powerID) {
      SelectedCulturePowerID = powerID;
    }

    /// <summary>
    /// Gives the player its own copy of a shared deck: new definition list, same settings, and a
    /// copied current pile.
    /// </summary>
    public void AddDeck(ADeck deck) {
      // The player's own copy: the same definition cards, its own cards to draw
      ADeck own = new ADeck { DeckName = deck.DeckName, Definition = new List<ACard>(deck.Definition), ReshuffleWhenEmpty = deck.ReshuffleWhenEmpty,
        MaintainOrderWhenShuffled = deck.MaintainOrderWhenShuffled, DebugDeck = deck.DebugDeck, PerPlayer = deck.PerPlayer, CardBackSpriteName = deck.CardBackSpriteName };
      // Each card in the source's current pile is copied into the new deck's current zone, so
      // drawing from the player's deck does not change the source deck's pile.
      foreach (ACard c in deck.Current) {
        own.AddCardCopy(c, DeckZone.DZ_Current);
      }
      // The new deck joins the player's decks; a deck with the same name is not replaced.
      Decks.Add(own);
    }

    /// <summary>
    /// Returns the first deck with the name, or null.
    /// </summary>
    public ADeck GetDeck(string deckName) {
      foreach (ADeck d in Decks) {
        if (d.DeckName == deckName) {
          return d;
        }
      }
      return null;
    }

    /// <summary>
    /// Searches decks in order and returns the first card found in the zone, or null.
    /// </summary>
    public ACard FindCard(string cardID, DeckZone zone) {
      foreach (ADeck d in Decks) {
        ACard c = d.FindFirstCardByName(cardID, zone);
        if (c != null) {
          return c;
        }
      }
      return null;
    }

    /// <summary>
    /// Splits a key made by GetReminderKey into its reminder type and key ID.
    /// </summary>
    public bool SplitReminderKey(string reminderKey, out PlayerReminderType reminderType, out string keyID) {
      // Out values are set first so every false return leaves them at default and null.
      reminderType = default(PlayerReminderType);
      keyID = null;
      if (string.IsNullOrEmpty(reminderKey)) {
        return false;
      }
      // Splits at the first dash, so the type name cannot contain a dash but the key ID can.
      int idx = reminderKey.IndexOf('-');
      // A missing dash or an unknown type name returns false.
      if (idx < 0 || !Enum.TryParse(reminderKey.Substring(0, idx), out reminderType)) {
        return false;
      }
      // Everything after the first dash is the key ID, e.g. "TypeA-CITY-3" gives "CITY-3".
      keyID = reminderKey.Substring(idx + 1);
      return true;
    }

    // ---- Game values ----

    public string GetGameValueInternalName(string gameValName) {
      // Uses the base part of the game value.
      return GetGameValueInternalName(gameValName, AGame.cGameValBase);
    }

    /// <summary>
    /// Game data key of a game value part: "GameVal-&lt;name&gt;-&lt;part&gt;" (part: Base, Variance, IsInt).
    /// </summary>
    public string GetGameValueInternalName(string gameValName, string valuePart) {
      // A leading "#" marks a game value reference in text and is dropped from the key.
      if (gameValName.StartsWith("#")) {
        gameValName = gameValName.Remove(0, 1);
      }
      return cGameValRootKey + gameValName + "-" + valuePart;
    }

    /// <summary>
    /// Base value without variance; a missing value logs a warning and gives 0.
    /// </summary>
    public float GetGameValue(string gameValName) {
      return GetGameValue(gameValName, false, true, 0f);
    }

    /// <summary>
    /// Special values are checked first, then stored game values; a missing value gives defaultVal,
    /// with a warning only when warnIfMissing is set.
    /// </summary>
    public float GetGameValue(string gameValName, bool includeVariance, bool warnIfMissing = true, float defaultVal = 0f) {
      float val;
      // Special values return immediately and never get variance added.
      if (TryGetGameValueSpecial(gameValName, out val)) {
        return val;
      }
      // Missing stored values fall back to defaultVal.
      if (!TryGetGameValue(gameValName, out val)) {
        if (warnIfMissing) {
          ALogger.LogWarningFormat("GetGameValue: no game value {0} for player {1}", gameValName, PlayerNum);
        }
        return defaultVal;
      }
      // Variance is read even when includeVariance is false but only applied when it is true.
      float variance = GetGameValueVariance(gameValName);
      if (includeVariance && variance != 0f) {
        // A value with variance falls anywhere from base to base + variance (whole steps for an
        // integer value), drawn from the game's seeded random
        bool isInt = GetComponent<AGameData>().GetFloatValueAsBool(GetGameValueInternalName(gameValName, AGame.cGameValIsInt));
        if (isInt) {
          // Random.Next's upper bound is exclusive, so adding 1 makes the variance reachable: base
          // 3 with variance 2 gives 3, 4 or 5.
          val += AGame.Instance.GameRand.Next(0, Mathf.RoundToInt(variance) + 1);
        }
        else {
          // NextDouble is in [0,1), so a float value stays below base plus variance.
          val += (float)AGame.Instance.GameRand.NextDouble() * variance;
        }
      }
      return val;
    }

    /// <summary>
    /// Rounded base value, with a warning when missing.
    /// </summary>
    public int GetGameValueInt(string gameValName) {
      return GetGameValueInt(gameValName, false, true, 0);
    }

    public int GetGameValueInt(string gameValName, bool includeVariance, bool warnIfMissing = true, int defaultVal = 0) {
      // Mathf.RoundToInt rounds halves to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
      return Mathf.RoundToInt(GetGameValue(gameValName, includeVariance, warnIfMissing, defaultVal));
    }

    /// <summary>
    /// Highest value the game value can take: base plus variance.
    /// </summary>
    public float GetGameValueMax(string gameValName) {
      // Base plus full variance, with no random draw.
      return GetGameValue(gameValName, false, true, 0f) + GetGameValueVariance(gameValName);
    }

    /// <summary>
    /// A number written out, or a game value named "#NAME"; false when it is neither.
    /// </summary>
    public bool GetAsFloatOrGameValue(string rawText, bool includeVariance, out float floatVal) {
      // Out value starts at 0, which is what every false return leaves.
      floatVal = 0f;
      if (string.IsNullOrEmpty(rawText)) {
        return false;
      }
      // Surrounding whitespace is ignored before interpreting.
      string text = rawText.Trim();
      // A leading "#" makes the text a game value reference; anything else must be a number.
      if (text.StartsWith("#")) {
        // Special values are tried both with and without the "#".
        if (TryGetGameValueSpecial(text, out floatVal) || TryGetGameValueSpecial(text.Substring(1), out floatVal)) {
          return true;
        }
        float baseVal;
        // A reference to a missing game value is a failure, not a 0.
        if (!TryGetGameValue(text, out baseVal)) {
          return false;
        }
        // The value is re-read with variance as asked and with the warning off, since its presence
        // was just confirmed.
        floatVal = GetGameValue(text, includeVariance, false, 0f);
        return true;
      }
      // Parsed with invariant culture, so "1.5" reads the same whatever the system locale.
      return float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatVal);
    }

    /// <summary>
    /// As above, with the game values of the player owning the effect's executor when it has one.
    /// </summary>
    public bool GetAsFloatOrGameValue(string rawText, bool includeVariance, AEntity effectExecutor, out float floatVal) {
      // The owner of the executor supplies the game values, so another player's card resolves
      // "#NAME" with that player's numbers.
      APlayer valuePlayer = (effectExecutor != null) ? effectExecutor.GetPlayer() : null;
      // No executor, an executor without owner, or this player itself uses this player's values.
      if (valuePlayer == null || valuePlayer == this) {
        return GetAsFloatOrGameValue(rawText, includeVariance, out floatVal);
      }
      return valuePlayer.GetAsFloatOrGameValue(rawText, includeVariance, out floatVal);
    }

    /// <summary>
    /// Sets the base values of the game values in the wrapper (dev config overrides).
    /// </summary>
    public void OverrideGameDataValues(AGameValuesWrapper overrides) {
      // A null wrapper or entry list changes nothing.
      if (overrides == null || overrides.Entries == null) {
        return;
      }
      AGameData gameData = gameObject.GetComponent<AGameData>();
      foreach (AGameValueEntry entry in overrides.Entries) {
        gameData.SetBaseValue(GetGameValueInternalName(entry.Name, AGame.cGameValBase), entry.Base, true);
        // Variance and the integer flag are only written when set, so a 0 or false override leaves
        // any earlier value in place.
        if (entry.Variance != 0f) {
          gameData.SetBaseValue(GetGameValueInternalName(entry.Name, AGame.cGameValVariance), entry.Variance, true);
        }
        if (entry.IsInt) {
          gameData.SetBaseValueAsBool(GetGameValueInternalName(entry.Name, AGame.cGameValIsInt), true);
        }
      }
    }

    /// <summary>
    /// This turn's projected income of a resource ("ProjectedResource-&lt;key&gt;", with its buffs).
    /// </summary>
    public float GetProjectedResource(string resKey) {
      // Reads the projected entry, which includes its buffs.
      return GetComponent<AGameData>().GetFloatValue(string.Format("{0}-{1}", AGame.cProjectedResource, resKey));
    }

    /// <summary>
    /// Interest on a stored resource: the rate ("#INTEREST_INCOME_&lt;key&gt;") and the most it pays
    /// ("#INTEREST_CAP_&lt;key&gt;"); 0 when the game has none for it.
    /// </summary>
    public float GetInterestIncomeFactor(string resKey, out float maxAmount) {
      // The cap is read with no warning and 0 when missing.
      maxAmount = GetGameValue(cGameValueInterestCapRoot + resKey, false, false, 0f);
      return GetGameValue(cGameValueInterestIncomeRoot + resKey, false, false, 0f);
    }

    /// <summary>
    /// Example: start cap 100 and increase 50 give 100 in the first age and 200 in the third, since
    /// the zero-based age number multiplies the increase.
    /// </summary>
    public float GetCultureMeterMax() {
      // The culture meter starts at "#CULTURE_START_CAP" and grows by "#CULTURE_CAP_INCREASE" with each age after the first
      return GetGameValue(cGameValCultureStartCap, false, false, 0f) + GetGameValue(cGameValCultureCapIncrease, false, false, 0f) * (GetAgeNumber(true));
    }

    // ---- Identity and display ----

    public bool IsReal() {
      // The neutral player (camps, wildlife) is no nation: it is never counted among the players
      return PlayerType != APlayerType.PT_Neutral;
    }

    /// <summary>
    /// Delegates to the game's check of which player is visualized.
    /// </summary>
    public bool IsVisualized() {
      return AGame.Instance.IsVisualizedPlayer(PlayerNum);
    }

    /// <summary>
    /// True only when the player is flagged as a splinter and its recorded origin is the given
    /// player.
    /// </summary>
    public bool IsSplinterPlayer(int fromPlayerNum) {
      AGameData gd = GetComponent<AGameData>();
      // Both conditions must hold; an origin match without the splinter flag is false.
      return gd.GetFloatValueAsBool(cIsSplinterPlayer) && gd.GetFloatValueAsInt(cSplinterPlayerOrigin) == fromPlayerNum;
    }

    /// <summary>
    /// Humans with a non-empty name show it; all others show the nation name.
    /// </summary>
    public string GetDisplayName() {
      if (PlayerType == APlayerType.PT_Human && !string.IsNullOrEmpty(PlayerName)) {
        return PlayerName;
      }
      return GetNationName(true);
    }

    /// <summary>
    /// The flag sprite is fetched once from the setup state and cached.
    /// </summary>
    public Sprite GetFlagSprite() {
      if (FlagSpriteCache == null && SetupState != null) {
        FlagSpriteCache = SetupState.GetFlagSprite();
      }
      return FlagSpriteCache;
    }

    /// <summary>
    /// Colours are looked up by the player's position in the game's player list, not by PlayerNum.
    /// </summary>
    public Color GetPlayerColor(bool secondary) {
      int playerIndex = AGame.Instance.Players.IndexOf(this);
      return secondary ? AGame.Instance.GetPlayerSecondaryColor(playerIndex) : AGame.Instance.GetPlayerColor(playerIndex);
    }

    public string GetTagExpansionText(string tag, TagExpansionFormatType format, out int resultsCount) {
      // The names of this player's entities with the tag: a comma list, or one per tabbed line
      string useTag = AGame.SanitizeTag(tag);
      List<AEntity> found = new List<AEntity>();
      // Only this player's entities that are not removed and carry the sanitized tag are listed.
      AGame.Instance.EntityRegistry.GetEntitiesByType(found, null, false, PlayerNum, e => !e.IsRemoved && e.HasTag(useTag));
      resultsCount = found.Count;
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      // Names are listed in the registry's order.
      for (int i = 0; i < found.Count; ++i) {
        string name = found[i].GetDisplayName();
        // Tabbed format starts every name, the first included, on a new tabbed line.
        if (format == TagExpansionFormatType.TEFT_TabbedSeparate) {
          sb.Append("\n\t").Append(name);
        }
        else {
          // Comma format puts ", " between names, e.g. "Alpha, Beta"; one name has no separator.
          if (i > 0) {
            sb.Append(", ");
          }
          sb.Append(name);
        }
      }
      return sb.ToString();
    }

    public void UpdatePhase(int turnCount, GamePhase currPhase) {
      // Every player hears every phase; only the player whose turn it is acts on it
      if (AGame.Instance.CurrPlayer != this) {
        // Every other player's call returns here.
        return;
      }

      // Turn start order: buffs expire, elimination, the turn limit, the peace record, city turns,
      // domain unlocks, income, religion, research, faction bonuses.
      if (currPhase == GamePhase.cPhaseTurnStart) {
        // Buffs on the nation whose time has run out end
        GetComponent<AGameData>().UpdateBuffs();
        // Checked before the cities act, so a player left with nothing is marked out at the start
        // of its turn.
        DetermineElimination();
        // Only player 1's turn checks the turn limit, so it runs once per round.
        if (PlayerNum == 1) {
          AGame.Instance.CheckTurnLimit();
        }
        // A turn at peace moves the last-peace record forward.
        if (!IsAtWar()) {
          SetLastTurnAtPeace();
        }
        // Cities collect and build, then the knowledge goes into research
        foreach (ACity city in GetAllCities()) {
          // Cities run their turn before any nation income is paid.
          city.DoTurnMechanics();
        }
        // A domain its experience has reached opens its lens
        CheckDomainUnlocks();
        // The nation's own income: the interest on its stored coin
        AResourceManifest interest = new AResourceManifest();
        // Interest is computed into a manifest and then added to stored values.
        GetInterestIncomeInternal(interest, cResCoin);
        // Each entry in the manifest is added to the player's stored resource with the same ID.
        foreach (AResourceEntry entry in interest.Contents) {
          GetComponent<AGameData>().AdjustBaseValue(entry.ID, entry.Count, true);
        }
        // and the social fabric's income
        UpdateIncomeBuffs(true);
        // Units deployed into other nations' cities pay their income
        UpdateDeployedUnitIncomeProjections(true);
        // Income is paid before research, so knowledge gained earlier in this phase can be spent
        // on research this turn.
        PulseReligionSources();
        // Spends stored knowledge on the current tech.
        UpdateResearch();
        // Faction rewards come last, after all income.
        DoFactionBonuses();
      }
      else if (currPhase == GamePhase.cPhasePlayerAction) {
        // Eliminated players take no action phase.
        if (IsEliminated) {
          return;
        }
        // The turn start's own changes (its cards' effects captured what they changed) can't be
        // taken back: the first command of the turn is undone to the values the turn began with
        AUndoManager.ClearForAllPlayers();
        // A human's cities with an enemy beside them can attack it
        if (PlayerType == APlayerType.PT_Human) {
          GenerateCityAttackAlerts();
        }
        // Alerts raised for this player while others played come up now
        AAlertManager.Instance.HandlePendingAlerts(PlayerNum);
        // and a national spirit or government not picked yet is asked for again
        if (PlayerType == APlayerType.PT_Human) {
          GenerateDomainSpecializationAlerts();
        }

        // Players that don't choose themselves answer messages with the default choice
        if (PlayerType == APlayerType.PT_Neutral || (PlayerType == APlayerType.PT_Human && AutoEndTurn)) {
          AutoRespondToPlayerMessages();
        }
        // AI and neutral players, and humans with automatic turns, have their AI component begin
        // the turn.
        if (IsAITurnDriven()) {
          if (PlayerType == APlayerType.PT_Neutral) {
            GetComponent<ANeutralAI>().BeginTurn();
          }
          else {
            GetComponent<APlayerAI>().BeginTurn();
          }
        }
      }
      else if (currPhase == GamePhase.cPhaseEnd) {
        // The hand-over (the end phase runs under the player whose turn comes next): the last
        // turn's actions can no longer be taken back, and the alerts still up go (persistent
        // ones wait for their player's next turn)
        AUndoManager.ClearForAllPlayers();
        // Non-persistent alerts are cleared at the end phase.
        AAlertManager.Instance.ClearAllAlerts(true, false);
      }
    }

    /// <summary>
    /// Only the current player during its action phase shows pending alerts each frame.
    /// </summary>
    public void ActivePlayerUpdate() {
      // Per frame, for the player on screen: alerts that came up while watching this player's
      // turn are shown right away
      if (AGame.Instance.CurrPlayer == this && AGame.Instance.CurrentPhase == GamePhase.cPhasePlayerAction) {
        AAlertManager.Instance.HandlePendingAlerts(PlayerNum);
      }
    }

    /// <summary>
    /// Clears values that only last one turn.
    /// </summary>
    public void ResetTurnTemps() {
      // Values that only hold for one turn
      GetComponent<AGameData>().SetBaseValueAsBool(cHasSentPlayerAction, false);
      ResetTradeCache();
      ResetWorldMarketGoodsCache();
      // Resets the on-screen centre check time.
      CenterCheckReferenceTime = 0f;
    }

    /// <summary>
    /// Marks a real player eliminated once it has no city and no unit that can found one, logs it,
    /// alerts the other live humans and lets the game check for game over.
    /// </summary>
    public void DetermineElimination() {
      // Already-eliminated and neutral players are never re-evaluated.
      if (IsEliminated || !IsReal()) {
        return;
      }
      // A nation is out once it holds no city and has no unit left to found one
      if (GetCityCount(true) > 0 || HasCityFounder()) {
        return;
      }

      // The flag is set before the notifications, so code reacting to them sees the player as
      // eliminated.
      IsEliminated = true;
      ALogger.Log(LogType.LT_StatusLog, string.Format("Player {0} has been eliminated on turn {1}", PlayerNum, AGame.Instance.TurnCount));
      AGame.Instance.GameResultLog.AddEntry(ResultLogEntryType.RLE_PlayerElim, PlayerNum, -1, AGame.Instance.TurnCount.ToString(), "", "");
      // Every other real, live human player receives an alert naming the eliminated player.
      foreach (APlayer other in AGame.Instance.Players) {
        if (other != this && other.IsReal() && !other.IsEliminated && other.PlayerType == APlayerType.PT_Human) {
          AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_PlayerEliminated, other.PlayerNum).SourcePlayerNum = PlayerNum;
        }
      }
      // The game is told of the elimination before it checks game-over conditions.
      AGame.Instance.OnPlayerEliminated(this);
      // Runs last, after all elimination state is recorded.
      AGame.Instance.CheckGameOverConditions();
    }

    // A unit of the nation with an action that spawns a city centre
    protected bool HasCityFounder() {
      // Looks at every entity the player owns.
      foreach (AEntity ent in Entities) {
        // Only characters can be founders; other entities are skipped.
        AEntityInfo info = (ent is AEntityCharacter) ? ent.GetEntityInfo() : null;
        if (info == null) {
          continue;
        }
        foreach (string cardID in info.ActionCards) {
          ACard card = ADeckManager.Instance.FindCardAuto(cardID, DeckZone.DZ_Definition);
          // A card counts when any effect of any choice spawns an entity and its payload text
          // contains the city-centre tag.
          if (card != null && card.Choices.Exists(c => c.Effects.Exists(e => e.EffectType == CardEffectType.CE_SpawnEntity && e.Payload != null && e.Payload.Contains(AEntity.cTagCityCenter)))) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Captures undo state for this player when an undo manager exists for it.
    /// </summary>
    public void CaptureUndo() {
      AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(this);
      // No manager means nothing is captured.
      if (undoMan != null) {
        undoMan.CaptureUndoStateGameData(this);
      }
    }

    // ---- Diplomacy ----

    public static bool CompareRelationships(DiplomaticRelationship a, DiplomaticRelationship b, EffectOperator op) {
      // Relationships are compared as their integer values, so the operator's ordering follows the
      // enum's order.
      return ACardOperatorInfo.CheckOperator((int)a, (int)b, op);
    }

    /// <summary>
    /// Key format "&lt;root&gt;-&lt;from&gt;-&lt;to&gt;".
    /// </summary>
    public string GetRelationshipValueKey(int fromPlayerNum, int toPlayerNum) {
      return string.Format("{0}-{1}-{2}", cPlayerRelationship, fromPlayerNum, toPlayerNum);
    }

    /// <summary>
    /// Reads how this player regards the other, clamped to the relationship range; an optional
    /// tooltip line gets the other player's name and value.
    /// </summary>
    public float GetRelationshipValue(int otherPlayerNum, System.Text.StringBuilder tooltip = null) {
      // How this player regards the other: kept on this player's data under (other, this)
      float val = GetComponent<AGameData>().GetFloatValue(GetRelationshipValueKey(otherPlayerNum, PlayerNum));
      // Stored values outside the range are clamped on read, so callers always see an in-range
      // value.
      val = Mathf.Clamp(val, cRelationshipMin, cRelationshipMax);
      if (tooltip != null) {
        // A missing player shows an empty name.
        tooltip.AppendLine(string.Format("{0}: {1:0}", AGame.Instance.GetPlayer(otherPlayerNum)?.GetDisplayName(), val));
      }
      return val;
    }

    /// <summary>
    /// Self is its own relationship; a missing or neutral player, or this player being neutral,
    /// reads as war; otherwise the stored integer is cast to the enum.
    /// </summary>
    public DiplomaticRelationship GetDiplomaticRelationship(int otherPlayerNum) {
      if (otherPlayerNum == PlayerNum) {
        return DiplomaticRelationship.DR_Self;
      }
      // The neutral check applies to both sides.
      APlayer other = AGame.Instance.GetPlayer(otherPlayerNum);
      // The neutral side is always hostile
      if (other == null || !other.IsReal() || !IsReal()) {
        return DiplomaticRelationship.DR_War;
      }
      // An unset key reads as 0, which casts to the enum's zero value.
      return (DiplomaticRelationship)GetComponent<AGameData>().GetFloatValueAsInt(cDiplomaticRelationship + "-" + otherPlayerNum);
    }

    /// <summary>
    /// Sets the relationship on both sides, updates the per-kind counters, records the peace turn
    /// on any change into or out of war, logs it, and optionally notifies both sides.
    /// </summary>
    public void SetDiplomaticRelationship(int otherPlayerNum, DiplomaticRelationship relationship, bool notify, bool fromTreaty = false) {
      APlayer other = AGame.Instance.GetPlayer(otherPlayerNum);
      // Unknown players and this player itself are ignored.
      if (other == null || other == this) {
        return;
      }
      // Reads the previous value from this player's side.
      DiplomaticRelationship prev = GetDiplomaticRelationship(otherPlayerNum);
      // Unchanged relationships do nothing, so the counters are not adjusted twice.
      if (prev == relationship) {
        return;
      }
      // Both sides keep the same relationship, and a count per kind of relationship (DR_None,
      // where every pair starts, is not counted)
      foreach (APlayer side in new APlayer[] { this, other }) {
        // Each side stores the relationship under the other side's number.
        int sideOther = (side == this) ? otherPlayerNum : PlayerNum;
        AGameData gd = side.GetComponent<AGameData>();
        // Example: peace to war decrements the Peace count and increments the War count on both
        // players.
        if (prev != DiplomaticRelationship.DR_None) {
          gd.AdjustBaseValue(cDiplomaticRelationshipCountRoot + prev, -1.0f, true);
        }
        if (relationship != DiplomaticRelationship.DR_None) {
          gd.AdjustBaseValue(cDiplomaticRelationshipCountRoot + relationship, 1.0f, true);
        }
        // Stored as a float of the enum's integer value, which GetDiplomaticRelationship casts
        // back.
        gd.SetBaseValue(cDiplomaticRelationship + "-" + sideOther, (float)(int)relationship);
        // Starting or ending a war records the current turn as the last one at peace for both
        // sides.
        if (prev == DiplomaticRelationship.DR_War || relationship == DiplomaticRelationship.DR_War) {
          side.SetLastTurnAtPeace();
        }
      }
      // The result log records the new and previous relationships and whether a treaty caused the
      // change.
      AGame.Instance.GameResultLog.AddEntry(ResultLogEntryType.RLE_Diplomacy, PlayerNum, otherPlayerNum, relationship.ToString(), prev.ToString(), fromTreaty ? "Treaty" : "");

      // With notify off the change is silent for both sides.
      if (notify) {
        foreach (APlayer side in new APlayer[] { this, other }) {
          int sideOther = (side == this) ? otherPlayerNum : PlayerNum;
          // AI players are told directly; humans get a pending alert; neutral players get nothing.
          if (side.PlayerType == APlayerType.PT_AI) {
            side.GetComponent<APlayerAI>().OnDiplomaticRelationshipChanged(sideOther, relationship);
          }
          else if (side.PlayerType == APlayerType.PT_Human) {
            AGameAlert alert = AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_OtherPlayerDiploChange, side.PlayerNum);
            alert.SourcePlayerNum = sideOther;
            alert.TargetParam = (int)relationship;
          }
        }
      }
    }

    /// <summary>
    /// Whether an entity's owner stands to this player as the query asks (and as the second
    /// query, unless it is the default). Enemies are the players at war with this one and the
    /// neutral side.
    /// </summary>
    public bool CheckRelationships(AEntity ent, PlayerRelationshipQuery query, PlayerRelationshipQuery query2) {
      // A null entity never matches.
      if (ent == null) {
        return false;
      }
      if (!MatchRelationshipQuery(ent.PlayerNum, query)) {
        return false;
      }
      // The second query only narrows the first; the default value imposes nothing.
      return query2 == PlayerRelationshipQuery.PRQ_Default || MatchRelationshipQuery(ent.PlayerNum, query2);
    }

    /// <summary>
    /// Evaluates one query for another player: self, neutral, at war, not at war, or any. Example:
    /// a neutral owner matches Enemy but not EnemyPlayer, since only real players can be at war.
    /// </summary>
    public bool MatchRelationshipQuery(int otherPlayerNum, PlayerRelationshipQuery query) {
      APlayer other = AGame.Instance.GetPlayer(otherPlayerNum);
      bool isSelf = otherPlayerNum == PlayerNum;
      bool otherReal = other != null && other.IsReal();
      // War requires a real other player; neutral is handled separately.
      bool atWar = !isSelf && otherReal && GetDiplomaticRelationship(otherPlayerNum) == DiplomaticRelationship.DR_War;
      // Unlisted query values return false.
      switch (query) {
        case PlayerRelationshipQuery.PRQ_Default:
        case PlayerRelationshipQuery.PRQ_AnyPlayer:
          return true;
        case PlayerRelationshipQuery.PRQ_AnyOtherPlayer:
        case PlayerRelationshipQuery.PRQ_NotMatch:
          return !isSelf;
        case PlayerRelationshipQuery.PRQ_Match:
          return isSelf;
        case PlayerRelationshipQuery.PRQ_Neutral:
          return !isSelf && !otherReal;
        case PlayerRelationshipQuery.PRQ_Enemy:
          // Enemies are neutral players or real players at war.
          return !isSelf && (!otherReal || atWar);
        case PlayerRelationshipQuery.PRQ_EnemyPlayer:
          // Only real players at war match.
          return atWar;
        case PlayerRelationshipQuery.PRQ_NotEnemy:
          // Not enemy covers self and real players not at war.
          return isSelf || (otherReal && !atWar);
      }
      return false;
    }

    /// <summary>
    /// Returns whether the other player was met, and the meeting turn, or -1 when never met.
    /// </summary>
    public bool HasDiscoveredPlayer(int otherPlayerNum, out int metTurn) {
      // Stored as the turn of the meeting plus one, so 0 means never met
      int stored = GetComponent<AGameData>().GetFloatValueAsInt(cPlayerDiscoveredRoot + otherPlayerNum);
      // Example: a player met on turn 0 is stored as 1 and reads back as turn 0.
      metTurn = stored - 1;
      return stored > 0;
    }

    /// <summary>
    /// Marks a player as met on the current turn or as not met; an existing meeting keeps its
    /// original turn.
    /// </summary>
    public void SetDiscoveredPlayer(int otherPlayerNum, bool discovered) {
      AGameData gd = GetComponent<AGameData>();
      int metTurn;
      // Re-discovery does not overwrite the first meeting turn.
      if (discovered && HasDiscoveredPlayer(otherPlayerNum, out metTurn)) {
        return;
      }
      // Discovery stores the turn plus one; undiscovery writes 0.
      gd.SetBaseValue(cPlayerDiscoveredRoot + otherPlayerNum, discovered ? AGame.Instance.TurnCount + 1 : 0);
    }

    public bool HasEmbassy(int otherPlayerNum) {
      return GetComponent<AGameData>().GetFloatValueAsBool(cHasEmbassy + "-" + otherPlayerNum);
    }

    /// <summary>
    /// True when at war with any real player still in play.
    /// </summary>
    public bool IsAtWar() {
      foreach (APlayer other in AGame.Instance.Players) {
        if (other == this || !other.IsReal() || other.IsEliminated) {
          continue;
        }
        if (GetDiplomaticRelationship(other.PlayerNum) == DiplomaticRelationship.DR_War) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Records the current turn as the last one at peace.
    /// </summary>
    public void SetLastTurnAtPeace() {
      GetComponent<AGameData>().SetBaseValue(cLastTurnAtPeace, AGame.Instance.TurnCount);
    }

    /// <summary>
    /// Unrest each region of this player gains a turn from its wars: the war weariness set on the
    /// player ("WarUnrestPerWar", 0 by default) for each player it is at war with.
    /// </summary>
    public float GetTotalWarUnrest() {
      // Reads the per-war amount set on the player.
      float perWar = GetComponent<AGameData>().GetFloatValue(cWarUnrestPerWar);
      // With no per-war amount, war counting is skipped.
      if (perWar == 0f) {
        return 0f;
      }
      int wars = 0;
      foreach (APlayer other in AGame.Instance.Players) {
        if (other != this && other.IsReal() && !other.IsEliminated && GetDiplomaticRelationship(other.PlayerNum) == DiplomaticRelationship.DR_War) {
          wars++;
        }
      }
      // Example: 2 wars at 1.5 each gives 3.
      return wars * perWar;
    }

    public static string cWarUnrestPerWar = "WarUnrestPerWar";

    // ---- Messages ----

    public APlayerMessage GetPlayerMessage(int messageID) {
      // Unknown IDs return null.
      APlayerMessage msg;
      PlayerMessages.TryGetValue(messageID, out msg);
      return msg;
    }

    public void SetActivePlayerMessage(int messageID) {
      ActivePlayerMessageID = messageID;
    }

    public void ClearActivePlayerMessage() {
      ActivePlayerMessageID = -1;
    }

    // Messages received, by ID; the one being read
    public Dictionary<int, APlayerMessage> PlayerMessages = new Dictionary<int, APlayerMessage>();
    /// <summary>
    /// Next ID to hand out; IDs only increase and are never reused.
    /// </summary>
    public int NextPlayerMessageID = 0;
    /// <summary>
    /// -1 means no message is open.
    /// </summary>
    public int ActivePlayerMessageID = -1;
    // Game data key root of the turn another player was met ("PlayerDiscovered-<num>")
    public static string cPlayerDiscoveredRoot = "PlayerDiscovered-";

    /// <summary>
    /// Keeps a message sent to this player and brings it to the player: an alert for a human (a
    /// choice must be answered before the turn ends), the AI's pending choices for an AI.
    /// </summary>
    public int ReceivePlayerMessage(APlayerMessage msg, bool isResponse) {
      // Takes the current ID and advances the counter.
      int messageID = NextPlayerMessageID++;
      PlayerMessages[messageID] = msg;
      AGame.Instance.GameResultLog.AddEntry(ResultLogEntryType.RLE_DiplomacyMessage, msg.FromPlayer, PlayerNum, msg.MessageType.ToString(), isResponse ? "Response" : "", "");

      // AI players handle the message at once; humans get an alert; neutral players only store it.
      if (PlayerType == APlayerType.PT_AI) {
        GetComponent<APlayerAI>().HandlePlayerMessage(messageID, msg);
      }
      else if (PlayerType == APlayerType.PT_Human) {
        // Choice messages are required alerts, others normal.
        AGameAlertSeverity sev = (msg.MessageType == PlayerMessageType.PMT_Choice) ? AGameAlertSeverity.GAS_Required : AGameAlertSeverity.GAS_Normal;
        AGameAlert alert = AAlertManager.Instance.AddPendingGameAlert(sev, AGameAlertType.GAT_PlayerMessage, PlayerNum);
        alert.TargetParam = messageID;
        alert.SourcePlayerNum = msg.FromPlayer;
      }
      return messageID;
    }

    /// <summary>
    /// Clears the current tech without touching stored progress.
    /// </summary>
    public void ClearCurrentTech() {
      CurrentTech = null;
    }

    /// <summary>
    /// Whether the AI plays this player's turn: AI and neutral players, and humans whose turns
    /// are set to be played automatically.
    /// </summary>
    public bool IsAITurnDriven() {
      // True for every non-human type, and for humans with automatic turns.
      return PlayerType != APlayerType.PT_Human || AutoEndTurn;
    }

    // ---- Techs and ages ----

    /// <summary>
    /// The base tech of the age this player is in ("TECHAGE2-BASE"); empty before the first age.
    /// </summary>
    public string GetAge() {
      // Empty before the first age is reached.
      return GetComponent<AGameData>().GetStringValue(cCurrentAge);
    }

    /// <summary>
    /// Returns the age as a 1-based number, or 0-based when asked; no age counts as the first.
    /// </summary>
    public int GetAgeNumber(bool zeroBased = false) {
      string age = GetAge();
      if (string.IsNullOrEmpty(age)) {
        // No age yet is treated as the first age.
        return zeroBased ? 0 : 1;
      }
      ACard ageCard = ADeckManager.Instance.FindCardAuto(age);
      // The AgeTech tag holds the 1-based age number
      int ageNum = (ageCard != null) ? ATechManager.Instance.GetAgeForBaseTech(ageCard) : 1;
      // Numbers below 1 are raised to 1, so the zero-based result is never negative.
      if (ageNum < 1) {
        ageNum = 1;
      }
      // Example: the third age returns 3, or 2 zero-based.
      return zeroBased ? ageNum - 1 : ageNum;
    }

    /// <summary>
    /// The advance into the (0-based) age ageNumber this player has researched or is researching.
    /// </summary>
    public ACard GetSelectedAgeAdvance(int ageNumber) {
      // A stored selection for the age wins over the current research.
      string selected = GetComponent<AGameData>().GetStringValue(cSelectedAgeAdvance + "-" + ageNumber);
      if (!string.IsNullOrEmpty(selected)) {
        return ADeckManager.Instance.FindCardAuto(selected);
      }
      // Advance ages are 1-based and the argument 0-based, so the current tech matches when its
      // age minus one equals ageNumber.
      if (CurrentTech != null && ATechManager.Instance.IsAgeAdvanceTech(CurrentTech) &&
        ATechManager.Instance.GetAgeForAdvanceTech(CurrentTech) - 1 == ageNumber) {
        return CurrentTech;
      }
      return null;
    }

    /// <summary>
    /// A null tech counts as not researched.
    /// </summary>
    public bool HasResearched(ACard tech) {
      return tech != null && HasResearched(tech.ID);
    }

    /// <summary>
    /// Reads the completion flag under "&lt;completion root&gt;-&lt;tech ID&gt;".
    /// </summary>
    public bool HasResearched(string techID) {
      return GetComponent<AGameData>().GetFloatValueAsBool(GetTechCompletionKey(techID));
    }

    /// <summary>
    /// Same check as HasResearched.
    /// </summary>
    public bool HasCompletedTech(ACard tech) {
      return HasResearched(tech);
    }

    /// <summary>
    /// Completes a tech: it is marked done, its card is played for this player (its unlocks), a
    /// base tech moves the player into its age, and the research moves on from it.
    /// </summary>
    public void SetResearched(string techID) {
      // Unknown tech IDs log a warning and change nothing.
      ACard tech = ADeckManager.Instance.FindCardAuto(techID);
      if (tech == null) {
        ALogger.LogWarningFormat("SetResearched: no tech {0} for player {1}", techID, PlayerNum);
        return;
      }
      AGameData gd = GetComponent<AGameData>();
      // Repeatable techs may be completed again; others return when already done.
      bool repeatable = tech.CardTags.HasTag(cCardTagTechRepeatable);
      if (HasResearched(techID) && !repeatable) {
        return;
      }
      // Completion is set and progress reset to 0, so a repeatable tech starts again from nothing.
      gd.SetBaseValue(GetTechCompletionKey(techID), 1f);
      gd.SetBaseValue(GetTechProgressKey(techID), 0f);
      // Finishing the current tech clears the current tech.
      if (CurrentTech != null && CurrentTech.ID == techID) {
        CurrentTech = null;
      }

      // Age advances record which advance the player chose for that age.
      if (ATechManager.Instance.IsAgeAdvanceTech(tech)) {
        // Advance ages are 1-based; the stored key uses the zero-based number.
        int targetAge = ATechManager.Instance.GetAgeForAdvanceTech(tech) - 1;
        gd.SetBaseValue(cSelectedAgeAdvance + "-" + targetAge, techID);
      }

      // The tech's effects (unlocks, game data) are its card played for this player
      tech.Play(null, gameObject, this);

      // A base tech may move the player into its age.
      if (tech.CardTags.HasTag(cCardTagAgeBaseTech)) {
        // Only a newer age replaces the current one; an older or equal base tech leaves the age
        // alone.
        int newAge = ATechManager.Instance.GetAgeForBaseTech(tech);
        string oldAge = GetAge();
        ACard oldAgeCard = string.IsNullOrEmpty(oldAge) ? null : ADeckManager.Instance.FindCardAuto(oldAge);
        // No previous age, or a previous age with a lower number, lets the change go ahead.
        if (oldAgeCard == null || ATechManager.Instance.GetAgeForBaseTech(oldAgeCard) < newAge) {
          gd.SetBaseValue(cCurrentAge, techID);
          // Read before AddChosenAge records this age, so it is true only when no player had
          // chosen it before.
          bool leads = !AGame.Instance.ChosenAges.Contains(techID);
          ATechManager.Instance.AddChosenAge(techID);
          AAchievementManager.Instance.OnTimelineAgeFirstSet(this, techID);
          // Only humans moving out of an earlier age get their own age alert; the first age raises
          // none.
          if (IsReal() && oldAgeCard != null && PlayerType == APlayerType.PT_Human) {
            AGameAlert ageAlert = AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_LeadingAge, PlayerNum);
            ageAlert.TargetParam = newAge;
          }
          // The first nation into an age is announced to the other humans (the leading-age dialog)
          if (IsReal() && oldAgeCard != null && leads) {
            // When this player is first into the age, every other human player is told.
            foreach (APlayer other in GetAllOtherPlayers()) {
              if (other.PlayerType == APlayerType.PT_Human) {
                AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_LeadingAge, other.PlayerNum).SourcePlayerNum = PlayerNum;
              }
            }
          }
          // The age a national spirit is due in (2, 4, ...), and a government of the age, are offered
          if (PlayerType == APlayerType.PT_Human) {
            GenerateDomainSpecializationAlerts();
          }
        }
      }
      else if (PlayerType == APlayerType.PT_Human && tech.CardTags.HasTag(cCardTagShowTechNotification)) {
        // Other techs show a notification only for humans and only when tagged to.
        AGameAlert techAlert = AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_TechNotify, PlayerNum);
        techAlert.TargetParam = tech.InstanceID;
      }
    }

    /// <summary>
    /// Lists tech IDs whose completion flag is set above 0.
    /// </summary>
    public List<string> GetAllCompletedTechs() {
      List<string> techs = new List<string>();
      // The prefix is stripped from each key to leave the tech ID.
      string prefix = cTechCompletion + "-";
      foreach (AGameDataEntry entry in GetComponent<AGameData>().FindAllWithPrefix(prefix)) {
        // Entries set to 0 are not counted as completed.
        if (entry.Value > 0f) {
          techs.Add(entry.Key.Substring(prefix.Length));
        }
      }
      return techs;
    }

    /// <summary>
    /// Research progress of a tech as a fraction of its cost (1 when done); with income, this
    /// turn's projected knowledge counts as spent on it if it is the current tech.
    /// </summary>
    public float GetTechProgress(ACard tech, bool includeIncome) {
      // Null techs report 0 progress.
      if (tech == null) {
        return 0f;
      }
      // Completed techs report 1 regardless of stored points.
      if (HasCompletedTech(tech)) {
        return 1f;
      }
      float cost = ATechManager.Instance.GetCostForTech(tech, this, null);
      float points = GetTechPointsForTech(tech);
      // Projected knowledge only counts toward the current tech.
      if (includeIncome && CurrentTech != null && CurrentTech.ID == tech.ID) {
        points += GetProjectedResource(cResKnowledge);
      }
      // A zero cost reports full progress; otherwise the fraction is clamped to 0..1.
      return (cost > 0f) ? Mathf.Clamp01(points / cost) : 1f;
    }

    /// <summary>
    /// As above, with the turns left at the projected knowledge rate (-1 when nothing comes in).
    /// </summary>
    public float GetTechProgress(ACard tech, out int turnCount, out float techRate, out float techCost) {
      // Cost is 0 for a null tech, and the rate is read before any early return so both outs are
      // always set.
      techCost = (tech != null) ? ATechManager.Instance.GetCostForTech(tech, this, null) : 0f;
      techRate = GetProjectedResource(cResKnowledge);
      float points = GetTechPointsForTech(tech);
      // Null or completed techs report 0 turns and full progress.
      if (tech == null || HasCompletedTech(tech)) {
        turnCount = 0;
        return 1f;
      }
      // Points still needed.
      float remaining = techCost - points;
      // Example: cost 100, points 40, rate 25 gives 60/25 = 2.4, rounded up to 3 turns; at least
      // 1, and -1 with no income.
      turnCount = (techRate > 0f) ? Mathf.Max(1, Mathf.CeilToInt(remaining / techRate)) : -1;
      return (techCost > 0f) ? Mathf.Clamp01(points / techCost) : 1f;
    }

    /// <summary>
    /// Stored points of a tech; 0 for null.
    /// </summary>
    public float GetTechPointsForTech(ACard tech) {
      if (tech == null) {
        return 0f;
      }
      return GetComponent<AGameData>().GetFloatValue(GetTechProgressKey(tech.ID));
    }

    /// <summary>
    /// Picks the tech the knowledge goes into. Refused (false, with the reason) when it is done,
    /// its prerequisites are missing or it lies in an age not open to this player.
    /// </summary>
    public bool SetCurrentTech(ACard tech, out string failureText) {
      // Failure text stays empty on success.
      failureText = "";
      if (tech == null) {
        failureText = AStringTable.Instance.GetString("UI-Research-InvalidTech");
        return false;
      }
      // A completed tech is refused unless it is repeatable.
      if (HasCompletedTech(tech) && !tech.CardTags.HasTag(cCardTagTechRepeatable)) {
        failureText = AStringTable.Instance.GetString("UI-Research-AlreadyResearched");
        return false;
      }
      // Prerequisites are checked through the tech manager.
      if (!ATechManager.Instance.CheckTechRequirement(tech, this)) {
        failureText = AStringTable.Instance.GetString("UI-Research-MissingPrerequisite");
        return false;
      }
      // Stored points are kept, so switching back later resumes progress.
      CurrentTech = tech;
      return true;
    }

    /// <summary>
    /// Turn start: the stored knowledge goes into the current tech; the tech completes once its
    /// points reach its cost, and what is left over stays stored. An age advance locked since it
    /// was picked (another advance of its tier chosen) is dropped, to be picked again.
    /// </summary>
    public void UpdateResearch() {
      // A current tech that no longer validates is dropped before any knowledge is spent.
      if (CurrentTech != null && !ATechManager.Instance.ValidateTech(CurrentTech, out bool _)) {
        CurrentTech = null;
      }
      // With no current tech humans get an alert and no knowledge is spent.
      if (CurrentTech == null) {
        if (PlayerType == APlayerType.PT_Human && IsReal()) {
          AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_NoTechSelected, PlayerNum);
        }
        return;
      }
      AGameData gd = GetComponent<AGameData>();
      // Knowledge is spent from the stored resource, not from projected income.
      float stored = gd.GetFloatValue(cResKnowledge);
      // Nothing to spend at zero or below.
      if (stored <= 0f) {
        return;
      }
      ACard tech = CurrentTech;
      // The extra argument asks for the cost with its turn-time adjustments.
      float cost = ATechManager.Instance.GetCostForTech(tech, this, null, true);
      float points = GetTechPointsForTech(tech);
      // Spends only what the tech still needs, never more than stored. Example: stored 30, cost
      // 100, points 80 spends 20 and leaves 10 stored.
      float spend = Mathf.Min(stored, Mathf.Max(0f, cost - points));
      gd.AdjustBaseValue(cResKnowledge, -spend, true);
      gd.SetBaseValue(GetTechProgressKey(tech.ID), points + spend);
      // Reaching the cost completes the tech at once.
      if (points + spend >= cost) {
        SetResearched(tech.ID);
      }
    }

    /// <summary>
    /// Key "&lt;completion root&gt;-&lt;tech ID&gt;", shared by HasResearched and SetResearched.
    /// </summary>
    public static string GetTechCompletionKey(string techID) {
      return cTechCompletion + "-" + techID;
    }

    /// <summary>
    /// Key "&lt;progress root&gt;-&lt;tech ID&gt;".
    /// </summary>
    public static string GetTechProgressKey(string techID) {
      return cTechProgress + "-" + techID;
    }

    /// <summary>
    /// Whether an entity type (or other unlock) is open to this player: unlocked outright or made
    /// available by game data ("Available&lt;ID&gt;", set by techs).
    /// </summary>
    public bool CheckUnlock(string unlockKey) {
      // An empty key counts as unlocked.
      if (string.IsNullOrEmpty(unlockKey)) {
        return true;
      }
      if (Unlocks.Contains(unlockKey)) {
        return true;
      }
      // Falls back to the availability flag stored under the available prefix plus the key.
      return GetComponent<AGameData>().GetFloatValueAsBool(AGame.cGameDataAvailablePrefix + unlockKey);
    }

    /// <summary>
    /// Adds each key once, so Unlocks never holds duplicates.
    /// </summary>
    public void UnlockEntity(string entityTypeID) {
      if (!Unlocks.Contains(entityTypeID)) {
        Unlocks.Add(entityTypeID);
      }
    }

    // Player data "TileTypeRevealed-<type>": the player sees tiles of that hidden type
    public static string cTileTypeRevealedRoot = "TileTypeRevealed-";

    /// <summary>
    /// A tile type is hidden only when its info carries the hidden tag and the player has no reveal
    /// flag for it.
    /// </summary>
    public bool IsTileTypeHidden(string tileTypeID) {
      // A tile type tagged HiddenUntilRevealed stays hidden until something reveals it to the player
      AEntityInfo info = AEntityInfoManager.Instance.Get(tileTypeID);
      // Unknown types and untagged types are never hidden.
      if (info == null || !info.HasTag(AEntityTile.cTagHiddenUntilRevealed)) {
        return false;
      }
      return !GetComponent<AGameData>().GetFloatValueAsBool(cTileTypeRevealedRoot + tileTypeID);
    }

    /// <summary>
    /// Returns the cards of the chosen startup bonuses in setup order, skipping empty names and the
    /// random setting.
    /// </summary>
    public List<ACard> GetStartupBonusCards() {
      // The cards of the startup bonuses chosen for this player (the random choice is resolved before
      // the launch; an unknown name is skipped with a warning).
      List<ACard> cards = new List<ACard>();
      if (SetupState == null || SetupState.StartupBonuses == null) {
        return cards;
      }
      foreach (string bonusName in SetupState.StartupBonuses) {
        // Empty names and the random placeholder are skipped.
        if (string.IsNullOrEmpty(bonusName) || APlayerConfigManager.Instance.IsTheRandomSetting(bonusName)) {
          continue;
        }
        ACard card = ADeckManager.Instance.FindCardAuto(bonusName);
        if (card == null) {
          ALogger.LogWarning("Player " + PlayerNum + ": no startup bonus card " + bonusName);
          continue;
        }
        cards.Add(card);
      }
      return cards;
    }

    // For each sim deck (the chaos and innovation decks, named after their resource without the
    // "Res" prefix) the number of its cards whose prerequisites the player meets now, kept as
    // "SimDeckValue-<resource>"; entity counts change it, as prerequisites count buildings.
    public static string cSimDeckValueRoot = "SimDeckValue-";

    /// <summary>
    /// Recounts, for each sim deck type, how many definition cards the player could play now,
    /// stored under "SimDeckValue-&lt;type&gt;".
    /// </summary>
    public void RecomputeSimDeckValues() {
      AGameData gd = GetComponent<AGameData>();
      foreach (string simDeckType in AGame.Instance.SimDeckTypes) {
        // Example: "ResChaos" becomes the deck name "CHAOS"; a type without the resource prefix is
        // used as is.
        string deckName = simDeckType.StartsWith(AGame.cGameDataResourcePrefix) ? simDeckType.Substring(AGame.cGameDataResourcePrefix.Length).ToUpperInvariant() : simDeckType;
        // The player's own deck is preferred; the shared deck is the fallback.
        ADeck deck = GetDeck(deckName);
        if (deck == null && ADeckManager.Instance != null) {
          deck = ADeckManager.Instance.GetDeck(deckName, true);
        }
        if (deck == null) {
          continue;
        }
        int valid = 0;
        // The definition zone is counted, not the drawn pile.
        foreach (ACard c in deck.Definition) {
          // A card counts unless it has no valid choices.
          if (c.CanPlay(null, true, null, true, this, true, true) != CanPlayResult.CPR_NoValidChoices) {
            valid++;
          }
        }
        // The count is stored under the type with its prefix, e.g. "SimDeckValue-ResChaos".
        gd.SetBaseValue(cSimDeckValueRoot + simDeckType, valid);
      }
    }

    /// <summary>
    /// Plays the trigger cards stored for triggerKey, queueing them for humans when notify is set
    /// and playing them at once otherwise.
    /// </summary>
    public void CheckTrigger(string triggerKey, AEntity source, bool notify) {
      // Cards set up as triggers are kept in the player's string data as "<trigger>[-...]" = card ID;
      // each one of this trigger is played with the source as its executor (shown to a human when
      // notify asks for it, through the card queue)
      AGameData gd = GetComponent<AGameData>();
      // Iterates a copy, so cards played here that change the player's string data do not disturb
      // the loop.
      List<AGameDataStringEntry> entries = new List<AGameDataStringEntry>(gd.FindAllStringsWithPrefix(triggerKey));
      foreach (AGameDataStringEntry entry in entries) {
        // Keys must equal the trigger or continue with "-", so trigger "OnX" does not fire "OnXY".
        if (entry.Key != triggerKey && !entry.Key.StartsWith(triggerKey + "-")) {
          continue;
        }
        // Empty values are skipped.
        if (string.IsNullOrEmpty(entry.Value)) {
          continue;
        }
        ADeck fromDeck;
        ACard card = ACard.FindFromText(entry.Value, out fromDeck);
        if (card == null) {
          ALogger.LogWarningFormat("Trigger {0} of player {1}: no card {2}", entry.Key, PlayerNum, entry.Value);
          continue;
        }
        // Human notifications go through the card queue as events; everything else plays at once.
        if (notify && PlayerType == APlayerType.PT_Human) {
          AQueuedCard queued = new AQueuedCard();
          queued.Card = card;
          queued.FromDeck = fromDeck;
          queued.Entity = source;
          queued.PlayerNum = PlayerNum;
          queued.PlayType = CardPlayType.CPT_Event;
          AGame.Instance.AddToCardQueue(queued);
        }
        else {
          // Plays with the source as executor and this player as owner.
          card.Play(source, null, this);
        }
      }
    }

    // ---- Culture powers ----

    public bool CanUseCulturePower(ACulturePower power) {
      // No power manager means the power cannot be used.
      string reason;
      ACulturePowerManager powerManager = GetComponent<ACulturePowerManager>();
      return powerManager != null && powerManager.CanUsePower(power, this, out reason);
    }

    /// <summary>
    /// Returns the localized reason a power cannot be used, or "" when it can or there is no
    /// manager.
    /// </summary>
    public string GetCanUseCulturePowerFailureText(ACulturePower power) {
      string reason;
      ACulturePowerManager powerManager = GetComponent<ACulturePowerManager>();
      // Both "usable" and "no manager" give "".
      if (powerManager == null || powerManager.CanUsePower(power, this, out reason)) {
        return "";
      }
      return AStringTable.Instance.GetString(reason);
    }

    /// <summary>
    /// Remaining cooldown is 0 without a manager.
    /// </summary>
    public bool CheckPowerCooldown(ACulturePower power, out int cooldownRemaining) {
      // True when the power is off cooldown
      ACulturePowerManager powerManager = GetComponent<ACulturePowerManager>();
      // Off cooldown at 0 or below.
      cooldownRemaining = (powerManager != null) ? powerManager.GetCooldownRemaining(power, this) : 0;
      return cooldownRemaining <= 0;
    }

    public float GetCultureUpkeepRegionProgressiveCost(int regionCount) {
      // Each region past the free ones costs more: base per region * count ^ exponent
      if (regionCount <= 0) {
        return 0f;
      }
      float basePerRegion = GetGameValue(cGameValCultureUpkeepBasePerRegion, false, false, 0f);
      // The exponent defaults to 1, which makes the cost linear when unset.
      float exponent = GetGameValue(cGameValCultureUpkeepProgressiveExponent, false, false, 1f);
      // Example: base 2, exponent 1.5 and 4 regions give 2 × 8 = 16.
      return basePerRegion * Mathf.Pow(regionCount, exponent);
    }

    // Player data: set while the culture meter is full and its alert has been raised
    public static string cCultureMeterFullNotified = "CultureMeterFullNotified";

    /// <summary>
    /// Keeps the "meter full" flag in step with culture, so a human gets one alert each time the
    /// meter fills.
    /// </summary>
    public void UpdateCultureCosts() {
      // Culture fills a meter of GetCultureMeterMax; a human is told once each time it fills
      AGameData gd = GetComponent<AGameData>();
      float culture = gd.GetFloatValue(cResCulture, 0f);
      float max = GetCultureMeterMax();
      // A non-positive maximum disables the check.
      if (max <= 0f) {
        return;
      }
      // Full when culture reaches the maximum.
      bool full = culture >= max;
      bool notified = gd.GetFloatValueAsBool(cCultureMeterFullNotified);
      // The alert fires on the transition to full, then the flag blocks repeats.
      if (full && !notified) {
        gd.SetBaseValue(cCultureMeterFullNotified, 1f);
        if (PlayerType == APlayerType.PT_Human && AAlertManager.Instance != null) {
          AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_CultureMeterFull, PlayerNum);
        }
      }
      else if (!full && notified) {
        // Dropping below full clears the flag, arming the alert for the next fill.
        gd.SetBaseValue(cCultureMeterFullNotified, 0f);
      }
    }

    // ---- Economy and cities ----

    /// <summary>
    /// Upkeep of every entity ("Upkeep-&lt;resource&gt;" on its game data) shows as a negative
    /// projection and is kept in "Upkeep-&lt;resource&gt;" on the player.
    /// </summary>
    public void ComputeUpkeep() {
      // Sums "Upkeep-<resource>" over all live entities, stores the totals on the player and adds
      // negative projection buffs.
      AGameData gd = GetComponent<AGameData>();
      Dictionary<string, float> totals = new Dictionary<string, float>();
      // With the no-upkeep flag the totals stay empty, so the clearing below still removes old
      // upkeep and no new upkeep is added.
      if (!gd.GetFloatValueAsBool(cPlayerNoUpkeep)) {
        // Null and removed entities are skipped.
        foreach (AEntity ent in Entities) {
          if (ent == null || ent.IsRemoved) {
            continue;
          }
          AGameData egd = ent.GetComponent<AGameData>();
          if (egd == null) {
            continue;
          }
          // Each upkeep entry adds to its resource's total.
          foreach (AGameDataEntry entry in egd.FindAllWithPrefix(cUpkeepPrefix)) {
            // The resource key is what follows the prefix.
            string resKey = entry.Key.Substring(cUpkeepPrefix.Length);
            float prev;
            // TryGetValue leaves prev at 0 for a new resource.
            totals.TryGetValue(resKey, out prev);
            totals[resKey] = prev + entry.Value;
          }
        }
      }
      string buffRoot = AGame.cProjectedResourceBuff + ":UPKEEP";
      // Old buffs and stored totals are removed before new ones, so totals never stack across
      // calls.
      gd.RemoveBuffs(buffRoot);
      // Clears every stored upkeep total, including resources no longer charged.
      gd.RemoveBaseValues(cUpkeepPrefix, true);
      foreach (KeyValuePair<string, float> total in totals) {
        gd.SetBaseValue(cUpkeepPrefix + total.Key, total.Value);
        // Example: units with 2 and 3 coin upkeep give a total of 5 and a -5 projection buff.
        gd.AddBuff(buffRoot + ":" + total.Key, string.Format("{0}-{1}", AGame.cProjectedResource, total.Key), -total.Value, GameDataModifierType.GDMT_Add);
      }
    }

    /// <summary>
    /// Counts regions and vassals separately; outposts and subregions count as neither.
    /// </summary>
    public void ComputeCityCount() {
      int regions = 0;
      int vassals = 0;
      foreach (ACity city in GetAllCities()) {
        // Vassals are counted first, so a vassal is never also a region.
        if (city.IsVassal()) {
          vassals++;
        }
        else if (!city.IsOutpost() && !city.IsSubregion()) {
          // Only full regions count.
          regions++;
        }
      }
      AGameData gd = GetComponent<AGameData>();
      gd.SetBaseValue(cStatRegionCount, regions);
      gd.SetBaseValue(cStatVassalCount, vassals);
    }

    /// <summary>
    /// Sums population of non-vassal cities and stores it; with notify, visualized players refresh
    /// all panels.
    /// </summary>
    public void ComputeTotalPopulation(bool notify) {
      int total = 0;
      foreach (ACity city in GetAllCities()) {
        // Vassal population is excluded.
        if (!city.IsVassal()) {
          total += city.GetPopulation();
        }
      }
      GetComponent<AGameData>().SetBaseValue(cTotalPopulation, total);
      // Only the visualized player refreshes the UI.
      if (notify && IsVisualized()) {
        AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshAll);
      }
    }

    /// <summary>
    /// Sums followers of a religion and total population over the cities, with vassals optional.
    /// </summary>
    public void GetPopulationByReligion(string religionID, bool includeVassals, out float religionPop, out float totalPop) {
      religionPop = 0f;
      totalPop = 0f;
      foreach (ACity city in GetAllCities()) {
        // Vassals are skipped unless asked for.
        if (!includeVassals && city.IsVassal()) {
          continue;
        }
        int followers;
        // Cities without the religion add to the total only.
        if (city.GetReligiousPopulation().TryGetValue(religionID, out followers)) {
          religionPop += followers;
        }
        totalPop += city.GetPopulation();
      }
    }

    /// <summary>
    /// A player may free regions as vassals while it keeps at least one full region of its own.
    /// </summary>
    public bool CanReleaseRegions() {
      // Counts full regions: not vassal, outpost or subregion.
      int fullRegions = 0;
      foreach (ACity city in GetAllCities()) {
        if (!city.IsVassal() && !city.IsOutpost() && !city.IsSubregion()) {
          fullRegions++;
        }
      }
      // More than one is needed, so the player keeps a full region after releasing.
      return fullRegions > 1;
    }

    /// <summary>
    /// Rushing is allowed per kind by a flag; a locked kind returns a localized reason.
    /// </summary>
    public bool CanRush(PlayerRushType rushType, out string failureText) {
      failureText = "";
      string key;
      switch (rushType) {
        case PlayerRushType.PRT_Production:
          key = cCanRushProduction;
          break;
        case PlayerRushType.PRT_Culture:
          key = cCanRushCulture;
          break;
        case PlayerRushType.PRT_Tech:
          key = cCanRushTech;
          break;
        // Unknown rush kinds fail with empty text.
        default:
          return false;
      }
      // The flag must be set for the kind.
      if (!GetComponent<AGameData>().GetFloatValueAsBool(key)) {
        // Text key per kind, e.g. "UI-Rush-Locked-PRT_Production".
        failureText = AStringTable.Instance.GetString("UI-Rush-Locked-" + rushType);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Rushing pays coin for the production still missing: the remaining points times the rush
    /// conversion ("#RUSH_CONVERSION", coin per point). progress is the fraction already built.
    /// </summary>
    public void GetRushCost(AEntityInfo entityInfo, float progress, ACity city, out string costResource, out float costValue) {
      // Rushing always costs coin.
      costResource = cResCoin;
      // The city's queue cost is used when a city is given; otherwise the entity's own
      // construction cost.
      float cost = (city != null) ? city.PrimaryProductionQueue.GetCost(entityInfo, city) : entityInfo.GetConstructionCost(this, ACity.cProductionPoints, city);
      // Progress is clamped to 0..1 before the remainder is taken.
      float remaining = cost * (1f - Mathf.Clamp01(progress));
      // Example: cost 120, progress 0.25, conversion 2 gives 90 × 2 = 180; conversion defaults to
      // 2.
      costValue = Mathf.Ceil(remaining * GetGameValue(cGameValRushConversion, false, false, 2f));
    }

    /// <summary>
    /// Buys the rest of an item in a city's queue: refused (with the reason) when rushing is
    /// locked, the item is a project, or the coin is short; otherwise it completes next turn.
    /// </summary>
    public bool RushProduction(AEntityInfo entityInfo, ACity city, out string failureText) {
      // Locked rushing fails with the reason from CanRush.
      if (!CanRush(PlayerRushType.PRT_Production, out failureText)) {
        return false;
      }
      // Projects cannot be rushed.
      if (entityInfo == null || city == null || entityInfo.HasTag(ACity.cTagCityProject)) {
        failureText = AStringTable.Instance.GetString("UI-Rush-Invalid");
        return false;
      }
      // The item must be in the city's primary queue.
      int queueIndex = city.PrimaryProductionQueue.GetProductionQueue().IndexOf(entityInfo);
      if (queueIndex < 0) {
        failureText = AStringTable.Instance.GetString("UI-Rush-NotQueued");
        return false;
      }
      string costRes;
      float costVal;
      GetRushCost(entityInfo, city.PrimaryProductionQueue.GetProgress(entityInfo), city, out costRes, out costVal);
      AGameData gd = GetComponent<AGameData>();
      // The full cost must be affordable; nothing is paid otherwise.
      if (gd.GetFloatValue(costRes) < costVal) {
        failureText = AStringTable.Instance.GetString("UI-Rush-CannotAfford");
        return false;
      }
      // Coin is paid before the item's progress is set.
      gd.AdjustBaseValue(costRes, -costVal, true);
      // Reports the change to the player's game data hooks.
      OnGameDataChange(costRes, -costVal);
      float cost = city.PrimaryProductionQueue.GetCost(entityInfo, city);
      // Progress is set to the full cost, so the item completes when the queue next runs.
      city.PrimaryProductionQueue.SetProgressForQueueItem(queueIndex, cost, false);
      return true;
    }

    /// <summary>
    /// Lists trainable units and city buildings, unlocked ones only unless locked ones are asked
    /// for.
    /// </summary>
    public List<AEntityInfo> GetPossibleBuildsLight(bool includeLocked, bool includeUnits, bool includeBuildings) {
      List<AEntityInfo> builds = new List<AEntityInfo>();
      // Units come first in the result.
      if (includeUnits) {
        foreach (AEntityInfo ei in AEntityInfoManager.Instance.GetAllWithTag(ACity.cTagTrainableUnit)) {
          if (includeLocked || IsBuildUnlocked(ei)) {
            builds.Add(ei);
          }
        }
      }
      if (includeBuildings) {
        foreach (AEntityInfo ei in AEntityInfoManager.Instance.GetAllWithTag(ACity.cTagCityBuilding)) {
          // Types that are both unit and building are listed once.
          if (!builds.Contains(ei) && (includeLocked || IsBuildUnlocked(ei))) {
            builds.Add(ei);
          }
        }
      }
      return builds;
    }

    /// <summary>
    /// Whether this player may build an entity type: its "RequiredTech:" tags are researched, or
    /// it is unlocked outright.
    /// </summary>
    public bool IsBuildUnlocked(AEntityInfo ei) {
      // An outright unlock skips the tech check.
      if (Unlocks.Contains(ei.ID)) {
        return true;
      }
      // Every required tech must be researched.
      foreach (string tech in ei.GetTagsFromRoot(cTagRequiredTech)) {
        if (!HasResearched(tech)) {
          return false;
        }
      }
      // Types with no tech requirement are always buildable.
      return true;
    }

    /// <summary>
    /// Tag roots for required techs and required buildings.
    /// </summary>
    public static string cTagRequiredTech = "RequiredTech:", cTagRequiredBuilding = "RequiredBuilding:";

    /// <summary>
    /// Entity types with the tag this player can build at a location: unlocked (unless
    /// includeLocked), not hidden from the build menu (unless includeHidden), with the buildings
    /// they require present in the region, and not already there once (unless includeCurrent).
    /// </summary>
    public List<AEntityInfoCollectionEntry> GetPossibleBuilds(string withTag, bool includeCurrent, ALocation atLocation, UpgradeFilterType upgradeFilter, ProductionFilter productionFilter, bool includeLocked, bool includeHidden, bool includeDividers, bool ignoreCosts) {
      // Collects buildable types with the tag at a location, each listed once.
      List<AEntityInfoCollectionEntry> results = new List<AEntityInfoCollectionEntry>();
      // Without a location there is no tile and so no city.
      AEntityTile tile = (atLocation != null) ? atLocation.GetTile() : null;
      ACity city = null;
      if (tile != null) {
        city = tile.GetComponent<ACity>();
        // A tile with no city of its own uses its city centre's city.
        if (city == null && tile.CityCenter != null) {
          city = tile.CityCenter.GetComponent<ACity>();
        }
      }
      foreach (AEntityInfo ei in AEntityInfoManager.Instance.GetAllWithTag(withTag)) {
        if (!includeHidden && ei.HasTag(ACity.cTagHideInBuildingMenu)) {
          continue;
        }
        if (!includeLocked && !IsBuildUnlocked(ei)) {
          continue;
        }
        bool missingBuilding = false;
        // Every required building must be present.
        foreach (string req in ei.GetTagsFromRoot(cTagRequiredBuilding)) {
          // Without a city a requirement is missing; otherwise it is met by the city tile's type
          // or by a building of that type.
          if (city == null || (city.GetTile() == null || city.GetTile().TypeID != req) && !city.HasBuilding(req)) {
            missingBuilding = true;
          }
        }
        if (missingBuilding) {
          continue;
        }
        // Units are never filtered as already present; buildings already in the city are, unless
        // includeCurrent is set.
        if (!includeCurrent && city != null && !ei.HasTag(AEntityCharacter.cTagUnit) && city.HasBuilding(ei.ID)) {
          continue;
        }
        AEntityInfoCollectionEntry entry = new AEntityInfoCollectionEntry();
        entry.EntityInfo = ei;
        entry.Count = 1;
        results.Add(entry);
      }
      return results;
    }

    /// <summary>
    /// The goods this player can import, each with the regions of the other players that export
    /// it (cached until ResetTradeCache).
    /// </summary>
    public Dictionary<string, ATradeSource> GetTradeImportSources() {
      // The cached result is returned until ResetTradeCache clears it.
      if (CachedImportSources != null) {
        return CachedImportSources;
      }
      // Built fresh only when the cache is empty.
      CachedImportSources = new Dictionary<string, ATradeSource>();
      HashSet<string> importable = GetTradeImports();
      foreach (APlayer other in AGame.Instance.Players) {
        // Only live, real players are sources.
        if (other == this || !other.IsReal() || other.GetIsEliminated()) {
          continue;
        }
        foreach (ACity city in other.GetAllCities()) {
          // Only goods this player can import are kept.
          foreach (string goods in city.GetProvidedImportGoods()) {
            if (!importable.Contains(goods)) {
              continue;
            }
            ATradeSource source;
            // One source entry per goods; the first exporting player found becomes its source
            // player, and tiles of later exporters join the same entry.
            if (!CachedImportSources.TryGetValue(goods, out source)) {
              source = new ATradeSource();
              source.GoodsID = goods;
              source.PlayerNum = PlayerNum;
              // Records the player first found exporting the goods.
              source.SourcePlayer = other.PlayerNum;
              CachedImportSources.Add(goods, source);
            }
            ATileCoord coord = city.GetTileCoord();
            // Each tile is added once, checked by its coordinate hash.
            if (!source.SourceTiles.Contains(coord.GetHashCode())) {
              source.AddSourceCoord(coord);
            }
          }
        }
      }
      return CachedImportSources;
    }

    // The import sources are worked out again the next time they are asked for.
    public void ResetTradeCache() {
      // Clears the cache so the next request rebuilds it.
      CachedImportSources = null;
    }

    /// <summary>
    /// The income bonuses of the social fabric (each point of a meter adds to the income of its
    /// resource) as projection buffs; with generateResources (at the turn start) the income is paid too.
    /// </summary>
    public void UpdateIncomeBuffs(bool generateResources = false) {
      // Rebuilds social-fabric income buffs; with generateResources the income is also paid.
      AGameData gd = GetComponent<AGameData>();
      string buffRoot = AGame.cProjectedResourceBuff + ":SOCIALFABRIC";
      // Old buffs go first, so an inactive fabric or zero rate leaves none.
      gd.RemoveBuffs(buffRoot);
      // Inactive fabric adds nothing.
      if (!GetSocialFabricActive()) {
        return;
      }
      float perPoint = GetGameValue(cGameValueSocialFabricBonusIncomePerPoint, false, false, 0f);
      // A zero rate gives no income.
      if (perPoint == 0f) {
        return;
      }
      foreach (string meter in GetSocialFabricMeterTypes()) {
        string resKey = GetSocialFabricMeterRewardType(meter);
        float val = GetSocialFabricValue(meter, true);
        // Meters without a reward resource or with no value are skipped.
        if (string.IsNullOrEmpty(resKey) || val <= 0f) {
          continue;
        }
        gd.AddBuff(buffRoot + ":" + meter, string.Format("{0}-{1}", AGame.cProjectedResource, resKey), val * perPoint, GameDataModifierType.GDMT_Add);
        // Paying only happens at turn start.
        if (generateResources) {
          gd.AdjustBaseValue(resKey, val * perPoint, true);
        }
      }
    }

    /// <summary>
    /// Interest on stored coin shows as projected income: the stored amount times the rate, up
    /// to the cap.
    /// </summary>
    public void UpdateInterestBuff() {
      // Shows coin interest as a projection buff; the floor, clamp and cap mirror the interest
      // paid at turn start.
      AGameData gd = GetComponent<AGameData>();
      string buffID = AGame.cProjectedResourceBuff + ":INTEREST:" + cResCoin;
      float maxAmount;
      float rate = GetInterestIncomeFactor(cResCoin, out maxAmount);
      // Negative coin earns nothing.
      float interest = Mathf.Max(0f, gd.GetFloatValue(cResCoin)) * rate;
      // The cap only applies when it is positive.
      if (maxAmount > 0f) {
        interest = Mathf.Min(interest, maxAmount);
      }
      // The old buff is removed before any new one, so it never stacks.
      if (gd.FindExistingBuff(buffID) != null) {
        gd.RemoveBuff(buffID, true);
      }
      // Amounts under 1 add no buff; others are floored, so 12.5 shows as 12.
      if (interest >= 1f) {
        gd.AddBuff(buffID, string.Format("{0}-{1}", AGame.cProjectedResource, cResCoin), Mathf.Floor(interest), GameDataModifierType.GDMT_Add);
      }
    }

    /// <summary>
    /// Either fully refreshes or checks each city's economy.
    /// </summary>
    public void UpdateResourceProjectionsInAllCities(bool fullRefresh = false) {
      foreach (ACity city in GetAllCities()) {
        if (fullRefresh) {
          city.FullRefreshEconomy(false);
        }
        else {
          city.CheckRefreshEconomy();
        }
      }
    }

    /// <summary>
    /// Launches a stage of a megaproject: the project becomes this player's (its first stage
    /// open), the stage card is played (paying its cost), the stage is completed and the next one
    /// opens; one attempt a turn. Refused (with the reason) when another project is under way,
    /// the stage is not open, this turn's attempt is used, or the cost cannot be paid.
    /// </summary>
    public bool AttemptMegaprojectStage(string projectID, string stageID, out string failureText) {
      // Failure text stays empty on success.
      failureText = "";
      AMegaprojectInfo info = AMegaprojectManager.Instance.GetInfo(projectID);
      // Unknown or stageless projects fail.
      if (info == null || info.Stages.Count == 0) {
        failureText = AStringTable.Instance.GetString("UI-Megaprojects-Invalid");
        return false;
      }
      // The stored active project decides whether another one is under way.
      string active = GetActiveMegaproject();
      // Another unfinished project blocks this one.
      if (!string.IsNullOrEmpty(active) && active != projectID && !IsMegaprojectComplete(active)) {
        failureText = AStringTable.Instance.GetString("UI-Megaprojects-OtherActive");
        return false;
      }
      // Switching to this project makes it active and opens its first stage if it was locked or
      // unset.
      if (string.IsNullOrEmpty(active) || active != projectID) {
        GetComponent<AGameData>().SetBaseValue(AMegaprojectManager.cActiveMegaproject, projectID);
        // Only a first stage that is locked or unset is opened; any other state is left as is.
        if (GetMegaprojectStageStateFromData(projectID, info.Stages[0].StageID) == MegaprojectStageState.MSS_Locked ||
          GetMegaprojectStageStateFromData(projectID, info.Stages[0].StageID) == MegaprojectStageState.MSS_None) {
          SetMegaprojectStageState(projectID, info.Stages[0].StageID, MegaprojectStageState.MSS_FirstAttempt);
        }
      }
      // The combined state includes cooldown.
      MegaprojectStageState state = GetMegaprojectStageState(projectID, stageID);
      // Completed, locked and unset stages cannot be attempted.
      if (state == MegaprojectStageState.MSS_Completed || state == MegaprojectStageState.MSS_Locked || state == MegaprojectStageState.MSS_None) {
        failureText = AStringTable.Instance.GetString("UI-Megaprojects-StageLocked");
        return false;
      }
      // Only one attempt per turn.
      if (state == MegaprojectStageState.MSS_Cooldown) {
        failureText = AStringTable.Instance.GetString("UI-Megaprojects-Cooldown");
        return false;
      }
      ACard stageCard = ADeckManager.Instance.FindCardAuto(stageID);
      if (stageCard == null) {
        failureText = AStringTable.Instance.GetString("UI-Megaprojects-Invalid");
        return false;
      }
      // An unaffordable stage is marked as a previous attempt and nothing is paid.
      if (stageCard.CanPlay(null, false, gameObject, false, this) != CanPlayResult.CPR_CanPlay) {
        // Marks the stage as tried but keeps it open.
        SetMegaprojectStageState(projectID, stageID, MegaprojectStageState.MSS_PreviousAttempt);
        failureText = AStringTable.Instance.GetString("UI-Megaprojects-CannotAfford");
        return false;
      }
      // Playing the card pays its cost and applies its effects.
      stageCard.Play(null, gameObject, this);
      SetMegaprojectStageState(projectID, stageID, MegaprojectStageState.MSS_Completed);
      // The next attempt is the next turn, which puts the project on cooldown for the rest of this
      // turn.
      SetNextMegaprojectAttemptTurn(projectID, AGame.Instance.TurnCount + 1);
      // The following stage, if any, opens for its first attempt.
      string nextStage = GetNextMegaprojectStage(projectID, stageID);
      if (!string.IsNullOrEmpty(nextStage)) {
        SetMegaprojectStageState(projectID, nextStage, MegaprojectStageState.MSS_FirstAttempt);
      }
      // Other human players are told of the progress.
      foreach (APlayer other in GetAllOtherPlayers(true)) {
        if (other.PlayerType == APlayerType.PT_Human) {
          AGameAlert alert = AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_MegaprojectProgress, other.PlayerNum);
          alert.SourcePlayerNum = PlayerNum;
          alert.TargetStringParam = projectID + "," + stageID;
        }
      }
      return true;
    }

    /// <summary>
    /// Runs the goods economy of each city.
    /// </summary>
    public void UpdateGoodsEconomyInAllCities() {
      foreach (ACity city in GetAllCities()) {
        city.UpdateGoodsEconomy();
      }
    }

    // ---- Map and movement ----

    public ATileCoord GetSafeSpawnLocation() {
      // Where units given to the player can appear: its first city, else its start position.
      List<ACity> cities = GetAllCities();
      // The first city's tile is used when it has a location.
      if (cities.Count > 0 && cities[0] != null) {
        AEntity cityEnt = cities[0].GetComponent<AEntity>();
        if (cityEnt != null && cityEnt.CurrentLoc != null) {
          return cityEnt.CurrentLoc.TileCoord;
        }
      }
      // Falls back to the assigned starting location.
      return ABiomeManager.Instance.GetAssignedStartingLocation(PlayerNum);
    }

    /// <summary>
    /// Reads the stored movement type, defaulting to shallow water when it is unset or unparsable.
    /// </summary>
    public MovementType GetTransportLoadType() {
      // The water loaded units may cross: "TransportLoadTerrainType" (a MovementType), coastal
      // water until something opens more
      string typeText = GetComponent<AGameData>().GetStringValue(cTransportLoadTerrainType);
      MovementType mt;
      // Only a valid enum name is accepted.
      if (!string.IsNullOrEmpty(typeText) && Enum.TryParse(typeText, out mt)) {
        return mt;
      }
      return MovementType.MT_ShallowWater;
    }

    // What moving onto each tile (by coordinate hash) costs this player, as its locations push it
    [NonSerialized]
    public Dictionary<int, float> MoveCosts = new Dictionary<int, float>();

    /// <summary>
    /// Returns the pushed cost for the tile, else the location's own cost, else 1.
    /// </summary>
    public float GetMoveCost(AEntityCharacter forUnit, int toTileHash) {
      float moveCost;
      // Pushed costs take precedence over the location's cost.
      if (MoveCosts.TryGetValue(toTileHash, out moveCost)) {
        return moveCost;
      }
      // Not pushed yet: the location's own cost for this player
      ALocation loc;
      // A location on the map supplies its cost for this player.
      if (AMapController.Instance != null && AMapController.Instance.Locations.TryGetValue(toTileHash, out loc) && loc != null) {
        return loc.GetMoveCost(PlayerNum, null, true);
      }
      // Unknown tiles cost 1.
      return 1f;
    }

    /// <summary>
    /// Inserts or overwrites.
    /// </summary>
    public void UpdateMoveCost(int tileHash, float moveCost) {
      MoveCosts[tileHash] = moveCost;
    }

    // The tile last found at the screen's centre and since when
    [NonSerialized]
    public ATileCoord OnscreenCenterCheckCoord = ATileCoord.MakeInvalid();
    /// <summary>
    /// Time the coordinate arrived at the centre.
    /// </summary>
    [NonSerialized]
    public float OnscreenCenterCheckTime;

    /// <summary>
    /// Returns seconds at the centre; a new coordinate restarts the clock and returns 0.
    /// </summary>
    public float SetOrUpdateOnscreenCenterCheckCoord(ATileCoord coord) {
      // How long the tile has stayed at the centre of the screen (0 when it just got there)
      if (!OnscreenCenterCheckCoord.Equals(coord)) {
        OnscreenCenterCheckCoord = coord;
        OnscreenCenterCheckTime = Time.time;
        return 0f;
      }
      // Example: arrived at 10.0 seconds, now 12.5, returns 2.5.
      return Time.time - OnscreenCenterCheckTime;
    }

    /// <summary>
    /// The box of the tiles this player has seen, kept as tile coords in the game data
    /// (NS_RevealedExtentsMin / Max; empty while nothing is revealed).
    /// </summary>
    public void RefreshRevealedExtents() {
      // Starts inverted so the first revealed tile sets both corners.
      int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
      foreach (ALocation loc in AMapController.Instance.GetAllLocations()) {
        if (loc == null || !loc.GetIsRevealed(PlayerNum)) {
          continue;
        }
        minX = Mathf.Min(minX, loc.TileCoord.X);
        minY = Mathf.Min(minY, loc.TileCoord.Y);
        maxX = Mathf.Max(maxX, loc.TileCoord.X);
        maxY = Mathf.Max(maxY, loc.TileCoord.Y);
      }
      AGameData gd = GetComponent<AGameData>();
      // Still inverted only when no tile is revealed; both corners are then cleared.
      if (minX > maxX) {
        gd.SetBaseValue(cRevealedExtentsMin, "");
        gd.SetBaseValue(cRevealedExtentsMax, "");
        return;
      }
      gd.SetBaseValue(cRevealedExtentsMin, new ATileCoord(minX, minY).ToString());
      gd.SetBaseValue(cRevealedExtentsMax, new ATileCoord(maxX, maxY).ToString());
    }

    // ---- Save ----

    public void Capture(APlayerState state) {
      // Copies player fields, game data, AI, army groups, tech, lists and decks into the state for
      // saving.
      state.PlayerNum = PlayerNum;
      state.PlayerType = PlayerType;
      state.PlayerName = PlayerName;
      state.PlatformID = PlatformID;
      state.IsEliminated = IsEliminated;
      state.ReadyForCommands = ReadyForCommands;
      state.SetupState = SetupState;

      // Game data is captured into a new state object.
      AGameData gameData = GetComponent<AGameData>();
      if (gameData != null) {
        state.GameData = new AGameDataState();
        gameData.CaptureState(state.GameData);
      }
      // The AI writes into the whole player state.
      APlayerAI ai = GetComponent<APlayerAI>();
      if (ai != null) {
        // AI state captured only when the component exists.
        ai.Capture(state);
      }
      AArmyGroupController groupController = GetComponent<AArmyGroupController>();
      if (groupController != null) {
        state.GroupController = new AArmyGroupControllerState();
        state.GroupController.PlayerNum = PlayerNum;
        groupController.Capture(state.GroupController);
      }

      // The tech is saved by ID.
      state.CurrentTech = (CurrentTech != null) ? CurrentTech.ID : null;
      state.AIRand = AIRand;
      // Action cards are saved by ID.
      state.ActionCards.Clear();
      if (ActionCards != null) {
        foreach (ACard card in ActionCards) {
          state.ActionCards.Add(card.ID);
        }
      }
      // Lists are copied into new lists, so later changes to the player do not alter the saved
      // state.
      state.Unlocks = new List<string>(Unlocks);
      state.SpecAges.Clear();
      state.SpecNames.Clear();
      // Specializations are saved as two index-aligned lists.
      foreach (KeyValuePair<int, string> spec in Specializations) {
        state.SpecAges.Add(spec.Key);
        state.SpecNames.Add(spec.Value);
      }
      // The list is new, but the same deck objects are shared.
      state.Decks = new List<ADeck>(Decks);
      state.NextFreeTransportRegionID = NextFreeTransportRegionID;
      state.MovementTypeOverrides = new List<string>(MovementTypeOverrides);
      state.DataAlerts = new List<ADataAlert>(DataAlerts);
      state.HelpTopicHistory = new List<string>(HelpTopicHistory);
      state.PreviousTurnDebugs = new List<AHierarchicalDebugCollection>(PreviousTurnDebugs);
    }

    /// <summary>
    /// Restores the player from a save, keeping setup state and AI generator when the save lacks
    /// them.
    /// </summary>
    public void Apply(APlayerState state) {
      PlayerNum = state.PlayerNum;
      PlayerType = state.PlayerType;
      PlayerName = state.PlayerName;
      PlatformID = state.PlatformID;
      IsEliminated = state.IsEliminated;
      ReadyForCommands = state.ReadyForCommands;
      // A missing setup state leaves the current one.
      if (state.SetupState != null) {
        SetupState = state.SetupState;
      }

      AGameData gameData = GetComponent<AGameData>();
      // Game data is restored only when both sides exist.
      if (gameData != null && state.GameData != null) {
        gameData.ApplyState(state.GameData);
      }
      APlayerAI ai = GetComponent<APlayerAI>();
      if (ai != null && state.AIState != null) {
        ai.Apply(state);
      }
      AArmyGroupController groupController = GetComponent<AArmyGroupController>();
      if (groupController != null && state.GroupController != null) {
        groupController.Apply(state.GroupController);
      }

      // The tech is looked up by ID; an empty ID clears it.
      CurrentTech = string.IsNullOrEmpty(state.CurrentTech) ? null : ADeckManager.Instance.FindCardAuto(state.CurrentTech);
      // A save without a generator (made before the AI's first turn) leaves it to that turn.
      if (state.AIRand != null) {
        AIRand = state.AIRand;
      }
      // Ensures the list exists before refilling it.
      if (ActionCards == null) {
        ActionCards = new List<ACard>();
      }
      // Action cards are rebuilt from IDs through AddActionCard.
      ActionCards.Clear();
      foreach (string cardID in state.ActionCards) {
        AddActionCard(cardID);
      }
      // New lists are created so the state and the player do not share them.
      Unlocks = new List<string>(state.Unlocks);
      Specializations.Clear();
      // Pairs up to the shorter of the two lists.
      for (int i = 0; i < state.SpecAges.Count && i < state.SpecNames.Count; i++) {
        Specializations[state.SpecAges[i]] = state.SpecNames[i];
      }
      // The same deck objects as the state.
      Decks = new List<ADeck>(state.Decks);
      NextFreeTransportRegionID = state.NextFreeTransportRegionID;
      MovementTypeOverrides = new List<string>(state.MovementTypeOverrides);
      DataAlerts = new List<ADataAlert>(state.DataAlerts);
      HelpTopicHistory = new List<string>(state.HelpTopicHistory);
      PreviousTurnDebugs = new List<AHierarchicalDebugCollection>(state.PreviousTurnDebugs);
    }

    /// <summary>
    /// Saves powers only when a power manager exists.
    /// </summary>
    public void CaptureCulturePowers(List<ACulturePower> powers) {
      ACulturePowerManager powerManager = GetComponent<ACulturePowerManager>();
      if (powerManager != null) {
        powerManager.Capture(powers);
      }
    }

    /// <summary>
    /// Restores powers only when a power manager exists.
    /// </summary>
    public void ApplyCulturePowers(List<ACulturePower> powers) {
      ACulturePowerManager powerManager = GetComponent<ACulturePowerManager>();
      if (powerManager != null) {
        powerManager.Apply(powers);
      }
    }

    // Runs once every player, city and town of a loaded game exists.
    public void PostLoad() {
      // The AI loads only when it has a data view.
      APlayerAI ai = GetComponent<APlayerAI>();
      // Skipped when the AI lacks a data view.
      if (ai != null && ai.DataView != null) {
        ai.PostLoad();
      }
      AArmyGroupController groupController = GetComponent<AArmyGroupController>();
      if (groupController != null) {
        foreach (AArmyGroup group in groupController.GetAllGroups()) {
          foreach (AArmyStack stack in group.Stacks) {
            stack.PostLoad();
          }
        }
      }
      // Rebuilds the player's entity list last, after AI and army stacks are loaded.
      FindPlayerEntitiesSlow();
    }
  }
}
