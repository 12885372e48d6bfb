/*
 * Tracks the game's alerts in two stores: a current list for alerts being shown, and per-player
 * pending lists for alerts held until that player's turn. Alerts enter through
 * CreateGameAlert/AddSafe, which deduplicate and drop suppressed help topics, or through
 * AddPendingGameAlert, which routes by player and phase. HandlePendingAlerts later moves a
 * player's pending alerts into the current list. ClearAllAlerts sends persistent current alerts
 * back to pending so they return on a later turn. Help "don't show" choices live in
 * AOptionsManager under keys built from a shared prefix, and Capture/Apply turn both stores into
 * AGameAlertState lists and back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ElveNo
{
    /// <summary>
    /// A single scene instance reached through the static Instance; the callers in this class
    /// assume that Awake has already run.
    /// </summary>
    public class AAlertManager : MonoBehaviour
    {
        /// <summary>
        /// Registers this component as the global instance; if several exist, the last one to wake
        /// replaces the others.
        /// </summary>
        public void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Returns true when an alert must not enter the current list; only help-topic alerts can
        /// be filtered, and any other type returns false.
        /// </summary>
        public bool ShouldFilterGameAlert( AGameAlert checkAlert )
        {
            // Assuming this check only applies to help topics...
            if (checkAlert.AlertType == AGameAlertType.GAT_HelpTopic)
            {
                // The global help option defaults to false when it is unset, so help alerts stay
                // hidden until the option is turned on.
                if (AOptionsManager.Instance.GetBoolValue(AOptionsManager.cOptionShowHelpAlerts, false) == false)
                {
                    return true;
                }
                
                
                // The per-topic key is the shared prefix plus the card ID, so each help topic is
                // muted on its own.
                string keyStr = GetDontShowOptionsKey(checkAlert.TargetCardID);
                bool checkBool = AOptionsManager.Instance.GetBoolValue(keyStr, false);
                if (checkBool == true)      // User has explicitly said 'do not show me this Help for the duration of the game' 
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Game alert factory
        /// </summary>
        /// <param name="autoAdd">Automatically adds to AlertManager</param>
        public AGameAlert CreateGameAlert( AGameAlertSeverity sev, AGameAlertType alertType, int playerNum, bool autoAdd, bool filterDuplicates, string cardID = "" )
        {
            // Alerts are always built here, even when autoAdd is false, so callers can fill in
            // more fields before adding the alert themselves.
            AGameAlert newAlert = new AGameAlert();
            newAlert.Severity = sev;
            newAlert.AlertType = alertType;
            newAlert.PlayerNum = playerNum;
            // An empty or null cardID leaves TargetCardID at the value AGameAlert gives it by
            // default.
            if( !string.IsNullOrEmpty( cardID ) )
            {
                newAlert.TargetCardID = cardID;
            }

            // The method returns newAlert whatever AddSafe did with it, so the caller cannot tell
            // whether it was added, matched to an existing duplicate, or filtered.
            if( autoAdd )
            {
                AddSafe( newAlert, filterDuplicates );
            }

            return newAlert;
        }

        /// <returns>The existing alert if a duplicate is found, null if the alert is filtered, otherwise the added AGameAlert</returns>
        public AGameAlert AddSafe( AGameAlert alert, bool checkDuplicates )
        {
            // Duplicates are found with AGameAlert.IsEqual against the current list only; pending
            // alerts are not searched.
            if (checkDuplicates == true)
            {
                foreach (AGameAlert checkAlert in CurrentAlerts)
                {
                    if (checkAlert.IsEqual(alert) == true)
                    {
                        return checkAlert;       // Duplicate alerts are to be AVOIDED when filter passed into CreateGameAlert()
                    }
                }
            }

            // The topic goes into the visualized player's help history before the filter runs, so
            // it is recorded even when the alert is suppressed.
            if( alert.AlertType == AGameAlertType.GAT_HelpTopic )
            {
                AGame.Instance.GetVisualizedPlayer().AddHelpTopicToHistory(alert.TargetCardID);
            }

            if (ShouldFilterGameAlert(alert) == true)        // Don't add filtered alerts
            {
                return null;
            }

            // An alert reaches the list only after passing both the duplicate check and the
            // filter.
            CurrentAlerts.Add( alert );
            return alert;
        }

        /// <summary>
        /// Checks to see if game phase is PlayerAction.  If so, adds to current alerts.  Otherwise creates a
        /// pending alert for processing by current player when game phase transitions back to PlayerAction.
        /// </summary>
        public AGameAlert AddPendingGameAlert( AGameAlertSeverity sev, AGameAlertType alertType, int playerNum, bool autoAdd = true, bool filterDuplicates = false )
        {
            // Only want to add to direct list if it's the current player. Otherwise 'pending'.
            if( playerNum == AGame.Instance.GetCurrentPlayerNum() 
                && AGame.Instance.CurrentPhase == GamePhase.cPhasePlayerAction )
            {
                // The current player during PlayerAction gets an immediate alert through the
                // normal factory, with its IsEqual duplicate check and help filter.
                return CreateGameAlert(sev, alertType, playerNum, autoAdd, filterDuplicates, "");
            }

            // If non-current player, check filter and see if alert already pending; if so, ignore...
            if (filterDuplicates == true)
            {
                // For deferred alerts a match on type and player alone counts as a duplicate,
                // which is looser than IsEqual; an existing current alert is returned in place of
                // a new pending one.
                foreach (AGameAlert checkAlert in CurrentAlerts)
                {
                    if (checkAlert.AlertType == alertType && checkAlert.PlayerNum == playerNum)
                    {
                        return checkAlert;         // Share results with anyone that cares
                    }
                }

                // Within the player's own pending list, a match on type is enough.
                if (PendingAlerts.ContainsKey(playerNum))
                {
                    foreach (AGameAlert checkAlert in PendingAlerts[playerNum])
                    {
                        if (checkAlert.AlertType == alertType)
                        {
                            return checkAlert;
                        }
                    }
                }
            }

            // Add to pending list to be handled when the current player finishes his turn...

            AGameAlert newPendingAlert = new AGameAlert();
            // Pending alerts carry no card ID and do not pass through ShouldFilterGameAlert when
            // they are queued.
            newPendingAlert.Severity = sev;
            newPendingAlert.AlertType = alertType;
            newPendingAlert.PlayerNum = playerNum;

            AddPendingGameAlert(newPendingAlert);

            return newPendingAlert;
        }
        private void AddPendingGameAlert( AGameAlert alert )
        {
            // Creates the player's list the first time that player gets a pending alert; the key
            // stays after the list is emptied.
            int forPlayer = alert.PlayerNum;

            if( !PendingAlerts.ContainsKey( forPlayer ))
            {
                PendingAlerts.Add( forPlayer, new List<AGameAlert>() );
            }

            PendingAlerts[ forPlayer ].Add( alert );
        }
        /// <summary>
        /// Either store can be cleared without the other; with both flags set, persistent alerts
        /// are still emptied, because pending is cleared after they are moved there.
        /// </summary>
        public void ClearAllAlerts(bool clearCurrent, bool clearPending)
        {

            if(clearCurrent == true)
            {
                // Also clear any 'current' alerts that are non-persistent...

                foreach(AGameAlert alert in CurrentAlerts)
                {
                    // Persistent alerts move to their player's pending list without OnAlertClear,
                    // so HandlePendingAlerts will bring them back for that player.
                    if( alert.IsPersistent == true )
                    {
                        AddPendingGameAlert( alert );  // Revert to being 'pending' and resurrect once player finished his turn...
                    }
                    else
                    {
                        alert.OnAlertClear(false);
                    }
                }

                // The list is emptied only after the loop, because changing it during the foreach
                // would throw.
                CurrentAlerts.Clear();
            }

            if (clearPending == true)
            { 
                PendingAlerts.Clear();
            }
        }

        /// <summary>
        /// The alert gets its clear callback with true before it is removed, and the UI panel is
        /// refreshed on every call, so bulk removals refresh once per alert.
        /// </summary>
        public void ClearAlert( AGameAlert a )
        {
            a.OnAlertClear(true);
            CurrentAlerts.Remove(a);
            
            AUIManager.Instance.RefreshAlertPanel();
        }

        public void ClearPendingAlert( AGameAlert removeAlert, int forPlayer )
        {
            // Matching is by reference, not IsEqual; an unknown player or an absent alert is
            // ignored.
            if( PendingAlerts.ContainsKey( forPlayer ))
            {
                for( int i = 0; i < PendingAlerts[forPlayer].Count; ++i )
                {
                    AGameAlert checkAlert = PendingAlerts[ forPlayer][ i ];
                    if( checkAlert == removeAlert )
                    {
                        PendingAlerts[ forPlayer].Remove( checkAlert );
                    }
                }
            }
        }

        /// <summary>
        /// Remove matching event alerts to handled data alert (happens when picking up queued events)
        /// </summary>
        /// <param name="removeAlert"></param>
        /// <param name="forPlayer"></param>
        /// <param name="clearPending">If true, clears from PendingAlert queue</param>
        /// <param name="clearCurrent">If true, clears from CurrentAlerts list</param>
        public void ClearAlertsMatchingDataAlert( ADataAlert removeAlert, int forPlayer, bool clearPending, bool clearCurrent )
        {
            // Go through the queues and remove all event alerts with matching data keys...

            if( clearPending && PendingAlerts.ContainsKey( forPlayer ))
            {
                // Each pending alert's string parameter is split on '|', and the part before it is
                // compared with the data alert's key.
                for( int i = 0; i < PendingAlerts[ forPlayer ].Count; ++i )
                {
                    AGameAlert checkAlert = PendingAlerts[ forPlayer ][ i ];
                    string alertType, alertParam;
                    AGame.Split( checkAlert.TargetStringParam, '|', out alertType, out alertParam );

                    if( alertType == removeAlert.DataKey )
                    {
                        PendingAlerts[ forPlayer ].Remove( checkAlert );
                        // Stepping back after the removal keeps the index on the element that
                        // moved into the freed slot.
                        --i;
                    }
                }
            }

            // Matches are gathered first and removed afterwards; removal here calls neither
            // OnAlertClear nor the panel refresh that ClearAlert performs.
            if( clearCurrent )
            {
                List<AGameAlert> clearAlert = null;
                for( int i = 0; i < CurrentAlerts.Count; ++i )
                {
                    AGameAlert checkAlert = CurrentAlerts[i];
                    string alertType, alertParam;
                    AGame.Split( checkAlert.TargetStringParam, '|', out alertType, out alertParam );

                    if( alertType == removeAlert.DataKey )
                    {
                        if( clearAlert == null )
                        {
                            clearAlert = new List<AGameAlert>();
                        }
                        clearAlert.Add( checkAlert );
                    }
                }

                if( clearAlert != null )
                {
                    foreach( AGameAlert ca in clearAlert )
                    {
                        CurrentAlerts.Remove( ca );
                    }
                }
            }
        }

        /// <summary>
        /// Matches on type and target entity for every player; the matches are gathered first
        /// because ClearAlert removes from the list being walked.
        /// </summary>
        public void ClearAlerts(AGameAlertType alertType, AEntity forEntity)
        {
            List<AGameAlert> removeAlertList = new List<AGameAlert>();
            foreach(AGameAlert checkAlert in CurrentAlerts)
            {
                if (checkAlert.AlertType == alertType && checkAlert.TargetEntity == forEntity)
                {
                    removeAlertList.Add(checkAlert);
                }
            }

            foreach (AGameAlert removeAlert in removeAlertList)
            {
                ClearAlert(removeAlert);
            }
        }

        /// <summary>
        /// Returns the earliest match in insertion order, or null when there is none.
        /// </summary>
        public AGameAlert GetFirstAlert(AGameAlertSeverity matchSev, int playerNum)
        {
            foreach(AGameAlert checkAlert in CurrentAlerts)
            {
                if( checkAlert.Severity == matchSev && checkAlert.PlayerNum == playerNum )
                {
                    return checkAlert;
                }
            }

            return null;
        }

        /// <summary>
        /// Always returns a new list, which is empty when nothing matches.
        /// </summary>
        public List<AGameAlert> GetAllAlertsOfType(AGameAlertType checkType, int playerNum)
        {
            List<AGameAlert> alertList = new List<AGameAlert>();
            foreach( AGameAlert checkAlert in CurrentAlerts )
            {
                if( checkAlert.AlertType == checkType && checkAlert.PlayerNum == playerNum )
                {
                    alertList.Add( checkAlert );
                }
            }

            return alertList;
        }

        /// <summary>
        /// Refills the caller's list so that it can be reused between calls; anything in it before
        /// the call is discarded, and the return value is the new count.
        /// </summary>
        public int GetAllAlertsOfSeverity( List<AGameAlert> resultsList, AGameAlertSeverity checkSev, int playerNum )
        {
            resultsList.Clear();

            foreach( AGameAlert checkAlert in CurrentAlerts )
            {
                if( checkAlert.Severity == checkSev && checkAlert.PlayerNum == playerNum )
                {
                    resultsList.Add(checkAlert );
                }
            }

            return resultsList.Count;
        }


        /// <summary>
        /// Uses the gather-then-ClearAlert pattern, so each match gets its clear callback and a
        /// panel refresh.
        /// </summary>
        public void ClearMatchingAlertTypeByCardID( AGameAlertType alertType, string matchCardID, int playerNum)
        {
            List<AGameAlert> removeAlertList = new List<AGameAlert>();
            foreach( AGameAlert checkAlert in CurrentAlerts )
            {
                if( checkAlert.AlertType == alertType 
                    && checkAlert.PlayerNum == playerNum
                    && checkAlert.TargetCardID == matchCardID )
                {
                    removeAlertList.Add( checkAlert);
                }
            }

            foreach( AGameAlert removeAlert in removeAlertList )
            {
                ClearAlert( removeAlert );
            }
        }

        /// <summary>
        /// An invalid locCoord acts as a wildcard: then only type, player and integer parameter
        /// must match; a valid one also requires TargetCoord to equal it.
        /// </summary>
        public void ClearMatchingAlertTypeByParam( AGameAlertType alertType, int matchParam, int playerNum, ATileCoord locCoord)
        {
            List<AGameAlert> removeAlertList = new List<AGameAlert>();
            foreach( AGameAlert checkAlert in CurrentAlerts )
            {
                if( checkAlert.AlertType == alertType 
                    && checkAlert.PlayerNum == playerNum )
                {
                    if (locCoord.IsValid() == false || checkAlert.TargetCoord.Equals(locCoord))
                    {
                        if (checkAlert.TargetParam == matchParam)
                        {
                            removeAlertList.Add(checkAlert);
                        }
                    }
                }
            }

            foreach( AGameAlert removeAlert in removeAlertList )
            {
                ClearAlert( removeAlert );
            }
        }

        /// <summary>
        /// Entity targets are compared with ==, so a match is reference equality unless AEntity
        /// overloads that operator.
        /// </summary>
        public void ClearMatchingAlertTypeByParam(AGameAlertType alertType, AEntity matchTarget, int playerNum)
        {
            List<AGameAlert> removeAlertList = new List<AGameAlert>();
            foreach(AGameAlert checkAlert in CurrentAlerts)
            {
                if(checkAlert.PlayerNum == playerNum && checkAlert.AlertType == alertType && checkAlert.TargetEntity == matchTarget)
                {
                    removeAlertList.Add(checkAlert);
                }
            }

            foreach(AGameAlert removeAlert in removeAlertList)
            {
                ClearAlert(removeAlert);
            }
        }

        /// <summary>
        /// The string parameter must match exactly, including any '|' suffix, unlike the key-only
        /// match in ClearAlertsMatchingDataAlert.
        /// </summary>
        public void ClearMatchingAlertTypeByParam(AGameAlertType alertType, string matchParam, int playerNum)
        {
            List<AGameAlert> removeAlertList = new List<AGameAlert>();
            foreach(AGameAlert checkAlert in CurrentAlerts)
            {
                if (checkAlert.AlertType == alertType
                    && checkAlert.PlayerNum == playerNum
                    && checkAlert.TargetStringParam == matchParam)
                {
                    removeAlertList.Add(checkAlert);
                }
            }

            foreach(AGameAlert removeAlert in removeAlertList)
            {
                ClearAlert(removeAlert);
            }
        }

        /// <summary>
        /// Clears every current alert of this type for the player, whatever its target or
        /// parameters.
        /// </summary>
        public void ClearMatchingAlertType(AGameAlertType alertType, int playerNum)
        {
            List<AGameAlert> removeAlertList = new List<AGameAlert>();
            foreach(AGameAlert checkAlert in CurrentAlerts)
            {
                if( checkAlert.PlayerNum == playerNum
                     && checkAlert.AlertType == alertType)
                {
                    removeAlertList.Add(checkAlert);
                }
            }

            foreach(AGameAlert removeAlert in removeAlertList)
            {
                ClearAlert(removeAlert);
            }
        }

        /// <summary>
        /// Called from GameManager ending turns...  Pending alerts start out as 'Severity Info' and can be escalated 
        /// via SEV enum param passed into AddPendingGameAlert()
        /// </summary>
        public void HandlePendingAlerts( int playerNum )
        {
            // A player who has never had a pending alert has no key, so there is nothing to do.
            if( !PendingAlerts.ContainsKey( playerNum ))
            {
                // No pending alerts for the specified player.  Return
                return;
            }

            for( int i = 0; i < PendingAlerts[ playerNum ].Count; ++i )
            {
                AGameAlert resultAlert = PendingAlerts[ playerNum ][ i ];

                // Each alert joins the current list and then gets OnBecomeCurrent, in queue order;
                // the duplicate check and the help filter are not applied here.
                CurrentAlerts.Add( resultAlert );
                resultAlert.OnBecomeCurrent();
            }

            // The player's key is kept with an empty list, so later pending adds reuse it.
            PendingAlerts[ playerNum ].Clear();
        }

        /// <summary>
        /// Passes the shared prefix to ClearMatching, aiming at the per-topic keys that
        /// GetDontShowOptionsKey builds, then saves the options at once.
        /// </summary>
        public static void ResetHelpAlerts()
        {
            AOptionsManager.Instance.ClearMatching(cHelpDontShow);
            AOptionsManager.Instance.SaveValues();
        }
        
        /// <summary>
        /// Writes and saves immediately; the key is expected to come from GetDontShowOptionsKey for
        /// ShouldFilterGameAlert to see it.
        /// </summary>
        public void SetDontShowState( string optionsKey, bool isChecked )
        {
            AOptionsManager.Instance.SetRawValue( optionsKey, isChecked );
            AOptionsManager.Instance.SaveValues();
        }

        /// <summary>
        /// Only the two event types checked here return true; every other type returns false.
        /// </summary>
        public bool HasDangerFX( AGameAlertType alertType )
        {
            if( alertType == AGameAlertType.GAT_PendingEvent
                || alertType == AGameAlertType.GAT_RevoltEvent )
            {
                return true;
            }

            return false;
        }

        // We want to elevate certain types over others (like Revolt and PendingEvent)
        public int GetSortValue( AGameAlertType alertType )
        {
            // Lower values sort first; the four listed types take 0 to 3, and any other type sorts
            // at its enum value plus 10000 (a type whose value is 7 gets 10007), so all of them
            // come after the four.
            switch( alertType )
            {
                case ( AGameAlertType.GAT_PendingEvent ):       // Emphasize endangered player outcome alerts first
                    return 0;
                case ( AGameAlertType.GAT_RevoltEvent ):
                    return 1;

                case ( AGameAlertType.GAT_Combat ):
                    return 2;

                case ( AGameAlertType.GAT_ArmyDestroyed ):
                    return 3;

                default:
                    return (int)alertType + 10000;       // All remaining alerts are sorted after these, by type
            }
        }

        /// <summary>
        /// Current alerts keep their list order; pending alerts from all players are flattened into
        /// one list, because each captured alert still holds its PlayerNum for Apply.
        /// </summary>
        public void Capture( List<AGameAlertState> capturedAlerts, List<AGameAlertState> unsortedPendingAlerts )
        {
            foreach( AGameAlert alert in CurrentAlerts )
            {
                AGameAlertState capture = new AGameAlertState();
                alert.Capture( capture );
                capturedAlerts.Add( capture );
            }

            foreach( int key in PendingAlerts.Keys )
            {
                foreach( AGameAlert alert in PendingAlerts[ key ] )
                {
                    AGameAlertState capture = new AGameAlertState();
                    alert.Capture( capture );
                    unsortedPendingAlerts.Add( capture );
                }
            }
        }

        /// <summary>
        /// Both stores are replaced, not merged; current alerts are rebuilt with the flag set to
        /// true and pending alerts with it set to false.
        /// </summary>
        public void Apply( List<AGameAlertState> alertsToApply, List<AGameAlertState> unsortedPendingAlerts )
        {
            CurrentAlerts.Clear();
            foreach( AGameAlertState captured in alertsToApply )
            {
                AGameAlert alert = new AGameAlert();
                alert.Apply( captured, true );
                CurrentAlerts.Add( alert );
            }

            PendingAlerts.Clear();
            foreach( AGameAlertState captured in unsortedPendingAlerts)
            {
                AGameAlert alert = new AGameAlert();
                alert.Apply( captured, false );

                // Regroups the flat pending list by each alert's PlayerNum, keeping the capture
                // order within each player.
                if( !PendingAlerts.ContainsKey( alert.PlayerNum ))
                {
                    PendingAlerts.Add( alert.PlayerNum, new List<AGameAlert>() );
                }

                PendingAlerts[ alert.PlayerNum ].Add( alert );
            }
        }

        /// <summary>
        /// Returns help options key to use for "do not show me..." for a particular help topic
        /// </summary>
        public static string GetDontShowOptionsKey(string helpTopic)
        {
            // Joins the prefix and the topic with a hyphen, so topic "X" gives "HelpDontShow-X".
            return cHelpDontShow + "-" + helpTopic;
        }

        /// <summary>
        /// Set in Awake; stays null until then.
        /// </summary>
        public static AAlertManager Instance = null;
        public List<AGameAlert>    CurrentAlerts = new List<AGameAlert>();         // Player cannot take any other actions until these alerts are dismissed

        public GameObject         AlertWorldPrefab;
        public GameObject         AlertForcedHomePrefab;

        /// <summary>
        /// Not read by any method in this class.
        /// </summary>
        public bool                AutoShowHelpAlerts = true;                      // Set to 'false' if player wants help notifications to not popup modal dialogs

        /// <summary>
        /// Keyed by player number; each list keeps the order its alerts were queued in, and
        /// HandlePendingAlerts moves them into CurrentAlerts in that order.
        /// </summary>
        public Dictionary<int, List<AGameAlert> >    PendingAlerts = new Dictionary<int, List<AGameAlert>>();       // A player can have multiple alerts by the end of their turn, need to display/explain each when they start their next.

        /// <summary>
        /// Prefix shared by GetDontShowOptionsKey and ResetHelpAlerts; changing it orphans keys
        /// saved under the old prefix.
        /// </summary>
        public static string       cHelpDontShow = "HelpDontShow";
    };


}
