using System;
using System.Collections.Generic;

using UnityEngine;

namespace ElveNo
{
    // Entire state of an individual player
    [Serializable]
    public class APlayerState
    {
        // player information
        public int PlayerNum = 0;
        /// <summary>
        /// PlayerNum identifies the player; PlatformID and PlayerName are kept separately from it.
        /// </summary>
        public APlayerType PlayerType;
        public string PlayerName;
        public string PlatformID;
        public bool IsEliminated = false;


        // if we are syncing our playerstate for a multiplayer game, we can safely
        // set player commands to be accepted.  they weren't accepted before this is set to true
        // this is to fix a bug during loading games where early-load player commands were processed
        // out of order, causing some gamestate sync issues
        public bool ReadyForCommands = false;



        // data related stuff
        public AGameDataState GameData;

        // AI specific state
        public APlayerAIState AIState;

        // gamesetup ui specific
        public APlayerSetupState SetupState;

        // current general state
        public string CurrentTech;

        // groupcontroller state
        public AArmyGroupControllerState GroupController;


        // random numbers for this player
        public System.Random AIRand;

        // action cards currently available
        public List<string> ActionCards = new List<string>();

        // general gameplay state
        public List<string> Unlocks = new List<string>();
        /// <summary>
        /// SpecAges and SpecNames are held as parallel lists.
        /// </summary>
        public List<int>    SpecAges = new List<int>();
        public List<string> SpecNames = new List<string>();
        public List<ADeck>  Decks = new List<ADeck>();
        public List<string> PlayerMessages = new List<string>();
        /// <summary>
        /// Starts at 1, and the sync snapshot copies this value each turn.
        /// </summary>
        public int NextFreeTransportRegionID = 1;
        public List<string> MovementTypeOverrides = new List<string>();
        public List<string> UpkeepKeys = new List<string>();
        /// <summary>
        /// Decks and DataAlerts are not part of the sync snapshot, so differences in them do not
        /// show up when players are compared.
        /// </summary>
        public List<ADataAlert> DataAlerts = new List<ADataAlert>();
        /// <summary>
        /// Kept in processing order; the snapshot splits each entry into a card name and a turn
        /// number.
        /// </summary>
        public List<APendingEventInfo> PendingEvents = new List<APendingEventInfo>();

        // keep track of pending events
        public List<string> PendingEventKeys = new List<string>();

        // pedia help history
        public List<string> HelpTopicHistory = new List<string>();

        // auto report turn.  -1 if not done
        public int AutoReportTurn = -1;

        // decision history.  mirrors memory debug vector
        public List<ADecisionHistory> DecisionHistoryList = new List<ADecisionHistory>();


        // history of debug mem collections to compare at next timestep, used for minor strategy updates
        public List<AHierarchicalDebugCollection> PreviousTurnDebugs = new List<AHierarchicalDebugCollection>();

    }
}
