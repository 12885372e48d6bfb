/*
 * Paces events shown during upkeep phases. Producers queue entities with AddActivity, and Update
 * takes one entry at a time: it optionally points the camera at the entity, then waits a focus
 * time before the next. NextActivityTime is the shared clock, and 0 means idle. Once the queue is
 * empty in an upkeep or post-production phase, the manager advances the single-player phase after
 * the card queue check passes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ElveNo {
  public class AEntityActivityEntry {
    public AEntity Entity;
    public EntityActivityDelegate Callback;
    public bool LookAt = true;
  }

  public class AActivityManager : MonoBehaviour, IPhaseUpdater {

    public static float cDefaultFocusTime = 2.0f;

    /// <summary>
    /// Per-entity game data key holding a one-shot focus time, consumed when that entity's activity
    /// is shown.
    /// </summary>
    public static string cActivityFocusTime = "ActivityFocusTime";
    public static string cQuickFocus = "QuickFocus";

    public static AActivityManager Instance;

    protected List<AEntityActivityEntry> PendingActivities = new List<AEntityActivityEntry>();
    /// <summary>
    /// Absolute Time.fixedTime at which the next entry is handled. 0 stops all processing in
    /// Update.
    /// </summary>
    protected float NextActivityTime;

    //
    // Unity script lifespan
    //

    public void Start() {

      // Instance is set in Start, so other scripts' Awake methods cannot rely on it.
      AActivityManager.Instance = this;

      AGame.Instance.AddPhaseUpdater(this);
    }

    public void Update() {

      if (this.NextActivityTime == 0) { 
        return;
      }

      if (Time.fixedTime >= this.NextActivityTime) {

        if (this.PendingActivities.Count == 0) { 

          ALogger.LogSpamStatus("UPDATE AActivityManager A");
          //Ready to advance to the  next game phase

          //Game phases
          if (AGame.Instance.CurrentPhase == GamePhase.cPhaseTileUpkeep ||
              AGame.Instance.CurrentPhase == GamePhase.cPhaseMapUpkeep ||
              AGame.Instance.CurrentPhase == GamePhase.cPhasePostProduction) {

            //We want to show card plays before the upkeep phase ends and we move on to the next one
            if (!AGame.Instance.CheckCardQueue()) {
              this.NextActivityTime = 0; //Stop monitoring
              AGame.Instance.NextPhaseSinglePlayer("ActivityManager");
            }
          } else {
            //Other phases might want to monitor for new activity, maybe combat

            this.NextActivityTime = 0; //Stop monitoring
          }

          ALogger.LogSpamStatus("UPDATE AActivityManager B");
          return; //Stop monitoring
        }

        ALogger.LogSpamStatus("UPDATE AActivityManager C");

        AEntity ent = this.PendingActivities[0].Entity;

        float timeForFocus = 0.0f;
        // A negative callback result uses this huge delay, which in practice waits until
        // ShowNextActivity cuts it short.
        float timeForInstant = 10000000000.0f;

        ALocation lookLoc = null;
        if (this.PendingActivities[0].LookAt) {
          lookLoc = ent.CurrentLoc;
          timeForFocus = cDefaultFocusTime;
        }

        if (this.PendingActivities[0].Callback != null) {
          // Callback result: positive replaces the focus time, negative waits indefinitely, zero
          // keeps the default. With LookAt and no callback, the default is 2 seconds.
          float ret = this.PendingActivities[0].Callback(ent);

          if (ret > 0.0f) {
            timeForFocus = ret;
          }

          if (ret < 0.0f) {
            timeForFocus = timeForInstant;
          }
        }

        //Check if Entity has a FocusTime applied by cards
        AGameData entData = ent.GetComponent<AGameData>();
        float entTimeForFocus = entData.GetFloatValue(cActivityFocusTime, 0.0f);
        // A card-applied focus time overrides everything except the indefinite wait, and is reset
        // to 0 so it applies only once.
        if (entTimeForFocus > 0.0f && timeForFocus < timeForInstant) {
          timeForFocus = entTimeForFocus;
          entData.SetBaseValue(cActivityFocusTime, 0.0f);
        }

        //Check player adjustment
        if (AGame.Instance.GetComponent<AGameData>().GetFloatValueAsBool(cQuickFocus)) {
          // Quick focus overrides even the indefinite wait. At 0.01 seconds it also falls below
          // the 0.5 threshold, so the camera is not moved.
          timeForFocus = 0.01f;
        }

        float timeForSamePosition = 0.5f;
        if (lookLoc != null && timeForFocus >= timeForSamePosition) { 
          float interpTime = AInputHandler.Instance.GetDefaultCameraInterpolationTime();
          AInputHandler.Instance.CameraLookAt(lookLoc, interpTime);
        }

        this.NextActivityTime = Time.fixedTime + timeForFocus;
        // The entry is removed only after its callback has run and its delay has been set.
        this.PendingActivities.RemoveAt(0);

        ALogger.LogSpamStatus("UPDATE AActivityManager D");
      }
    }

    //
    // Activty API
    //

    public void AddActivity(AEntity e, EntityActivityDelegate entDel, bool shouldLookAt) {

      AEntityActivityEntry entry = new AEntityActivityEntry();
      entry.Callback = entDel;
      entry.Entity = e;
      entry.LookAt = shouldLookAt;

      this.PendingActivities.Add(entry);

      // Only an idle manager is restarted, so queuing more entries does not push back a wait
      // already in progress.
      if (NextActivityTime == 0) {
        NextActivityTime = Time.fixedTime + 0.01f; //Starts when something is in queue
      }
    }

    public bool HasActivityPending() {
      
      if (this.NextActivityTime > 0) {
        return true; //Still in upkeep, or other activities detected
      }

      return false;
    }

    public void ShowNextActivity() { 
    
      // Shortens the current wait to one short tick, but never wakes an idle manager.
      if (this.NextActivityTime != 0) { 
        this.NextActivityTime = Time.fixedTime + 0.01f;
      }
    }

    //IPhaseUpdater

    public void UpdatePhase(int turnCount, GamePhase currPhase) {

      // Monitoring starts in these phases even with an empty queue, so this manager is what moves
      // them on to the next phase.
      if (currPhase == GamePhase.cPhaseTileUpkeep ||
          currPhase == GamePhase.cPhaseMapUpkeep ||
          currPhase == GamePhase.cPhasePostProduction) {

        //Activity Setting
        NextActivityTime = Time.fixedTime + 0.001f;
      }
    }

  }
}
