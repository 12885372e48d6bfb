using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Container class to hold game state so we can save it
    /// Used when We need to hold state from A to B (Serialization)
    ///     For instance between time travels
    /// </summary>
    [System.Serializable]
    public class AGameDataState
    {
        // States
        public List<AGameDataEntry> FloatState = new List<AGameDataEntry>();
        public List<AGameDataStringEntry> StringState = new List<AGameDataStringEntry>();

        // Buffs
        public List<ABuffState> Buffs = new List<ABuffState>();
    }

    [System.Serializable]
    public class ABuffState
    {
        public string DisplayName;
        public string IconName;

        /// <summary>
        /// Identifies the buff across saves; reapplying a buff with the same ID should refresh it
        /// rather than add a copy.
        /// </summary>
        public string ID;

        public float StrengthModifier;

        /// <summary>
        /// Absolute turn number, unlike Duration which counts turns; both are kept so a restored
        /// buff keeps its original end turn.
        /// </summary>
        public int ExpirationTurn;
        public int OriginTurn;

        /// <summary>
        /// Tracks the turn decay was last applied so decay runs at most once per turn even if the
        /// buff is processed again.
        /// </summary>
        public int LastAppliedDecayTurn;

        public int Duration;

        public float Decay;
        /// <summary>
        /// Decay stops the strength at this bound, so repeated decay cannot push the modifier past
        /// it.
        /// </summary>
        public float DecayLimit;

        public List<BuffEffectEntry> Effects = new List<BuffEffectEntry>();
    }

    /// <summary>
    /// Full snapshot of game state for replay analysis and visualization.
    /// Captures everything from game start to end in a compressed format.
    /// Automatically saved when a game ends for post-game viewing.
    /// </summary>
    [System.Serializable]
    public class AGameSnapshot
    {
        // ============================================
        // METADATA
        // ============================================

        public int Version;                              // Schema version for compatibility
        public string GameID;                            // Unique game identifier
        public int MapSizeX;
        public int MapSizeY;

        // ============================================
        // STATIC GAME INFO (captured once at start)
        // ============================================

        public List<AGameSnapshot_BasePlayerInfo> BasePlayerInfos = new List<AGameSnapshot_BasePlayerInfo>();

        // ============================================
        // PER-TURN SNAPSHOTS
        // ============================================

        public List<AGameSnapshot_TurnSnapshot> TurnSnapshots = new List<AGameSnapshot_TurnSnapshot>();

        // ============================================
        // ENHANCED LOGGER EXPORT (Optional)
        // ============================================

        public List<List<AHierarchicalDebugDataNode>> EnhancedPlayerLogs = new List<List<AHierarchicalDebugDataNode>>();
    }

    /// <summary>
    /// Base information about a player that doesn't change (or rarely changes).
    /// </summary>
    [System.Serializable]
    public class AGameSnapshot_BasePlayerInfo
    {
        public int ID;
        public string PlayerType;                         // AIController, PlayerController
        public string Name;                               // Display name
        public string Nation;                             // Nation ID or name
        public string Color;                              // Hex color (e.g., "#FF0000")
        public string AIPersonality;                      // AI type if applicable
        public int AIDifficulty;                          // AI difficulty (0-5) if applicable
    }

    /// <summary>
    /// Complete snapshot of all players' states at a single turn.
    /// This is the main data structure for replay visualization.
    /// </summary>
    [System.Serializable]
    public class AGameSnapshot_TurnSnapshot
    {
        public int TurnNumber;
        public string Age;                                // Current age name
        public int AgeNumber;                             // Current age index
        public int MinorNations;                          // Count of active minor nations
        public int BarbCamps;                             // Count of active barbarian camps

        // Per-player states for this turn
        public AGameSnapshot_SerializableDictionary<int, AGameSnapshot_PerTurnPlayerInfo> PlayerInfos = 
            new AGameSnapshot_SerializableDictionary<int, AGameSnapshot_PerTurnPlayerInfo>();

        // Global events this turn (city captures, tech discoveries, etc.)
        public List<AGameSnapshot_Event> GlobalEvents = new List<AGameSnapshot_Event>();
    }

    /// <summary>
    /// Snapshot of a single player's state at a specific turn.
    /// This is the core data unit for replay - 10-15 properties per turn as specified.
    /// </summary>
    [System.Serializable]
    public class AGameSnapshot_PerTurnPlayerInfo
    {
        // Core stats (the 10-15 essential turn info)
        public int CurrentAge;
        public float Score;                               // Total score
        public float MilitaryPower;
        public float CultureMeterMax;
        public string CurrentTech;                        // Name of technology currently being researched
        public float CurrentTechProgress;
        public string Religion;                           // Name of the current religion
        public AGameSnapshot_SerializableDictionary<string, float> ScoreBreakdown = new AGameSnapshot_SerializableDictionary<string, float>();

        // Resources
        public AGameSnapshot_SerializableDictionary<string, float> Resources = new AGameSnapshot_SerializableDictionary<string, float>();
        public AGameSnapshot_SerializableDictionary<string, float> ResourceIncome = new AGameSnapshot_SerializableDictionary<string, float>();
        public AGameSnapshot_SerializableDictionary<string, float> ResourceUpkeep = new AGameSnapshot_SerializableDictionary<string, float>();

        // Military
        public AGameSnapshot_SerializableDictionary<string, int> Units = new AGameSnapshot_SerializableDictionary<string, int>();  // Unit type name -> count

        // Technologies & Culture
        public List<string> Techs = new List<string>();
        public List<string> ChosenDomains = new List<string>();
        /// <summary>
        /// Culture flavor name to value; flavors with no value may be missing rather than zero.
        /// </summary>
        public AGameSnapshot_SerializableDictionary<string, float> SoFab = new AGameSnapshot_SerializableDictionary<string, float>();  // Culture flavor -> value

        // Diplomacy (key relations)
        public AGameSnapshot_SerializableDictionary<int, string> DiplomaticStatus = new AGameSnapshot_SerializableDictionary<int, string>();  // PlayerID -> State name
        public AGameSnapshot_SerializableDictionary<int, float> DiplomaticVibes = new AGameSnapshot_SerializableDictionary<int, float>();     // PlayerID -> Vibes value

        // Cities
        public List<AGameSnapshot_PerTurnCityInfo> Cities = new List<AGameSnapshot_PerTurnCityInfo>();
        public List<AGameSnapshot_PerTurnVassalInfo> Vassals = new List<AGameSnapshot_PerTurnVassalInfo>();
        public List<AGameSnapshot_PerTurnOutpostInfo> Outposts = new List<AGameSnapshot_PerTurnOutpostInfo>();

        // Events (notable things this turn for this player)
        public List<AGameSnapshot_Event> Events = new List<AGameSnapshot_Event>();
    }

    /// <summary>
    /// Per-turn information about a single outpost.
    /// </summary>
    [System.Serializable]
    public class AGameSnapshot_PerTurnOutpostInfo
    {
        public string OutpostType;                        // "Tribal Village", "Watch Post", "Resource Camp"
        public AGameSnapshot_SerializableDictionary<string, int> Improvements = new AGameSnapshot_SerializableDictionary<string, int>();  // Improvement type -> tile count
    }

    [System.Serializable]
    public class AGameSnapshot_PerTurnVassalInfo
    {
        public string Name;
        public int Pop;
        public int TileArea;
        public List<AGameSnapshot_TownInfo> Towns = new List<AGameSnapshot_TownInfo>();
        public AGameSnapshot_SerializableDictionary<string, float> ResourceIncome = new AGameSnapshot_SerializableDictionary<string, float>();
        public AGameSnapshot_SerializableDictionary<string, int> Improvements = new AGameSnapshot_SerializableDictionary<string, int>();
        /// <summary>
        /// Left null unlike the other dictionaries here, so readers must null-check it; a vassal
        /// record can hold no religion data at all.
        /// </summary>
        public AGameSnapshot_SerializableDictionary<string, float> Religions;
        public AGameSnapshot_SerializableDictionary<string, int> ReligiousPops;
        public float Integration;
        public float IntegrationNeeded;
        public float Prosperity;
        public float GrowthProgress;
        public List<string> Buildings = new List<string>();
    }

    [System.Serializable]
    public class AGameSnapshot_PerTurnCityInfo
    {
        public string Name;
        public int Pop;
        public int TileArea;
        public List<AGameSnapshot_TownInfo> Towns = new List<AGameSnapshot_TownInfo>();
        public AGameSnapshot_SerializableDictionary<string, float> ResourceIncome = new AGameSnapshot_SerializableDictionary<string, float>();
        public AGameSnapshot_SerializableDictionary<string, float> Needs = new AGameSnapshot_SerializableDictionary<string, float>();
        public AGameSnapshot_SerializableDictionary<string, float> NeedSatisfaction = new AGameSnapshot_SerializableDictionary<string, float>();
        /// <summary>
        /// Mean of the NeedSatisfaction values, e.g. 0.5 and 1.0 give 0.75.
        /// </summary>
        public float OverallNeedSatisfaction;             // Average of all need satisfactions (0.0-1.0)
        public AGameSnapshot_SerializableDictionary<string, int> Improvements = new AGameSnapshot_SerializableDictionary<string, int>();
        /// <summary>
        /// Left null like the vassal fields, so readers must null-check Religions and ReligiousPops
        /// rather than assume an empty dictionary.
        /// </summary>
        public AGameSnapshot_SerializableDictionary<string, float> Religions;
        public AGameSnapshot_SerializableDictionary<string, int> ReligiousPops;
        public float GrowthProgress;
        public string CurrentProduction;                  // Current CityProduction name
        /// <summary>
        /// Fraction, not points: 0.4 means 40% of the item is built.
        /// </summary>
        public float CurrentProductionProgress;           // 0.0-1.0 progress toward completion
        public float Unrest;                              // Unrest level (0-300)
        public float UnrestDelta;                         // Change in unrest this turn
        /// <summary>
        /// Bucketed from Unrest (0-300); charts should use this for thresholds rather than
        /// re-deriving them.
        /// </summary>
        public int UnrestLevel;                           // 0=None, 1=Warning, 2=High, 3=Danger
        public List<string> Buildings = new List<string>();
    }

    [System.Serializable]
    public class AGameSnapshot_TownInfo
    {
        /// <summary>
        /// Stored as the integer so renaming a level label does not change saved data.
        /// </summary>
        public int Level;                                 // 0=Default, 1=Guild, 2=Fortified, 3=Rich
        public string Specialization;                     // Specialization name or empty
    }

    /// <summary>
    /// A notable event that occurred during a turn.
    /// </summary>
    [System.Serializable]
    public class AGameSnapshot_Event
    {
        /// <summary>
        /// Replay code matches on these strings, so renaming an event type makes older snapshots
        /// show it as unknown.
        /// </summary>
        public string EventType;                          // "TechDiscovered", "AgeAdvanced", "WarDeclared", "RebelsOverthrownTake", "PlayerEncounter", etc.
        /// <summary>
        /// Stored as text so each EventType can carry its own fields without changing this class;
        /// readers must parse it according to EventType.
        /// </summary>
        public string Data;                               // JSON string with event-specific data
    }

    /// <summary>
    /// A concrete generic subclass gives every snapshot dictionary one named type, so a change to
    /// how these are stored only has to be made here.
    /// </summary>
    [System.Serializable]
    public class AGameSnapshot_SerializableDictionary<TKey, TValue> : SerializableDictionary<TKey, TValue>
    {
        /// <summary>
        /// An explicit parameterless constructor is kept because declaring the serialization
        /// overload removes the implicit one, and field initializers like "= new ...()" need it.
        /// </summary>
        public AGameSnapshot_SerializableDictionary() : base()
        {
        }

        /// <summary>
        /// This overload forwards to the base serialization constructor; ISerializable-based
        /// deserialization looks for a (SerializationInfo, StreamingContext) constructor on the
        /// concrete type, so removing it breaks loading snapshots stored that way.
        /// </summary>
        public AGameSnapshot_SerializableDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
