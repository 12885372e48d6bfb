using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Represents the entire state of the game, and is used to write/retrieve save files.
    /// </summary>
    [System.Serializable]
	public class AGameState
	{
        /// <summary>
        /// What turn it currently is.
        /// </summary>
        public int TurnCount;
        
        /// <summary>
        /// The current game phase.
        /// </summary>
        public GamePhase CurrentPhase;

        /// <summary>
        /// Flag if the game has ended or not.
        /// </summary>
        public bool IsGameOver;
        
        /// <summary>
        /// Save state for all players' gamedatas
        /// </summary>
        public AGameDataState GameData;

        /// <summary>
        /// If we're supporting after-action reports, we can store the history logging for them in this struct,
        /// and keep filling it up as we pass through turns. We can also use this struct to calculate any singleton
        /// values from the end of the game (Like score comparison, gold comparison, etc)
        /// </summary>
        public AGameResultLog ResultLog;

        /// <summary>
        /// String ID for this game. Used for online play when syncing game data for a player; both to
        /// identify what game we're supposed to be updating and if a player is trying to hack a given game.
        /// </summary>
        public string GameID;

        /// <summary>
        /// In the event we're writing results to file, the full history for a game session.
        /// </summary>
        public string FullLogText;

        /// <summary>
        /// The current player's ID num--this is used for turn swapping verification checks
        /// in the network game state updater, and is set by the command manager after a CMD_TURN_END command is executed.
        /// </summary>
        public int CurrentPlayerID;

        /// <summary>
        /// Whether this game is being played online or not.
        /// </summary>
        public bool OnlineGame;

        /// <summary>
        /// Whether the game can send through telemetry.
        /// </summary>
        public bool GameIsValidForTelemetry;

        /// <summary>
        /// The next free stack ID for a combat's PreCombat command. See AHeroComponent.GetFirstRunPreCombat, SetUniqueStackIDForGameState, Reinforcement
        /// </summary>
        public int NextFreeStackID;
        
        /// <summary>
        /// Whether we should do autosaves in the given game session.
        /// </summary>
        public bool ShouldDoAutosaves;
        
        /// <summary>
        /// What turn the next autosave should happen.
        /// </summary>
        public int NextAutosaveTurn;

        /// <summary>
        /// When spawning fake neutral players for spies, this is the ID offset we should start with if we need to spawn more than 1, in order
        /// to ensure each fake neutral player has an actually unique ID number.
        /// </summary>
        public int NextFreeFakeNeutralPlayerOffset;
        
        /// <summary>
        /// The next free command ID to give to a command.
        /// </summary>
        public int NextFreeCommandID;
        
        /// <summary>
        /// The last-received command ID. This is a network-only value, used so that if we lose a packet, we make sure the server doesn't issue further packets
        /// until we get the previous one.
        /// </summary>
        public int CommandManagerLastExecutedCommandID;
        
        /// <summary>
        /// The command ID that, when received, we should be able to execute.
        /// </summary>
        public int CommandManagerExecutableCommandID;
        
        /// <summary>
        /// Initialised empty so a new state starts with a list rather than null.
        /// </summary>
        public List<int> CombatSimulationSeeds = new List<int>();

        /// <summary>
        /// Holds the stat information for all entities.
        /// </summary>
		public List<AEntityInfoEntry> EntityInfo = new List<AEntityInfoEntry>();

        /// <summary>
        /// Holds the reserved IDs for all entity types.
        /// </summary>
        public List<AEntityFreeIDInfo> EntityFreeIDs = new List<AEntityFreeIDInfo>();

        /// <summary>
        /// The list of already-used names for each player.
        /// </summary>
        public List<AEntityNameTableState> NameTables = new List<AEntityNameTableState>();

        /// <summary>
        /// A random number seed to supply to the rand gen in AGame for synchronicity across
        /// networks.
        /// </summary>
        public int Seed;
        
        /// <summary>
        /// A random generated from the above seed.
        /// </summary>
        public System.Random GameRand;

        /// <summary>
        /// In an auto-win/loss scenario, what turn we should limit it out to.
        /// </summary>
        public int TurnCountLimit = -1;

        /// <summary>
        /// In an auto-win/loss scenario, what turn we should warn that the scenario is about to trigger.
        /// </summary>
        public int TurnCountWarning = -1;

        /// <summary>
        /// Scenario turn-year conversion set in use.
        /// </summary>
        public int TurnYearConversionSet = -1;

        /// <summary>
        /// The ages chosen for this game.
        /// </summary>
        public List<string> ChosenAges = new List<string>();

        /// <summary>
        /// The keyed list of events that each player has engaged with.
        /// </summary>
        public List<ACrisisHistoryEntry> CrisisHistory = new List<ACrisisHistoryEntry>();

        /// <summary>
        /// A list of all religions currently chosen by players.
        /// </summary>
        public List<string> ExistingReligions = new List<string>();
    }
}
