/*
 * Tracks Steam achievements for local single-player games. Definitions load once from an XML asset
 * into Info, keyed by ID, while Status is filled lazily with each ID's platform-completed flag.
 * Game events call the On* handlers, which route through EvaluateAchievements with an achievement
 * type and a payload string. That method tests every definition of that type with
 * CheckAchievementComplete and grants the matches through the Steam manager. Everything must run
 * after Awake has loaded the definitions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace ElveNo {
  public class AAchievementManager : MonoBehaviour {

    public static AAchievementManager Instance;

    public static string cGameOverResultLose = "LOSE";

    public TextAsset InfoXML;

    //
		// Unity script lifespan
    //

		void Awake() {

			// A second copy destroys itself before Setup, so the existing Instance keeps its
			// loaded definitions and cached statuses.
			if (Instance != null) {
				Destroy(gameObject);
				return;
			}

			Instance = this;
			DontDestroyOnLoad(gameObject);
			Setup();
		}

		/// <summary>
		/// Filled lazily by GetStatus. Each entry caches whether the platform already reports the
		/// achievement as done, so Steam is queried at most once per ID.
		/// </summary>
		protected Dictionary<string, AAchievementStatus> Status = new Dictionary<string, AAchievementStatus>();
		protected Dictionary<string, AAchievementInfo> Info = new Dictionary<string, AAchievementInfo>(); 

		public void Setup() {

			LoadInfo();
    }

    //
    // Data
    //

    protected void LoadInfo() {

      XmlSerializer serializer = new XmlSerializer(typeof(List<AAchievementInfo>));

      List<AAchievementInfo> list;

      // The asset must hold a serialized list of AAchievementInfo; the cast to List yields null if
      // it does not.
      using (Stream reader = AGame.GenerateStreamFromString(this.InfoXML.text)) {
        list = serializer.Deserialize(reader) as List<AAchievementInfo>;
      }

      // Clearing first lets Setup run again without duplicates. Two definitions sharing an ID
      // still make Add throw partway through the list.
      this.Info.Clear();

      for (int i = 0; i < list.Count; i++) {
        AAchievementInfo info = list[i] as AAchievementInfo;

        this.Info.Add(info.ID, info);
      }
    }

    public AAchievementInfo GetInfo(string achID) { 
			if (this.Info.ContainsKey(achID)) {
				return this.Info[achID];
      }

      ALogger.LogWarning("Could not get achievement info for " + achID);
      return null;
    }

    /// <summary>
    /// Creates and caches a status on first request. Later calls return the cached object, so
    /// setting CompletedOnPlatform on it persists.
    /// </summary>
    public AAchievementStatus GetStatus(string achID) { 
			if (this.Status.ContainsKey(achID)) {
				return this.Status[achID];
			}

      AAchievementStatus achStatus = new AAchievementStatus();
      achStatus.ID = achID;
      achStatus.CompletedOnPlatform = CheckPlatformComplete(achID);

      this.Status.Add(achID, achStatus);

      return achStatus;
    }

		protected bool CheckPlatformComplete(string achID) {
      // Without a Steam manager every achievement counts as not completed, and
      // GrantAchievementOnPlatform cannot grant either.
      if (ASteamManager.Instance == null) {
        return false;
      }

			return ASteamManager.Instance.GetAchievementComplete(achID);
    }

    //
		// Evaluation
    //

		public void EvaluateAchievements(APlayer plr, AAchievementType checkType, string checkPayload) {
      // Achievements are never evaluated in online games.
      if (ANetworkManager.CheckIsOnline()) {
        return;
      }

      // A null player passes this check, which is how events without a player, such as custom
      // nations or glitches, get evaluated.
      if (plr != null) {
        if (plr.PlayerType != APlayerType.PT_Human) {
          return; //Only for the Local player, not the AI Players
        }
      }

      var allKeys = this.Info.Keys;

      // Steps run from cheapest to costliest: skip already-granted IDs, then other types, and only
      // then run the type-specific completion check.
      foreach (var id in allKeys) {
        AAchievementStatus achStatus = GetStatus(id);
        if (achStatus.CompletedOnPlatform == true) {
          continue;
        }

        AAchievementInfo achInfo = GetInfo(id);
        if (achInfo == null) { 
          continue;
        }
        
        if (achInfo.AchievementType != checkType) { 
          continue;
        }

        bool isComplete = CheckAchievementComplete(achInfo, plr, checkPayload);
        if (isComplete == false) {
          continue;
        }

        //LOGIC to actually grant achievement is here
        bool ok = GrantAchievementOnPlatform(achInfo);
        // Only a successful grant marks the status, so a failed grant is tried again the next time
        // a matching event arrives.
        if (ok == true) {
          achStatus.CompletedOnPlatform = true;
        }
      }
    }

    public bool ForceGrantAchievement(string achID) {

      AAchievementInfo achInfo = this.GetInfo(achID);
      if (achInfo == null) { 
        ALogger.LogWarning("Could not find achievement ID " + achID);
        return false;
      }

      AAchievementStatus achStatus = this.GetStatus(achID);
      //LOGIC to actually grant achievement is here
      bool ok = GrantAchievementOnPlatform(achInfo);
      if (ok == true) {
        achStatus.CompletedOnPlatform = true;
      }

      // Returns true whenever the ID is known, whatever GrantAchievementOnPlatform returned.
      return true;
    }

    protected bool GrantAchievementOnPlatform(AAchievementInfo achInfo) {
      string steamID = achInfo.SteamID;
      // An empty SteamID in the definition falls back to the achievement's own ID as the Steam API
      // name.
      if (string.IsNullOrEmpty(steamID)) { 
        steamID = achInfo.ID;
      }

      bool granted = false;
      if (ASteamManager.Instance != null) {
        ASteamManager.Instance.SetAchievement(steamID, true);
        granted = true;
      }

      return granted;
    }

		protected bool CheckAchievementComplete(AAchievementInfo achInfo, APlayer plr, string checkPayload) {

      AAchievementType achType = achInfo.AchievementType;

      switch (achType) {
        case AAchievementType.AT_Age:
        case AAchievementType.AT_VictoryKey:
        case AAchievementType.AT_Glitch: {
          // An exact string match of event payload and definition payload is required. A null
          // definition payload makes CompareTo return 1, so it never matches.
          if (checkPayload.CompareTo(achInfo.Payload) == 0) {
            return true;
          }
          break;
        }

        case AAchievementType.AT_VictoryDifficulty: {

          string actionPlayersString;
          string diffString;
          // The payload is "count,difficulty". For "3,2", at least 3 players at difficulty level 2
          // (cast to AIDifficultyLevel) are needed. If either part fails to parse, the result is
          // false.
          AGame.Split(achInfo.Payload, ',', out actionPlayersString, out diffString);
          int actionPlayersNeeded;
          int diffPlayersNeeded;
          if (int.TryParse(actionPlayersString, out actionPlayersNeeded)) {
            if (int.TryParse(diffString, out diffPlayersNeeded)) {
              AIDifficultyLevel diffLevel = (AIDifficultyLevel)diffPlayersNeeded;
              int actualPlayers = AGame.Instance.GetPlayerCountByAIDifficulty(diffLevel, false);
              if (actualPlayers >= actionPlayersNeeded) {
                return true;
              }
            }
          }

          break;
        }

        case AAchievementType.AT_VictorySpeed : {

          int requiredTurns;
          // The payload is a maximum turn count. With "100", winning on turn 85 completes it and
          // turn 101 does not.
          if (int.TryParse(achInfo.Payload, out requiredTurns)) { 
            int currTurnCount = AGame.Instance.TurnCount;
            if (currTurnCount <= requiredTurns) {
              return true;
            }
          }

          break;
        }

        case AAchievementType.AT_AgeList : {

          // Every listed age must have been chosen. If the split yields no IDs, the flag is never
          // cleared and the achievement counts as complete.
          List<string> ageIDList = AGame.Split(achInfo.Payload, ',');
          bool allAgesChosen = true;
          foreach (string ageID in ageIDList) {
            if (ATechManager.Instance.IsChosenAge(ageID) == false) { 
              allAgesChosen = false;
              break;
            }
          }

          if (allAgesChosen) {
            return true;
          }

          break;
        }

        case AAchievementType.AT_Lose: 
        case AAchievementType.AT_CreateReligion:
        case AAchievementType.AT_CreateFaction: 
        case AAchievementType.AT_Expedition: 
        case AAchievementType.AT_CustomNation: {
          // These types complete as soon as the matching event fires. The filtering happens in the
          // On* handlers and in EvaluateAchievements.
          return true; //No further data required, it's the action that is required
        }

        default :
          ALogger.LogWarning(string.Format("Cannot evaluate achievement type {0}!", achInfo.AchievementType));
          break;
      }

			return false;
		}

    //
    // Debug
    //

    public void ResetAllAchievements() {

      // Only statuses already created are cleared. Steam is then reset for every achievement.
      var allKeys = this.Status.Keys;

      foreach (var key in allKeys) {
        AAchievementStatus achStatus = this.Status[key];
        ALogger.Log("Reset achievement " + key);

        achStatus.CompletedOnPlatform = false;
      }
     
      if (ASteamManager.Instance != null) { 
        ASteamManager.Instance.ResetAllAchievements();
      }
    }

    public List<string> DumpAchievementStatus() {
      List<string> dump = new List<string>();

      var allKeys = this.Info.Keys;

      foreach (var key in allKeys) {
        AAchievementInfo achInfo = this.Info[key];

        // Calls GetStatus rather than reading Status, so dumping also creates and caches a status
        // for every definition.
        AAchievementStatus status = this.GetStatus(key);
        string dumpStr = string.Format("{0}: platform={1}", achInfo.ID, status.CompletedOnPlatform);
        dump.Add(dumpStr);
      }

      return dump;
    }

    //
    // Event evaluations
    //

    public void OnTimelineAgeFirstSet(APlayer plr, string ageID) {

      // The age list is checked for the visualized player, while the single-age check uses the
      // player who set the age.
      APlayer localPlr = AGame.Instance.GetVisualizedPlayer();
      EvaluateAchievements(localPlr, AAchievementType.AT_AgeList, "");
      EvaluateAchievements(plr, AAchievementType.AT_Age, ageID);
    }

    public void OnGameOver(string resultKey) {

      APlayer localPlr = AGame.Instance.GetVisualizedPlayer();

      string resultVictory;
      string resultType;
      // Only the part before the first '-' decides between losing and winning. The victory-key
      // check still receives the whole key, so definition payloads must match the full key.
      AGame.Split(resultKey, '-', out resultVictory, out resultType);

      if (resultVictory.CompareTo(AAchievementManager.cGameOverResultLose) == 0) {
        EvaluateAchievements(localPlr, AAchievementType.AT_Lose, "");
      }
      else {
        //LOGIC for achievements as victories
        //Looking for Victory stats as well
        EvaluateAchievements(localPlr, AAchievementType.AT_VictoryKey, resultKey);
        EvaluateAchievements(localPlr, AAchievementType.AT_VictoryDifficulty, "");
        EvaluateAchievements(localPlr, AAchievementType.AT_VictorySpeed, ""); 
      }
    }

    public void OnReligionCreated(APlayer plr) {
      EvaluateAchievements(plr, AAchievementType.AT_CreateReligion, "");
    }

    public void OnFactionJoined(APlayer plr) { 
 
      string factionID = plr.GetFaction();
      int currentMembers = AGame.Instance.GetFactionPlayerCount(factionID);

      // A count of 1 right after joining means this player is the faction's only member, so
      // joining counts as creating it.
      if (currentMembers == 1) { 
        EvaluateAchievements(plr, AAchievementType.AT_CreateFaction, "");
      }
    }

    public void OnExpeditionCompleted(APlayer plr) {
      EvaluateAchievements(plr, AAchievementType.AT_Expedition, "");
    }

    public void OnCustomNationCreated() {
      EvaluateAchievements(null, AAchievementType.AT_CustomNation, "");
    }

    public void OnGlitchRevealed(int glitchID) {
      EvaluateAchievements(null, AAchievementType.AT_Glitch, glitchID.ToString());
    }
  }
}
