using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
  public partial class APlayer : MonoBehaviour, IPhaseUpdater {
    protected void GetInterestIncomeInternal(AResourceManifest outputManifest, string resKey) {
      AGameData gameDataSource = GetComponent<AGameData>();
      float interestFactor = GetInterestIncomeFactor(resKey, out float maxAmount);
      // Floored before the zero check, so any stock times factor below 1 gives no entry; for
      // example 950 * 0.001 = 0.95, which floors to 0.
      float finalAmount = Mathf.Floor(gameDataSource.GetFloatValue(resKey, 0f) * interestFactor);
      if (finalAmount < 0.0001f) {
        return;
      }
      
      // The cap is applied after flooring, so maxAmount limits the whole payout.
      if (finalAmount>maxAmount) {
        finalAmount = maxAmount;
      }

      AResourceEntry interestEntry = new AResourceEntry(resKey, finalAmount);
      outputManifest.AddEntry(interestEntry);
    }

    public void GetPowerCostFactor(string checkPower, out float scalarFactor, out float progressiveFactor) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string checkKey = cPowerCostScalar+"-"+checkPower;
      float checkValue = gameDataSource.GetFloatValue(checkKey);
      // Stored modifiers are offsets from 1; a stored 0.25 gives a factor of 1.25 and a missing
      // value gives 1.
      scalarFactor = 1f + checkValue;

      checkKey = cPowerCostProgressive+"-"+checkPower;
      checkValue = gameDataSource.GetFloatValue(checkKey);
      progressiveFactor = 1f + checkValue;
    }

    public void CheckDataAlerts(string dataKey) {
      List<ADataAlert> removalList = null;
      // Matches are collected first and removed after the loop, because removing from DataAlerts
      // during foreach would throw.
      foreach (ADataAlert checkAlert in DataAlerts) {
        // An alert is removed once CheckAlert returns true for it, so each alert fires at most
        // that one time.
        if (checkAlert.DataKey == dataKey && checkAlert.CheckAlert(this)) {
          if (removalList == null) {
            removalList = new List<ADataAlert>();
          }
          removalList.Add(checkAlert);
        }
      }

      if (removalList != null) {
        foreach (ADataAlert removed in removalList) {
          DataAlerts.Remove(removed);
        }
      }
    }

    public void AddDataAlert(string dataKey, List<float> thresholds, float maxVal, string msgKey) {
      // Only one alert per data key is allowed; a second registration is logged and ignored, not
      // merged.
      foreach (ADataAlert existingAlert in DataAlerts) {
        if (existingAlert.DataKey == dataKey) {
          ALogger.LogWarning("Duplicate data alert registered for " + dataKey + ", aborting");
          return;
        }
      }

      ADataAlert newAlert = new ADataAlert();
      newAlert.DataKey = dataKey;
      newAlert.Thresholds.Clear();
      newAlert.Thresholds.AddRange(thresholds);
      newAlert.MaxVal = maxVal;
      newAlert.MessageKey = msgKey;
      newAlert.Setup();
      DataAlerts.Add(newAlert);
    }

    public void ClearDataAlert(string dataKey) {
      List<ADataAlert> removeList = new List<ADataAlert>();
      foreach (ADataAlert removeAlert in DataAlerts) {
        if (removeAlert.DataKey == dataKey) {
          removeList.Add(removeAlert);
        }
      }

      foreach (ADataAlert doRemove in removeList) {
        DataAlerts.Remove(doRemove);
        // Any alerts already raised from this data alert are cleared for this player too.
        AAlertManager.Instance.ClearAlertsMatchingDataAlert(doRemove, PlayerNum, true, true);
      }
    }

    private void GetIncomeFromDeployedUnit(AEntityCharacter fromUnit, ACity deployCity, ref Dictionary<string,float> finalAmounts, float externalScaleFactor) {
      AGameData unitData = fromUnit.GetComponent<AGameData>();
                                       
      List<AGameDataEntry> incomeKeys = unitData.FindAllWithPrefix(cDeployedResourceGenerator);
      foreach (AGameDataEntry incomeEntry in incomeKeys) {
        // Keys split on '-' into a prefix, a resource key and a calc type; a resource key that
        // itself holds a dash would break this split.
        AGame.Split(incomeEntry.Key, '-', out string _, out string resourceKey, out string calcType);
        float incomeAmount = incomeEntry.Value;

        float multiplier = 0f;
        switch (calcType) {
          case cDeployedResourceGeneratorTypePerPopulation: {
            multiplier = 0f;
            // A unit on no city tile gets no per-population income, since the multiplier stays 0.
            if (deployCity != null) {
              multiplier = deployCity.GetPopulation();
            }
            break;
          }
          case cDeployedResourceGeneratorTypeBase: {
            multiplier = 1f;
            break;
          }
          // An unknown calc type keeps multiplier 0, so the entry adds nothing, apart from the
          // warning.
          default: {
            ALogger.LogWarning("Unknown deployed resource generator type " + calcType + " on entity " + fromUnit.GetUniqueID());
            break;
          }
        }

        // For example, 2 per population in a city of 5 with a 0.3 foreign scale gives 2 * 5 * 0.3
        // = 3.
        float finalIncome = incomeAmount * multiplier * externalScaleFactor;
        // Zero or negative results are dropped, so the dictionary only ever holds positive sums
        // and stays null if nothing qualifies.
        if (finalIncome > 0f) {
          if (finalAmounts == null) {
            finalAmounts = new Dictionary<string, float>();
          }
          string serCtx = resourceKey;
          if (!finalAmounts.ContainsKey(serCtx)) {
            finalAmounts.Add(serCtx, 0f);
          }

          float curAmount = finalAmounts[serCtx];
          finalAmounts[serCtx] = (curAmount + finalIncome);
        }
      }
    }

    private void CreateDeployedIncomeBuffs(Dictionary<string,float> finalAmounts, string deployIncomeBuffRoot, bool generateResources) {
      if (finalAmounts == null) {
        return;
      }
      AGameData gameDataSource = GetComponent<AGameData>();
      foreach (string resKey in finalAmounts.Keys) {
        // The buff ID carries the root plus the resource key, so the prefix removal in
        // UpdateDeployedUnitIncomeProjections clears every per-resource buff made here.
        string buffID = string.Format("{0}:DEPLOY:{1}", deployIncomeBuffRoot, resKey);
        string gameDataID = string.Format("{0}-{1}", AGame.cProjectedResource, resKey);
        gameDataSource.AddBuff(buffID, gameDataID, finalAmounts[resKey], GameDataModifierType.GDMT_Add);

        if (generateResources) {
          // When generateResources is true the income is also added to the stored resource, so
          // calling it twice in one turn pays twice.
          gameDataSource.AdjustBaseValue(resKey, finalAmounts[resKey], true);
        }
      }
    }

    public void UpdateDeployedUnitIncomeProjections(bool generateResources) {
      //STEP 1
      //income from our own units deployed outside of our own cities
      List<AEntityCharacter> deployedUnits = GetAllDeployedUnits(-1);
      
      Dictionary<string,float> deployedIncomeAmounts = null;
      Dictionary<string,float> deployedForeignIncomeAmounts = null;

      // Units on a city tile owned by their own player are skipped; units on no tile or on a
      // non-city tile still count, with no city.
      foreach (AEntityCharacter deployedUnit in deployedUnits) {
        AEntityTile unitDeployedTile = deployedUnit.GetDeployedTile();
        ACity deployedCity = null;
        if (unitDeployedTile != null) {
          deployedCity = unitDeployedTile.GetCity();
          if (deployedCity != null) {
            if (deployedCity.GetPlayer().PlayerNum == deployedUnit.PlayerNum) {
              continue; //this unit is home.
            }
          }
        }
        
        GetIncomeFromDeployedUnit(deployedUnit, deployedCity, ref deployedIncomeAmounts, 1f);
      }

      //STEP 2
      //income from foreign units deployed in our cities, scaled by the foreign merchant factor
      List<ACity> allCities = GetAllCities();
      
      // A missing game value falls back to a 0.3 scale, so foreign units still yield 30% of their
      // income here.
      if (!TryGetGameValue(cGameValueTradeIncomeScaleFromForeignMerchants, out float foreignUnitIncomeScale)) {
        foreignUnitIncomeScale = 0.3f;
      }

      foreach (ACity city in allCities) {
        AEntityTile cityTile = city.GetTile();
        if (cityTile == null) {
          ALogger.LogWarning("city found with no valid tile!");
          continue;
        }
        
        List<AEntityCharacter> foreignUnits = cityTile.CurrentLoc.GetDeployedUnits();
        if (foreignUnits == null || foreignUnits.Count == 0) {
          continue;
        }
        
        foreach (AEntityCharacter foreignUnit in foreignUnits) {
          // Our own units standing in our cities were either skipped in step 1 as home units or
          // are not deployed there, so they are never counted twice.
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
      string deployIncomeForeignBuffRoot = AGame.cProjectedResourceBuff + ":DEPFOREIGN";
      
      AGameData gameDataSource = GetComponent<AGameData>();
      // Old deploy buffs must be removed before new ones are added, or each call would stack
      // another copy onto the projected resources.
      gameDataSource.RemoveBuffs(deployIncomeBuffRoot);
      gameDataSource.RemoveBuffs(deployIncomeForeignBuffRoot);
      
      CreateDeployedIncomeBuffs(deployedIncomeAmounts, deployIncomeBuffRoot, generateResources);
      CreateDeployedIncomeBuffs(deployedForeignIncomeAmounts, deployIncomeForeignBuffRoot, generateResources);
    }
    
    public List<AEntityCharacter> GetPossibleAirReinforcements(ALocation targetLoc, List<AEntityCharacter> existingUnits, bool isAttacker) {
      List<AEntityCharacter> allSources = new List<AEntityCharacter>();
      
      List<ACity> allPlayerCities = GetAllCities();
      List<int> orderedLocations = new List<int>();
      foreach (ACity city in allPlayerCities) {
        // orderedLocations is reused for each city; this relies on GetControlledLocations
        // refilling the list, not adding to it.
        city.GetControlledLocations(orderedLocations);
        foreach (int tileHash in orderedLocations) {
          ATileCoord tileCoord = ATileCoord.FromHash(tileHash);
          ALocation homeLoc = AMapController.Instance.GetLocation(tileCoord);
          GetAirReinforcementsFromLocation(allSources, homeLoc, targetLoc, existingUnits, isAttacker);
        }
      }
      return allSources;
    }

    //helper method for getting air units at a location that can reinforce the target location.
    private void GetAirReinforcementsFromLocation(List<AEntityCharacter> retval, ALocation fromLoc, ALocation targetLoc, List<AEntityCharacter> existingUnits, bool isAttacker) {
      // Only the air layer's army at the source location is checked.
      List<AEntityCharacter> deployedUnits = fromLoc.GetArmy(AGame.cUnitLayerAir);
      if (deployedUnits == null || deployedUnits.Count == 0) {
        return;
      }
      
      int rangeToTarget = fromLoc.TileCoord.TileDistance(targetLoc.TileCoord);
      // A unit at the target itself cannot reinforce it, so distance 0 is rejected.
      if (rangeToTarget == 0) {
        return; //not a valid move - can't support self.
      }

      float healthThreshold = GetGameValue(cGameValueAirInterceptHealthThreshold);
      foreach (AEntityCharacter checkUnit in deployedUnits) {
        
        //if we're looking at defense reinforcements, exclude the units in the existing defense
        if (existingUnits != null && existingUnits.Contains(checkUnit)) {
          continue;
        }

        //if we're looking at offense reinforcements, exclude already 'reinforcing' units
        if (retval.Contains(checkUnit)) {
          continue;
        }

        //unit's allowed range must be >= the distance from origin to target
        AGameData unitData = checkUnit.GetComponent<AGameData>();
        int unitAirRange = unitData.GetFloatValueAsInt(AEntityCharacter.cStatAirInterceptRange);
        if (unitAirRange < rangeToTarget) {
          continue;
        }
        
        //unit must meet minimum health.
        float unitHealthFrac = checkUnit.GetHealthFrac();
        if (unitHealthFrac < healthThreshold) {
          continue;
        }

        retval.Add(checkUnit);
      }
    }
    
    public ACity GetBuildingRelocationTargetCity(AEntity relocateEnt) {
      List<ACity> allCities = new List<ACity>();
      GetAllCities(allCities, true, false, false);
      // Sorted by rising population, with the tile hash as tie-break so equal cities always come
      // out in the same order; the smallest city without this building wins.
      allCities.Sort((cA, cB) => {
        float popA = cA.GetPopulation();
        float popB = cB.GetPopulation();
        if (popA < popB) {
          return -1;
        }
        if (popA > popB) {
          return 1;
        }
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
      
      for (int i = 0; i < allCities.Count; i++) {
        ACity checkCity = allCities[i];
        if (checkCity.HasBuilding(relocateEnt.TypeID)) {
          continue; //already has a building
        }
        return checkCity;
      }
      
      // A warning is only logged with two or more cities, since having one or none gives no
      // alternative.
      if (allCities.Count > 1) {
        ALogger.LogWarning(string.Format("Could not find valid relocation city for {0}, from {1}, player {2}", relocateEnt.GetUniqueID(), relocateEnt.CurrentLoc.TileCoord.ToString(), PlayerNum));
      }
      return null;
    }

    public void OnRegionLost(ACity lostRegion) {
      // Caches are reset before counts, upkeep and elimination are recomputed, so those steps see
      // the reduced city list.
      ResetCityCache(true);
      ResetTradeCache();
      ComputeCityCount();
      ComputeUpkeep();
      DetermineElimination();
    }

    public void ComputeStrength() {
      AGameData gameDataSource = GetComponent<AGameData>();
      string curFaction = GetFaction();
      
      float myStrength = GetTotalStrength();
      gameDataSource.SetBaseValue(cTotalStrength, myStrength);
      
      float compoundStrength = 0f;
      int num = 0;
      float topRivalStrength = 0f;
      // Starts at our own strength, so the faction ratio is our faction's total, ourselves
      // included, against all other factions.
      float totalPlayerStrength = myStrength;
      float totalFactionStrength = 0f;
      
      foreach (APlayer checkPlayer in AGame.Instance.Players) {
        if (checkPlayer.PlayerNum == PlayerNum || !checkPlayer.IsReal() || checkPlayer.GetIsEliminated()) {
          continue;
        }

        float checkStrength = checkPlayer.GetTotalStrength();
        if (checkStrength > topRivalStrength) {
          topRivalStrength = checkStrength;
        }
        compoundStrength += checkStrength;
        num++;

        // A player with no faction skips faction totals and never writes the faction ratio, so an
        // earlier value stays in the data.
        if (!string.IsNullOrEmpty(curFaction)) {
          string checkPlayerFaction = checkPlayer.GetFaction();
          if (curFaction.CompareTo(checkPlayerFaction) == 0) {
            totalPlayerStrength += checkStrength;
          } else {
            totalFactionStrength += checkStrength;
          }
        }
      }

      gameDataSource.SetBaseValue(cTotalOtherStrength, compoundStrength);
      float otherStrengthRatio = 0f;
      if (compoundStrength > 0f) {
        otherStrengthRatio = myStrength / compoundStrength;
      }
      gameDataSource.SetBaseValue(cTotalOtherStrengthRatio, otherStrengthRatio);

      // A zero top rival strength is not guarded here; float division then gives infinity, or NaN
      // when myStrength is also zero.
      float topRivalStrengthRatio = myStrength / topRivalStrength;
      gameDataSource.SetBaseValue(cTotalStrengthVsTopRivalRatio, topRivalStrengthRatio);

      if (!string.IsNullOrEmpty(curFaction)) {
        // The sum of other-faction strength is clamped to at least 1 to avoid dividing by zero, so
        // a lone faction's ratio equals its own total strength.
        if (totalFactionStrength < 1f) {
          totalFactionStrength = 1f;
        }
        float compTotalFactionStrength = totalPlayerStrength / totalFactionStrength;
        gameDataSource.SetBaseValue(cTotalOtherFactionStrengthRatio, compTotalFactionStrength);
      }
    }

    public void TrackBuildingProgress(AProductionQueue pq, AEntityInfo targetInfo, bool forceComplete) {
      if (targetInfo.HasTag(cTrackBuildingProgressOnPlayer)) {
        AGameData gameDataSource = GetComponent<AGameData>();
        string curKey = cTrackedBuildingProgress + "-" + targetInfo.ID;
        if (forceComplete) {
          gameDataSource.SetBaseValue(curKey, 1f);
        } else {
          pq.GetProductionProgress(out float partialAmount, out float finalAmount, out float percAmount, out int numTurns);
          // A finalAmount of zero would give infinity or NaN here.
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

    public bool HasAnyFaction(out string plrFaction) {
      plrFaction = GetFaction();
      if (string.IsNullOrEmpty(plrFaction)) {
        return false;
      }
      return true;
    }

    public float GetFactionContribution(string factionID) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string contributionKey = cFactionContributionRoot + factionID;
      return gameDataSource.GetFloatValue(contributionKey);
    }

    public void AddFactionContribution(string factionID, float factionPts) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string contributionKey = cFactionContributionRoot + factionID;
      gameDataSource.AdjustBaseValue(contributionKey, factionPts);
    }

    public void DoFactionBonuses() {
      if (!HasAnyFaction(out string plrFaction)) {
        return;
      }
      
      float factionStanding = AFactionManager.Instance.GetFactionStanding(plrFaction);
      AFactionManager.Instance.ApplyFactionRewards(this, plrFaction, factionStanding);
      AFactionManager.Instance.ApplyRankRewards(this, plrFaction);
    }
    
    public void ComputeRelationshipIncome( bool applyGameData, Dictionary<int, float> generatedIncome, Dictionary<int, float> relationshipValues) {
      AGameData gameDataSource = GetComponent<AGameData>();
      float qualifyingThreshold = GetGameValue(cGameValueDiplomacyIncomeRelationshipThreshold);
      float incomeAmount = GetGameValue(cGameValueDiplomacyIncomePerQualifyingPlayer);

      int numQualifyingPlayers = 0;
      generatedIncome?.Clear();
      relationshipValues?.Clear();
      
      foreach (APlayer checkPlayer in AGame.Instance.Players) {
        if (!checkPlayer.IsReal() || checkPlayer.GetIsEliminated() || checkPlayer.PlayerNum==PlayerNum) {
          continue;
        }

        float checkRelationship = checkPlayer.GetRelationshipValue(PlayerNum);
        if (checkRelationship >= qualifyingThreshold) {
          numQualifyingPlayers++;
        }

        // Every real, living rival gets an entry with the full amount, even those below the
        // threshold; only the applied total counts qualifying players.
        generatedIncome?.Add(checkPlayer.PlayerNum, incomeAmount);
        relationshipValues?.Add(checkPlayer.PlayerNum, checkRelationship);
      }

      if (applyGameData) {
        // For example, 3 qualifying players at 2 each give 6.
        float relationshipIncomeAmount = incomeAmount * numQualifyingPlayers;
        gameDataSource.SetBaseValue(cRelationshipDiplomacyIncome, relationshipIncomeAmount);
        CheckDataLinkActions(cRelationshipDiplomacyIncome);
      }
    }

    public bool HasMegaproject() {
      if (string.IsNullOrEmpty(GetActiveMegaproject())) {
        return false;
      }
      return true;
    }

    public string GetActiveMegaproject() {
      AGameData gameDataSource = GetComponent<AGameData>();
      return gameDataSource.GetStringValue(AMegaprojectManager.cActiveMegaproject);
    }

    public string GetNextMegaprojectStage(string projectID, string afterStageID) {
      AMegaprojectInfo projectInfo = AMegaprojectManager.Instance.GetInfo(projectID);
      // A project with no stages returns an empty string rather than indexing into the list.
      if (projectInfo.Stages.Count == 0) {
        ALogger.LogWarning("Invalid project info for " + projectID + ", no stages found!");
        return "";
      }
      
      for (int i = 0; i < projectInfo.Stages.Count; i++) {
        AMegaprojectStage checkStage = projectInfo.Stages[i];
        if (checkStage.StageID.CompareTo(afterStageID) != 0) {
          continue;
        }
        
        int nextStageIndex = i + 1;
        // The last stage has no successor, so an empty string means the end was reached.
        if (nextStageIndex >= projectInfo.Stages.Count) {
          return "";
        }

        return projectInfo.Stages[nextStageIndex].StageID;
      }

      ALogger.LogWarning("GetNextMegaprojectStage couldnt' find matching stage for " + afterStageID + ", project " + projectID);
      return "";
    }

    public string GetLatestMegaprojectStage(string projectID) {
      AMegaprojectInfo projectInfo = AMegaprojectManager.Instance.GetInfo(projectID);
      if (projectInfo.Stages.Count == 0) {
        ALogger.LogWarning("Invalid project info for " + projectID + ", no stages found!");
        return "";
      }

      bool allStagesComplete = true;
      // The first stage in an attempt state wins, so order in Stages decides which stage is the
      // latest.
      foreach (AMegaprojectStage projectStage in projectInfo.Stages) {
        MegaprojectStageState curState = GetMegaprojectStageStateFromData(projectID, projectStage.StageID);
        if (curState != MegaprojectStageState.MSS_Completed) {
          allStagesComplete = false;
        }
        switch (curState) {
          case MegaprojectStageState.MSS_FirstAttempt:
          case MegaprojectStageState.MSS_PreviousAttempt: {
            return projectStage.StageID;
          }
        }
      }

      // If every stage is completed, the final stage is reported as the latest.
      if (allStagesComplete) {
        return projectInfo.Stages[projectInfo.Stages.Count - 1].StageID;
      }

      ALogger.LogWarning("Could not determine latest stage for " + projectID + "!");
      return "";
    }

    public bool IsMegaprojectComplete(string projectID) {
      AMegaprojectInfo projectInfo = AMegaprojectManager.Instance.GetInfo(projectID);
      // Unlike the other lookups, no check is made for an empty stage list here, so zero stages
      // would throw.
      AMegaprojectStage lastStage = projectInfo.Stages[projectInfo.Stages.Count - 1];
      MegaprojectStageState curState = GetMegaprojectStageStateFromData(projectID, lastStage.StageID);
      if (curState == MegaprojectStageState.MSS_Completed) {
        return true;
      }
      return false;
    }

    public bool IsMegaprojectStageUnlocked(string projectID, string stageID) {
      AMegaprojectInfo projectInfo = AMegaprojectManager.Instance.GetInfo(projectID);
      MegaprojectStageState dataSourceState = GetMegaprojectStageStateFromData(projectID, stageID);
      switch (dataSourceState) {
        case MegaprojectStageState.MSS_FirstAttempt:
        case MegaprojectStageState.MSS_PreviousAttempt:
        case MegaprojectStageState.MSS_Completed: {
          return true;
        } 
      }

      return false;
    }
    public MegaprojectStageState GetMegaprojectStageState(string projectID, string stageID) {
      MegaprojectStageState state = GetMegaprojectStageStateFromData(projectID, stageID);
      // Completed outranks cooldown; any other unlocked state reports cooldown while an attempt is
      // blocked.
      if (state == MegaprojectStageState.MSS_Completed) {
        return state;
      }
      
      if (!IsMegaprojectStageUnlocked(projectID, stageID)) {
        return MegaprojectStageState.MSS_Locked;
      }
      
      if (!CanAttemptMegaproject(projectID)) {
        return MegaprojectStageState.MSS_Cooldown;
      }

      return state;
    }

    public MegaprojectStageState GetMegaprojectStageStateFromData(string projectID, string stageID) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string lookupKey = string.Format("{0}{1}-{2}-STATE", AMegaprojectManager.cProjectStageRoot, projectID, stageID);
      string dataValue = gameDataSource.GetStringValue(lookupKey);
      MegaprojectStageState state = MegaprojectStageState.MSS_Locked;
      // An empty or unknown stored string leaves state at its default; TryParse resets the out
      // value on failure, so MSS_Locked holds only if it is the enum's zero value.
      Enum.TryParse(dataValue, out state);
      return state;
    }

    public void SetMegaprojectStageState(string projectID, string stageID, MegaprojectStageState stageState) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string lookupKey = string.Format("{0}{1}-{2}-STATE", AMegaprojectManager.cProjectStageRoot, projectID, stageID);
      gameDataSource.SetBaseValue(lookupKey, stageState.ToString());
    }

    public int GetNextMegaprojectAttemptTurn(string projectID) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string lookupKey = string.Format("{0}{1}-NEXTATTEMPT", AMegaprojectManager.cProjectStageRoot, projectID);
      return gameDataSource.GetFloatValueAsInt(lookupKey);
    }

    public void SetNextMegaprojectAttemptTurn(string projectID, int nextValidTurn) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string lookupKey = string.Format("{0}{1}-NEXTATTEMPT", AMegaprojectManager.cProjectStageRoot, projectID);
      gameDataSource.SetBaseValue(lookupKey, nextValidTurn);
    }

    public bool CanAttemptMegaproject(string projectID) {
      int nextTurn = GetNextMegaprojectAttemptTurn(projectID);
      // Turn 0 means no cooldown was ever set.
      if (nextTurn == 0) {
        return true;
      }

      if (AGame.Instance.TurnCount >= nextTurn) {
        return true;
      }

      return false;
    }

    public int GetMaxArmySize() {
      return GetGameValueInt(ALocation.cMaxArmySize);
    }

    public int GetUnitsBySpawnRegion(List<AEntityCharacter> foundUnits, ACity spawnRegion) {
      foundUnits.Clear();
      string regionKey = spawnRegion.GetTile().GetUniqueID();
      // An unknown region returns 0 with the list already cleared.
      if (!EntitiesBySpawnRegionDict.ContainsKey(regionKey)) {
        return 0;
      }

      List<string> spawnRegionEntities =  EntitiesBySpawnRegionDict[regionKey];
      foreach (string entityID in spawnRegionEntities) {
        AEntity entRef = AGame.Instance.FindEntityByID(entityID);
        if (entRef == null) {
          ALogger.LogWarning("UnitsBySpawnRegionDict had stale/null entity for " + entityID + "!");
          continue;
        }
        // If the entity lacks an AEntityCharacter, a null is added to foundUnits and counted.
        AEntityCharacter checkChar = entRef.GetComponent<AEntityCharacter>();
        foundUnits.Add(checkChar);
      }
      
      return foundUnits.Count;
    }

    public void AddEntityToSpawnRegion(AEntity useEnt, ACity spawnRegion) {
      string regionKey = spawnRegion.GetTile().GetUniqueID();
      AddEntityToSpawnRegion(useEnt, regionKey);
    }
    
    public void AddEntityToSpawnRegion(AEntity useEnt, string regionKey) {
      if (!EntitiesBySpawnRegionDict.ContainsKey(regionKey)) {
        List<string> addKeys = new List<string>();
        EntitiesBySpawnRegionDict.Add(regionKey, addKeys);
      }
      
      string entityID = useEnt.GetUniqueID();
      List<string> spawnRegionEntities =  EntitiesBySpawnRegionDict[regionKey];
      // IDs are kept unique per region, so adding the same entity twice has no effect.
      if (spawnRegionEntities.Contains(entityID)) {
        return;
      }
      
      spawnRegionEntities.Add(entityID);
    }
    
    public void RemoveEntityFromSpawnRegion(AEntity useEnt, ACity spawnRegion) {
      string regionKey = spawnRegion.GetTile().GetUniqueID();
      RemoveEntityFromSpawnRegion(useEnt, regionKey);
    }
    
    public void RemoveEntityFromSpawnRegion(AEntity useEnt, string regionKey) {
      if (!EntitiesBySpawnRegionDict.ContainsKey(regionKey)) {
        return;
      }
      string entityID = useEnt.GetUniqueID();
      List<string> spawnRegionEntities =  EntitiesBySpawnRegionDict[regionKey];
      foreach (string checkID in spawnRegionEntities) {
        if (checkID == entityID) {
          // The loop breaks right after the removal, which is what keeps the foreach from throwing
          // on a changed list.
          spawnRegionEntities.Remove(entityID);
          break;
        }
      }
    }

    protected void DoAutoReport() {
      if (PlayerType != APlayerType.PT_Human) {
        return;
      }
      ATelemetryManager.Instance.OnTakePlayerSnapshot(this);
    }

    private void PrepEconTelemetry(AGameData plrData, List<string> dataKeys, List<string> dataVals,
      string shortKey, string dataKey, bool useReportTotals, bool useProjected) {
      //# of XX produced last turn
      float numProduced = 0f;
      if (useReportTotals) {
        string lookupKey = cReportVal + "-" + dataKey;
        numProduced = plrData.GetFloatValue(lookupKey);
      } else if (useProjected) {
        string lK = string.Format("{0}-{1}", AGame.cProjectedResource, dataKey);
        numProduced = plrData.GetFloatValue(lK);
      }
      
      string strVal = string.Format("{0:0.##}", numProduced);
      dataKeys.Add(shortKey);
      dataVals.Add(strVal);
    }
    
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

    public void ZeroAllResources() {
      AGameData gameDataSource = GetComponent<AGameData>();
      List<AGameDataEntry> allResources = gameDataSource.FindAllWithPrefix(AGame.cGameDataResourcePrefix);
      foreach (AGameDataEntry resourceEntry in allResources) {
        gameDataSource.SetBaseValue(resourceEntry.Key, 0f);
      }
    }

    public void CopyCommonStateFrom(APlayer fromPlayer) {
      int fromPlayerNum = fromPlayer.PlayerNum;
      foreach (ALocation checkLoc in AMapController.Instance.GetAllLocations()) {
        if (checkLoc.GetIsRevealed(fromPlayerNum)) {
          checkLoc.SetRevealed(true, PlayerNum);
        }
        int visStorage = checkLoc.GetVisibleStorage(fromPlayerNum);
        // The sentinel marks no visibility data for the source player, so nothing is copied.
        if (visStorage != ALocation.cVisStorageSentinelValue) {
          checkLoc.AdjustVisible(PlayerNum, visStorage);
        }
      }
      
      Specializations.Clear();
      foreach (int checkZoneID in fromPlayer.Specializations.Keys) {
        string specName = fromPlayer.Specializations[checkZoneID];
        Specializations.Add(checkZoneID, specName);
      }

      // Unlocks go through UnlockEntity one at a time rather than a direct copy, so any side
      // effects of unlocking also run for this player.
      Unlocks.Clear();
      foreach (string unlockKey in fromPlayer.Unlocks) {
        UnlockEntity(unlockKey);
      }

      MovementTypeOverrides.Clear();
      foreach (string movKey in fromPlayer.MovementTypeOverrides) {
        MovementTypeOverrides.Add(movKey);
      }
      
      foreach (APlayer checkOther in fromPlayer.GetAllOtherPlayers(true)) {
        SetDiscoveredPlayer(checkOther.PlayerNum, true);
        checkOther.SetDiscoveredPlayer(PlayerNum, true);

        // Every player the source knows becomes discovered both ways, at peace, with the
        // relationship value reset.
        SetDiplomaticRelationship(checkOther.PlayerNum, DiplomaticRelationship.DR_Peace, true);
        ResetRelationshipValue(checkOther.PlayerNum);
      }
    }

    public int GetTechSpecificDiscounts(string cardID, List<string> discountSources, List<int> discountValues) {
      if (discountSources == null || discountValues == null) {
        return 0;
      }
      
      discountSources.Clear();
      discountValues.Clear();
      
      AGameData gameData = GetComponent<AGameData>();
      List<AGameDataEntry> findSources = gameData.FindAllWithPrefix(cTechDiscountSpecificTechDataRoot);
      foreach (AGameDataEntry src in findSources) {
        // The key after the root takes the form source-cardID; only the first dash splits, so card
        // IDs may contain dashes but sources may not.
        string stringContents = src.Key.Remove(0, cTechDiscountSpecificTechDataRoot.Length);
        int firstDash = stringContents.IndexOf('-');
        if (firstDash < 0) {
          ALogger.LogWarning("malformed tech discount key " + stringContents);
          continue;
        }
        
        string discountSrc = stringContents.Substring(0, firstDash);
        string discountCardID = stringContents.Remove(0, discountSrc.Length + 1);
        if (discountCardID.CompareTo(cardID) == 0) {
          discountSources.Add(discountSrc);
          // Discount values are floored, so 2.9 counts as 2.
          discountValues.Add(Mathf.FloorToInt(src.Value));
        }
      }
      
      return discountSources.Count;
    }
    
    public bool HasPossibleGovernment() {
      ADomainManager domainMgr = GetComponent<ADomainManager>();
      string firstDomainID = domainMgr.GetFirstChosenDomain(true);
      int firstTier = domainMgr.GetDomainTier(firstDomainID);
      List<string> specializationsKnownForSelectedDomains = domainMgr.GetAllKnownDomainSpecializations(true,-1, firstTier);
      
      bool canChooseSpec = false;
      if (specializationsKnownForSelectedDomains.Count > 0) {
        canChooseSpec = true;
      }

      return canChooseSpec;
    }

    public ACard GetScalingStatsCard() {
      ACard checkStatsCard = null;

      AGameData gameDataSource = GetComponent<AGameData>();
      string statsIDFind = gameDataSource.GetStringValue("TriggerOnEntityCreateTag-ScalingStats-STATBUFF");
      if (!string.IsNullOrEmpty(statsIDFind)) {
        checkStatsCard = ADeckManager.Instance.FindCardAuto(statsIDFind, DeckZone.DZ_Definition);
      }

      return checkStatsCard;
    }

    public float GetScalingStatsCardValue() {
      ACard checkStatsCard = GetScalingStatsCard();
      if (checkStatsCard == null) {
        return 0f;
      }
      // Only the first effect of the first choice is read, and the card is assumed to have both.
      ACardEffect firstEffect = checkStatsCard.Choices[0].Effects[0];
      ACardOperatorInfo parms = ACardEffect.SplitOperatorPayload(firstEffect.PayloadWrapper, null, this, null, null);

      return parms.Val;
    }

    public bool AreAirUnitsUnlocked() {
      AGameData gameDataSource = GetComponent<AGameData>();
      return gameDataSource.GetFloatValueAsBool(cAirUnitsUnlocked);
    }

    public bool CheckImprovementPointsAlertNeeded() {
      int minTurn = GetGameValueInt(APlayer.cGameValueWarningMinTurnImprovementPoints);
      if (AGame.Instance.TurnCount < minTurn) {
        return false;
      }
      
      AGameData gameDataSource = GetComponent<AGameData>();
      int lastWarningTurn = AUIManager.Instance.LastImprovementPointWarningTurn;
      // A last warning turn of 0 or less means no warning yet, so the interval is not checked.
      if (lastWarningTurn > 0) {
        int checkInterval = GetGameValueInt(APlayer.cGameValueWarningIntervalImprovementPoints);
        if (checkInterval == 0) {
          return false;//interval of 0 == turn off this warning
        }
        
        // For example, with an interval of 5 and a last warning on turn 10, the next warning can
        // come on turn 15.
        if (AGame.Instance.TurnCount - lastWarningTurn < checkInterval) {
          return false;
        }
      }
      
      float checkIPVal = gameDataSource.GetFloatValue(cResImprovementPoints);
      float incomeThreshold = GetGameValue(cGameValueWarningThresholdImprovementPoints);
      // Either resource reaching its threshold is enough to raise the alert.
      if (checkIPVal >= incomeThreshold) {
        return true;
      }

      float checkSpecVal = gameDataSource.GetFloatValue(cResSpecialists);
      float specIncomeThreshold = GetGameValue(cGameValueWarningThresholdSpecialists);
      if (checkSpecVal >= specIncomeThreshold) {
        return true;
      }

      return false;
    }

    public int GetTransportRegionNumTiles(int transportRegionID) {
      if (TransportRegionNumTiles.ContainsKey(transportRegionID)) {
        return TransportRegionNumTiles[transportRegionID];
      }
      // -1 marks a region whose tile count has never been set.
      return -1;
    }

    public void SetTransportRegionNumTiles(int transportRegionID, int numTiles) {
      if (TransportRegionNumTiles.ContainsKey(transportRegionID)) {
        TransportRegionNumTiles[transportRegionID] = numTiles;
        return;
      }
      TransportRegionNumTiles.Add(transportRegionID, numTiles);
    }

    public void AdjustEntityTrackingCount(string entityType, int deltaVal) {
      if (!IsEntityPresenceTracking(entityType, out string ctrVarCode)) {
        return;
      }
      
      AGameData gameDataSource = GetComponent<AGameData>();
      gameDataSource.AdjustBaseValue(ctrVarCode, deltaVal);
    }

    public bool IsEntityPresenceTracking(string entityType, out string trackerCode) {
      trackerCode = "";
      AGameData gameDataSource = GetComponent<AGameData>();
      gameDataSource.FindAllWithPrefix(ref TempEntityTrackingQuery, cEntityTrackingKeyRoot);
      if (TempEntityTrackingQuery.Count == 0) {
        return false;
      }

      for (int i = 0; i < TempEntityTrackingQuery.Count; i++) {
        AGameDataEntry checkEntry = TempEntityTrackingQuery[i];
        AGame.Split(checkEntry.Key, '-', out string _, out string matchEntityType,
          out string retVal);
        if (matchEntityType.CompareTo(entityType) != 0) {
          continue;
        }

        // The first entry matching the type decides: a zero value turns tracking off even if a
        // later entry would match.
        if (checkEntry.Value != 0f) {
          trackerCode = retVal;
          return true;
        }

        return false;
      }
      
      return false;
    }
    
    public void BlockHelpMessages(int blockTurns) {
      HelpBlockUntilTurn = AGame.Instance.TurnCount + blockTurns;
    }

    public bool CanGetHelpPopups() {
      if (AutoEndTurn) {
        return false;
      }
      // A negative block turn means help was never blocked.
      if (HelpBlockUntilTurn< 0) {
        return true;
      }
      // Help stays blocked through HelpBlockUntilTurn itself and opens again the turn after.
      if (AGame.Instance.TurnCount > HelpBlockUntilTurn) {
        return true;
      }
      return false;
    }

    public void OnAddChosenAge(string chosenAgeName) {
      AGameData gameDataSource = GetComponent<AGameData>();
      gameDataSource.RemoveBaseValues(cSimDeckCardDrawTrackerRoot, true);
    }

    public PlayerReminderStatus GetReminderStatus(string reminderKey) {
      AGameData gameDataSource = GetComponent<AGameData>();
      string lookupKey = cReminderDataRoot + reminderKey;
      // Stored as a number, so an unset reminder reads as 0 cast to PlayerReminderStatus.
      return (PlayerReminderStatus) gameDataSource.GetFloatValueAsInt(lookupKey);
    }

    public void SetReminderStatus(string reminderKey, PlayerReminderStatus reminderStatus) {
      string lookupKey = cReminderDataRoot + reminderKey;
      AGameData gameDataSource = GetComponent<AGameData>();
      gameDataSource.SetBaseValue(lookupKey, (int)reminderStatus);
    }

    public string GetReminderKey(PlayerReminderType reminderType, string keyID) {
      return reminderType + "-" + keyID;
    }

    #region Members used by the other parts (declared from their callers)

    // Entities of this player
    public List<AEntity> Entities = new List<AEntity>();
    // Entity count per type ID
    public Dictionary<string, int> EntityCounts = new Dictionary<string, int>();
    public Dictionary<string, int> EntityCountByTagCache = new Dictionary<string, int>();
    // Entities whose game data is linked to a player game data key
    public Dictionary<string, List<AEntity>> DataLinkEntities = new Dictionary<string, List<AEntity>>();
    // Unique IDs of the entities spawned per spawn region key
    public Dictionary<string, List<string>> EntitiesBySpawnRegionDict = new Dictionary<string, List<string>>();

    public List<ADeck> Decks = new List<ADeck>();
    public List<string> Unlocks = new List<string>();
    // Zone ID -> specialization name
    public Dictionary<int, string> Specializations = new Dictionary<int, string>();
    public List<string> MovementTypeOverrides = new List<string>();
    public List<string> HelpTopicHistory = new List<string>();
    public int HelpBlockUntilTurn = -1;
    public List<ADataAlert> DataAlerts = new List<ADataAlert>();
    public List<AReligionSource> ReligionSources = new List<AReligionSource>();
    public List<AHierarchicalDebugCollection> PreviousTurnDebugs = new List<AHierarchicalDebugCollection>();
    public System.Random AIRand;

    // Subregions waiting to merge, index-aligned with their targets
    public List<ACity> PendingRegionMergeFrom = new List<ACity>();
    public List<ACity> PendingRegionMergeTo = new List<ACity>();

    // Tile count per transport region ID
    public Dictionary<int, int> TransportRegionNumTiles = new Dictionary<int, int>();
    // Move cost adjustment per terrain type ID
    public Dictionary<string, float> TerrainMoveCostAdjustCache = new Dictionary<string, float>();

    // Reused query buffers
    public List<string> TempDomainRewardQueryList = new List<string>();
    public List<AGameDataEntry> TempEntityTrackingQuery = new List<AGameDataEntry>();
    public List<AGameDataEntry> TempGameDataEntryList = new List<AGameDataEntry>();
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

    public void AddDeck(ADeck deck) {
      Decks.Add(deck);
    }

    public ADeck GetDeck(string deckName) {
      foreach (ADeck d in Decks) {
        if (d.DeckName == deckName) {
          return d;
        }
      }
      return null;
    }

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
      reminderType = default(PlayerReminderType);
      keyID = null;
      if (string.IsNullOrEmpty(reminderKey)) {
        return false;
      }
      int idx = reminderKey.IndexOf('-');
      if (idx < 0 || !Enum.TryParse(reminderKey.Substring(0, idx), out reminderType)) {
        return false;
      }
      keyID = reminderKey.Substring(idx + 1);
      return true;
    }

    // ---- Game values ----

    public string GetGameValueInternalName(string gameValName) {
      return GetGameValueInternalName(gameValName, AGame.cGameValBase);
    }

    /// <summary>
    /// Game data key of a game value part: "GameVal-&lt;name&gt;-&lt;part&gt;" (part: Base, Variance, IsInt).
    /// </summary>
    public string GetGameValueInternalName(string gameValName, string valuePart) {
      if (gameValName.StartsWith("#")) {
        gameValName = gameValName.Remove(0, 1);
      }
      return cGameValRootKey + gameValName + "-" + valuePart;
    }

    public float GetGameValue(string gameValName) {
      return GetGameValue(gameValName, false, true, 0f);
    }

    public float GetGameValue(string gameValName, bool includeVariance, bool warnIfMissing = true, float defaultVal = 0f) {
      float val;
      if (TryGetGameValueSpecial(gameValName, out val)) {
        return val;
      }
      if (!TryGetGameValue(gameValName, out val)) {
        if (warnIfMissing) {
          ALogger.LogWarningFormat("GetGameValue: no game value {0} for player {1}", gameValName, PlayerNum);
        }
        return defaultVal;
      }
      if (includeVariance && GetGameValueVariance(gameValName) != 0f) {
        throw new NotImplementedException("unwritten: APlayer.GetGameValue");
      }
      return val;
    }

    public int GetGameValueInt(string gameValName) {
      return GetGameValueInt(gameValName, false, true, 0);
    }

    public int GetGameValueInt(string gameValName, bool includeVariance, bool warnIfMissing = true, int defaultVal = 0) {
      return Mathf.RoundToInt(GetGameValue(gameValName, includeVariance, warnIfMissing, defaultVal));
    }

    /// <summary>
    /// Highest value the game value can take: base plus variance.
    /// </summary>
    public float GetGameValueMax(string gameValName) {
      return GetGameValue(gameValName, false, true, 0f) + GetGameValueVariance(gameValName);
    }

    public bool GetAsFloatOrGameValue(string rawText, bool includeVariance, out float floatVal) {
      throw new NotImplementedException("unwritten: APlayer.GetAsFloatOrGameValue");
    }

    public bool GetAsFloatOrGameValue(string rawText, bool includeVariance, AEntity effectExecutor, out float floatVal) {
      throw new NotImplementedException("unwritten: APlayer.GetAsFloatOrGameValue");
    }

    /// <summary>
    /// Sets the base values of the game values in the wrapper (dev config overrides).
    /// </summary>
    public void OverrideGameDataValues(AGameValuesWrapper overrides) {
      if (overrides == null || overrides.Entries == null) {
        return;
      }
      AGameData gameData = gameObject.GetComponent<AGameData>();
      foreach (AGameValueEntry entry in overrides.Entries) {
        gameData.SetBaseValue(GetGameValueInternalName(entry.Name, AGame.cGameValBase), entry.Base, true);
        if (entry.Variance != 0f) {
          gameData.SetBaseValue(GetGameValueInternalName(entry.Name, AGame.cGameValVariance), entry.Variance, true);
        }
        if (entry.IsInt) {
          gameData.SetBaseValueAsBool(GetGameValueInternalName(entry.Name, AGame.cGameValIsInt), true);
        }
      }
    }

    public float GetProjectedResource(string resKey) {
      throw new NotImplementedException("unwritten: APlayer.GetProjectedResource");
    }

    public float GetInterestIncomeFactor(string resKey, out float maxAmount) {
      throw new NotImplementedException("unwritten: APlayer.GetInterestIncomeFactor");
    }

    public float GetCultureMeterMax() {
      throw new NotImplementedException("unwritten: APlayer.GetCultureMeterMax");
    }

    // ---- Identity and display ----

    public bool IsReal() {
      throw new NotImplementedException("unwritten: APlayer.IsReal");
    }

    public bool IsVisualized() {
      throw new NotImplementedException("unwritten: APlayer.IsVisualized");
    }

    public bool IsSplinterPlayer(int fromPlayerNum) {
      AGameData gd = GetComponent<AGameData>();
      return gd.GetFloatValueAsBool(cIsSplinterPlayer) && gd.GetFloatValueAsInt(cSplinterPlayerOrigin) == fromPlayerNum;
    }

    public string GetDisplayName() {
      throw new NotImplementedException("unwritten: APlayer.GetDisplayName");
    }

    public Sprite GetFlagSprite() {
      throw new NotImplementedException("unwritten: APlayer.GetFlagSprite");
    }

    public Color GetPlayerColor(bool secondary) {
      throw new NotImplementedException("unwritten: APlayer.GetPlayerColor");
    }

    public string GetTagExpansionText(string tag, TagExpansionFormatType format, out int resultsCount) {
      throw new NotImplementedException("unwritten: APlayer.GetTagExpansionText");
    }

    public void UpdatePhase(int turnCount, GamePhase currPhase) {
      throw new NotImplementedException("unwritten: APlayer.UpdatePhase");
    }

    public void ActivePlayerUpdate() {
      throw new NotImplementedException("unwritten: APlayer.ActivePlayerUpdate");
    }

    public void ResetTurnTemps() {
      throw new NotImplementedException("unwritten: APlayer.ResetTurnTemps");
    }

    public void DetermineElimination() {
      throw new NotImplementedException("unwritten: APlayer.DetermineElimination");
    }

    public void CaptureUndo() {
      throw new NotImplementedException("unwritten: APlayer.CaptureUndo");
    }

    // ---- Diplomacy ----

    public static bool CompareRelationships(DiplomaticRelationship a, DiplomaticRelationship b, EffectOperator op) {
      return ACardOperatorInfo.CheckOperator((int)a, (int)b, op);
    }

    public string GetRelationshipValueKey(int fromPlayerNum, int toPlayerNum) {
      return string.Format("{0}-{1}-{2}", cPlayerRelationship, fromPlayerNum, toPlayerNum);
    }

    public float GetRelationshipValue(int otherPlayerNum, System.Text.StringBuilder tooltip = null) {
      throw new NotImplementedException("unwritten: APlayer.GetRelationshipValue");
    }

    public DiplomaticRelationship GetDiplomaticRelationship(int otherPlayerNum) {
      throw new NotImplementedException("unwritten: APlayer.GetDiplomaticRelationship");
    }

    public void SetDiplomaticRelationship(int otherPlayerNum, DiplomaticRelationship relationship, bool notify, bool fromTreaty = false) {
      throw new NotImplementedException("unwritten: APlayer.SetDiplomaticRelationship");
    }

    public bool CheckRelationships(AEntity ent, PlayerRelationshipQuery query, PlayerRelationshipQuery query2) {
      throw new NotImplementedException("unwritten: APlayer.CheckRelationships");
    }

    public bool HasDiscoveredPlayer(int otherPlayerNum, out int metTurn) {
      throw new NotImplementedException("unwritten: APlayer.HasDiscoveredPlayer");
    }

    public void SetDiscoveredPlayer(int otherPlayerNum, bool discovered) {
      throw new NotImplementedException("unwritten: APlayer.SetDiscoveredPlayer");
    }

    public bool HasEmbassy(int otherPlayerNum) {
      return GetComponent<AGameData>().GetFloatValueAsBool(cHasEmbassy + "-" + otherPlayerNum);
    }

    public bool IsAtWar() {
      throw new NotImplementedException("unwritten: APlayer.IsAtWar");
    }

    public void SetLastTurnAtPeace() {
      throw new NotImplementedException("unwritten: APlayer.SetLastTurnAtPeace");
    }

    public float GetTotalWarUnrest() {
      throw new NotImplementedException("unwritten: APlayer.GetTotalWarUnrest");
    }

    // ---- Messages ----

    public APlayerMessage GetPlayerMessage(int messageID) {
      throw new NotImplementedException("unwritten: APlayer.GetPlayerMessage");
    }

    public void SetActivePlayerMessage(int messageID) {
      throw new NotImplementedException("unwritten: APlayer.SetActivePlayerMessage");
    }

    public void ClearActivePlayerMessage() {
      throw new NotImplementedException("unwritten: APlayer.ClearActivePlayerMessage");
    }

    // ---- Techs and ages ----

    public string GetAge() {
      throw new NotImplementedException("unwritten: APlayer.GetAge");
    }

    public int GetAgeNumber(bool zeroBased = false) {
      throw new NotImplementedException("unwritten: APlayer.GetAgeNumber");
    }

    public ACard GetSelectedAgeAdvance(int ageNumber) {
      throw new NotImplementedException("unwritten: APlayer.GetSelectedAgeAdvance");
    }

    public bool HasResearched(ACard tech) {
      throw new NotImplementedException("unwritten: APlayer.HasResearched");
    }

    public bool HasResearched(string techID) {
      throw new NotImplementedException("unwritten: APlayer.HasResearched");
    }

    public bool HasCompletedTech(ACard tech) {
      throw new NotImplementedException("unwritten: APlayer.HasCompletedTech");
    }

    public void SetResearched(string techID) {
      throw new NotImplementedException("unwritten: APlayer.SetResearched");
    }

    public List<string> GetAllCompletedTechs() {
      throw new NotImplementedException("unwritten: APlayer.GetAllCompletedTechs");
    }

    public float GetTechProgress(ACard tech, bool includeIncome) {
      throw new NotImplementedException("unwritten: APlayer.GetTechProgress");
    }

    public float GetTechProgress(ACard tech, out int turnCount, out float techRate, out float techCost) {
      throw new NotImplementedException("unwritten: APlayer.GetTechProgress");
    }

    public float GetTechPointsForTech(ACard tech) {
      throw new NotImplementedException("unwritten: APlayer.GetTechPointsForTech");
    }

    public bool CheckUnlock(string unlockKey) {
      throw new NotImplementedException("unwritten: APlayer.CheckUnlock");
    }

    public void UnlockEntity(string entityTypeID) {
      throw new NotImplementedException("unwritten: APlayer.UnlockEntity");
    }

    public bool IsTileTypeHidden(string tileTypeID) {
      throw new NotImplementedException("unwritten: APlayer.IsTileTypeHidden");
    }

    public List<ACard> GetStartupBonusCards() {
      throw new NotImplementedException("unwritten: APlayer.GetStartupBonusCards");
    }

    public void RecomputeSimDeckValues() {
      throw new NotImplementedException("unwritten: APlayer.RecomputeSimDeckValues");
    }

    public void CheckTrigger(string triggerKey, AEntity source, bool notify) {
      throw new NotImplementedException("unwritten: APlayer.CheckTrigger");
    }

    // ---- Culture powers ----

    public bool CanUseCulturePower(ACulturePower power) {
      throw new NotImplementedException("unwritten: APlayer.CanUseCulturePower");
    }

    public string GetCanUseCulturePowerFailureText(ACulturePower power) {
      throw new NotImplementedException("unwritten: APlayer.GetCanUseCulturePowerFailureText");
    }

    public bool CheckPowerCooldown(ACulturePower power, out int cooldownRemaining) {
      throw new NotImplementedException("unwritten: APlayer.CheckPowerCooldown");
    }

    public float GetCultureUpkeepRegionProgressiveCost(int regionCount) {
      throw new NotImplementedException("unwritten: APlayer.GetCultureUpkeepRegionProgressiveCost");
    }

    public void UpdateCultureCosts() {
      throw new NotImplementedException("unwritten: APlayer.UpdateCultureCosts");
    }

    // ---- Economy and cities ----

    public void ComputeUpkeep() {
      throw new NotImplementedException("unwritten: APlayer.ComputeUpkeep");
    }

    public void ComputeCityCount() {
      throw new NotImplementedException("unwritten: APlayer.ComputeCityCount");
    }

    public void ComputeTotalPopulation(bool notify) {
      throw new NotImplementedException("unwritten: APlayer.ComputeTotalPopulation");
    }

    public void GetPopulationByReligion(string religionID, bool includeVassals, out float religionPop, out float totalPop) {
      throw new NotImplementedException("unwritten: APlayer.GetPopulationByReligion");
    }

    public bool CanReleaseRegions() {
      throw new NotImplementedException("unwritten: APlayer.CanReleaseRegions");
    }

    public bool CanRush(PlayerRushType rushType, out string failureText) {
      throw new NotImplementedException("unwritten: APlayer.CanRush");
    }

    public void GetRushCost(AEntityInfo entityInfo, float progress, ACity city, out string costResource, out float costValue) {
      throw new NotImplementedException("unwritten: APlayer.GetRushCost");
    }

    public List<AEntityInfo> GetPossibleBuildsLight(bool includeLocked, bool includeUnits, bool includeBuildings) {
      throw new NotImplementedException("unwritten: APlayer.GetPossibleBuildsLight");
    }

    public List<AEntityInfoCollectionEntry> GetPossibleBuilds(string withTag, bool includeCurrent, ALocation atLocation, UpgradeFilterType upgradeFilter, ProductionFilter productionFilter, bool includeLocked, bool includeHidden, bool includeDividers, bool ignoreCosts) {
      throw new NotImplementedException("unwritten: APlayer.GetPossibleBuilds");
    }

    public Dictionary<string, ATradeSource> GetTradeImportSources() {
      throw new NotImplementedException("unwritten: APlayer.GetTradeImportSources");
    }

    public void ResetTradeCache() {
      throw new NotImplementedException("unwritten: APlayer.ResetTradeCache");
    }

    public void UpdateIncomeBuffs() {
      throw new NotImplementedException("unwritten: APlayer.UpdateIncomeBuffs");
    }

    public void UpdateInterestBuff() {
      throw new NotImplementedException("unwritten: APlayer.UpdateInterestBuff");
    }

    public void UpdateResourceProjectionsInAllCities(bool fullRefresh = false) {
      throw new NotImplementedException("unwritten: APlayer.UpdateResourceProjectionsInAllCities");
    }

    public void UpdateGoodsEconomyInAllCities() {
      throw new NotImplementedException("unwritten: APlayer.UpdateGoodsEconomyInAllCities");
    }

    // ---- Map and movement ----

    public ATileCoord GetSafeSpawnLocation() {
      throw new NotImplementedException("unwritten: APlayer.GetSafeSpawnLocation");
    }

    public MovementType GetTransportLoadType() {
      throw new NotImplementedException("unwritten: APlayer.GetTransportLoadType");
    }

    public float GetMoveCost(AEntityCharacter forUnit, int toTileHash) {
      throw new NotImplementedException("unwritten: APlayer.GetMoveCost");
    }

    public void UpdateMoveCost(int tileHash, float moveCost) {
      throw new NotImplementedException("unwritten: APlayer.UpdateMoveCost");
    }

    public float SetOrUpdateOnscreenCenterCheckCoord(ATileCoord coord) {
      throw new NotImplementedException("unwritten: APlayer.SetOrUpdateOnscreenCenterCheckCoord");
    }

    public void RefreshRevealedExtents() {
      throw new NotImplementedException("unwritten: APlayer.RefreshRevealedExtents");
    }

    // ---- Save ----

    public void Capture(APlayerState state) {
      throw new NotImplementedException("unwritten: APlayer.Capture");
    }

    public void Apply(APlayerState state) {
      throw new NotImplementedException("unwritten: APlayer.Apply");
    }

    public void CaptureCulturePowers(List<ACulturePower> powers) {
      throw new NotImplementedException("unwritten: APlayer.CaptureCulturePowers");
    }

    public void ApplyCulturePowers(List<ACulturePower> powers) {
      throw new NotImplementedException("unwritten: APlayer.ApplyCulturePowers");
    }

    public void PostLoad() {
      throw new NotImplementedException("unwritten: APlayer.PostLoad");
    }

    #endregion
  }
}
