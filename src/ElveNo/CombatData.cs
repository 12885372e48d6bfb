using System;
using System.Collections.Generic;
using UnityEngine;


namespace ElveNo
{
    // Static data that'll be captured at round start that's the same every round
    [Serializable]
    public class ACombatProxyStaticData
    {
        public List<ACombatModifierProxy> Modifiers;
        public List<ABuffProxy>  Buffs;

        public ACombatProxyStaticData() {}

        /// <summary>
        /// The lists are copied entry by entry so the copy and the source never share proxy
        /// objects. A null list in the source stays null in the copy rather than becoming empty.
        /// </summary>
        public ACombatProxyStaticData(ACombatProxyStaticData copyFrom)
        {
            if (copyFrom.Modifiers != null)
            {
                Modifiers = new List<ACombatModifierProxy>();
                foreach (var entry in copyFrom.Modifiers)
                {
                    Modifiers.Add(new ACombatModifierProxy(entry));
                }
            }

            if (copyFrom.Buffs != null)
            {
                Buffs = new List<ABuffProxy>();
                foreach (var entry in copyFrom.Buffs)
                {
                    Buffs.Add(new ABuffProxy(entry));
                }
            }
        }

        // Tooltip adds
        public void AddBuffTooltips(System.Text.StringBuilder sb, string filterBy = null)
        {
            if (Buffs == null)
            {
                return;
            }

            bool doFilter = !string.IsNullOrEmpty(filterBy);
            foreach (var buffProxy in Buffs)
            {
                // The filter is a prefix match on BuffID, which is case- and culture-sensitive
                // under the default StartsWith overload. An empty or null filter matches every
                // buff.
                if (doFilter && !buffProxy.BuffID.StartsWith(filterBy))
                {
                    continue;
                }

                // Resurrect static version of ABuff for tooltip!
                ElveNo.ABuff proxyBuff = ScriptableObject.CreateInstance<ElveNo.ABuff>();
                proxyBuff.DisplayName = buffProxy.BuffName;
                // This assumes Effects is non-null for every captured buff.
                proxyBuff.Effects = buffProxy.Effects.ToArray();
                string tt = proxyBuff.GetTooltipText(); 
                sb.AppendLine(tt);
            }
        }
    }

    /// Handles capturing combat to play back for animation purposes
    [Serializable]
    public class ACombatCapture 
    {
        public int ID;  // Uniquely identify this combat capture

        public int AttackerPlayer;
        public int AttackerPlayerSubtype;
        public string AttackerPlayerName;

        public string AttackerArmyName;
        
        public int DefenderPlayer;
        public int DefenderPlayerSubtype;
        public string DefenderPlayerName;

        public string DefenderArmyName;

        public int DefenderEraIndex = -1;
        
        public int WinningPlayer;
        
        public string TerrainType;
        
        public ATileCoord TileCoord;
        
        public float FortificationBonus; // Highest bonus from attacker and defender
        public float RiverCrossingBonus;
        
        public float TacticsValueAttacker;
        public float TacticsModifierAttacker;
        public float TacticsValueDefender;
        public float TacticsModifierDefender;
        
        public string BattleName;
        public string BattleYear;
        public string BattleContext;
        
        public int TurnNumber;

        public string AttackerLeader;
        public string AttackerLeaderDisplayName;
        public string DefenderLeader;
        public string DefenderLeaderDisplayName;

        // Static data, indexed by combat unit ID
        public SerializableDictionary<string, ACombatProxyStaticData> UnitStaticDataDict = new SerializableDictionary<string, ACombatProxyStaticData>();

        // Data captured per round of combat
        public List<ACombatCaptureRound> Rounds = new List<ACombatCaptureRound>();

        public ACombatCaptureRound CurrentRound;

        public static string cParamHealthDamage = "HealthDamage"; // How much health they lost due to that event
        public static string cParamOrgDamage = "OrgDamage"; // How much org they lost due to that event
        public static string cParamPostEventHealth = "PostEventHealth"; // How much health I have AFTER that event
        public static string cParamPostEventOrg = "PostEventOrg";  // How much org I have AFTER that event
        
        public bool IncludeAirRounds;  // If true, play both ACombat.AllAir and !ACombat.AllAir rounds in VisualizeCombat

        // Start a new round of combat (likely the first one) and track the starting state of combat data
        // so that we can determine how much units are losing/gaining (easier then looking at individual events
        // and trying to tally deltas)
        public void StartRoundCapture(List<AEntityCharacter> attackers, List<AEntityCharacter> defenders)
        {
            var newRound = new ACombatCaptureRound();
            Rounds.Add(newRound);
            CurrentRound = newRound;

            // Attackers come first in allUnits, so the snapshot sees the same ordering every
            // round.
            List<AEntityCharacter> allUnits = new List<AEntityCharacter>();
            allUnits.AddRange(attackers);
            allUnits.AddRange(defenders);

            // The army names are overwritten every round from the first unit on each side. If a
            // side is empty, that side keeps the name from an earlier round.
            if (attackers.Count > 0)
            {
                AttackerArmyName = attackers[0].GetArmyName();
            }
            if (defenders.Count > 0)
            {
                DefenderArmyName = defenders[0].GetArmyName();
            }

            // Only collect static data on first round!
            Dictionary<string, ACombatProxyStaticData> useStaticDataDict = (Rounds.Count == 1 ? UnitStaticDataDict : null);

            CurrentRound.CaptureRoundStartSnapshot(allUnits, useStaticDataDict);
        }

        public ACombatProxy GetCurrentRoundProxy(AEntityCharacter unit)
        {
            if (CurrentRound != null)
            {
                return CurrentRound.GetProxy(unit);
            }
            return null;
        }

        // Total up all events that have happened at this point if we were to start a new round
        public int CalcCurrentEventIndex()
        {
            int total = 0;
            foreach (var round in Rounds)
            {
                total += round.Events.Count;
            }
            return total;
        }

        // Note: This modifier boosted this unit
        public void NoteCombatModifierUsed(AEntityCharacter unit, ACombatModifier modifier)
        {
            string unitProxyID = GetUnitProxyID(unit);

            // Units that were absent when the first round started have no static entry, so their
            // modifier use goes unrecorded.
            if (UnitStaticDataDict.TryGetValue(unitProxyID, out var staticData))
            {
                // Nothing is recorded before the first StartRoundCapture, because CurrentRound is
                // still null then.
                if (staticData.Modifiers != null && CurrentRound != null)
                {
                    // Look for modifier proxies for this boost, and record matches!
                    foreach (var prox in staticData.Modifiers)
                    {
                        if (prox.HoldsModifier(modifier))
                        {
                            // Match the round and event indices
                            int roundIndex = this.Rounds.Count;
                            // This is the index the next event of this round will receive, so the
                            // bit marks the event about to be logged, not one already stored.
                            int eventIndex = CurrentRound.Events.Count;

                            // Convert to bit field
                            // Note that "Used" state is really whether or not it was actually used in the round event log!!
                            // (Will only be accurate for the most recent round event log!)
                            if (prox.RoundEventDictionary == null)
                            {
                                prox.RoundEventDictionary = new SerializableDictionary<int, ulong>();
                            }
                            

                            if (!prox.RoundEventDictionary.ContainsKey(roundIndex))
                            {
                                prox.RoundEventDictionary.Add(roundIndex, 0);
                            }
                            
                            prox.RoundEventDictionary.TryGetValue(roundIndex, out var val);

                            // Setting over 63 doesn't make sense, as we can't store that value in our bit field
                            int maxBits = 63; // ulongs have 64 bits = index 0 - 63
                            // A ulong holds bits 0 to 63. Any event past index 63 is folded onto
                            // bit 63, so late events in a long round all share that single bit.
                            if (eventIndex > maxBits)
                            {
                                ALogger.LogWarning($"ModifierProxy bitfield not large enough to hold eventIndex {eventIndex}");
                                eventIndex = maxBits;
                            }

                            // The bits for a round accumulate across calls. For example, firing at
                            // events 0 and 3 gives a value of 0b1001, which is 9.
                            val |= (1UL << eventIndex);

                            prox.RoundEventDictionary[roundIndex] = val;
                            // Only the first proxy holding this modifier is marked, even if a unit
                            // lists the same modifier twice.
                            break;
                        }
                    }
                }
            }
        }

        // Supply player name from contextual info
        public void SetPlayer(APlayer plr, ALocation contextLoc, bool isAttacker)
        {
            // The nation name and subtype depend on the location, so the same player can be
            // recorded differently in different combats.
            plr.GetNationNameWithSubtype(contextLoc, out string nationName, out int nationType);
            if (isAttacker)
            {
                AttackerPlayer = plr.PlayerNum;
                AttackerPlayerSubtype = nationType;
                AttackerPlayerName = nationName;
            }
            else
            {
                DefenderPlayer = plr.PlayerNum;
                DefenderPlayerSubtype = nationType;
                DefenderPlayerName = nationName;
            }
        }

        /// <summary>
        /// This returns null when the unit had no static data captured in the first round.
        /// </summary>
        public ACombatProxyStaticData GetUnitStaticData(string unitProxyID)
        {
            UnitStaticDataDict.TryGetValue(unitProxyID, out ACombatProxyStaticData proxData);
            return proxData;
        }

        // Deeper copy than auto-generated copy operator because SerializableDictionaries serialize weird
        // and Unity leaks 0-sized arrays into the system (and they don't serialize correctly anyway)
        public ACombatCapture CreateCopy()
        {
            ACombatCapture newCopy = new ACombatCapture()
            {
                ID = this.ID,
                AttackerPlayer = this.AttackerPlayer,
                AttackerPlayerSubtype = this.AttackerPlayerSubtype,
                AttackerPlayerName = this.AttackerPlayerName,
                AttackerArmyName = this.AttackerArmyName,
                DefenderPlayer = this.DefenderPlayer,
                DefenderPlayerSubtype = this.DefenderPlayerSubtype,
                DefenderPlayerName = this.DefenderPlayerName,
                DefenderArmyName = this.DefenderArmyName,
                WinningPlayer = this.WinningPlayer,
                TerrainType = this.TerrainType,
                TileCoord = this.TileCoord,
                FortificationBonus = this.FortificationBonus,
                RiverCrossingBonus = this.RiverCrossingBonus,
                TacticsValueAttacker = this.TacticsValueAttacker,
                TacticsModifierAttacker = this.TacticsModifierAttacker,
                TacticsValueDefender = this.TacticsValueDefender,
                TacticsModifierDefender = this.TacticsModifierDefender,
                BattleName = this.BattleName,
                BattleYear = this.BattleYear,
                BattleContext = this.BattleContext,
                DefenderEraIndex = this.DefenderEraIndex,
                TurnNumber = this.TurnNumber,
                AttackerLeader = this.AttackerLeader,
                AttackerLeaderDisplayName = this.AttackerLeaderDisplayName,
                DefenderLeader = this.DefenderLeader,
                DefenderLeaderDisplayName = this.DefenderLeaderDisplayName,
                IncludeAirRounds = this.IncludeAirRounds
            };

            // Rounds are deep-copied so the copy can be stored independently of the capture still
            // being written. CurrentRound is not carried over and stays null in the copy.
            for (int r = 0; r < this.Rounds.Count; r++)
            {
                var copyRound = this.Rounds[r].CreateCopy();
                newCopy.Rounds.Add(copyRound);
            }

            // The dictionary is rebuilt entry by entry instead of being assigned, so the copy owns
            // its own static data.
            newCopy.UnitStaticDataDict = new SerializableDictionary<string, ACombatProxyStaticData>();
            foreach (var entry in this.UnitStaticDataDict)
            {
                newCopy.UnitStaticDataDict.Add(entry.Key, new ACombatProxyStaticData(entry.Value));
            }

            return newCopy;
        }

        // Utility
        public static string GetUnitProxyID(AEntityCharacter forUnit)
        {
            // id_index
            return forUnit.GetUniqueID();
        }
    }


    /// ACombatCaptureEvent is a generic blob of supplemental data to go along with an event type.
    [Serializable]
    public class ACombatCaptureEvent 
    {
        public ACombatCaptureEventType EventType;

        public List<string> EventKeys = new List<string>();
        public List<float> EventParams = new List<float>();

        // String names for the source/target units
        public string EventSourceID;
        public string EventTargetID;

        public string LogMessage;
        
        /// <summary>
        /// The keys and params are parallel lists, so entries must be added only through this
        /// method to keep their indices aligned.
        /// </summary>
        public void AddEventParam(string k, float v)
        {
            EventKeys.Add(k);
            EventParams.Add(v);
        }

        /// <summary>
        /// This is a linear search by exact ordinal match. If a key was added twice, the first
        /// value wins.
        /// </summary>
        public float GetParam(string k)
        {
            for (int i = 0; i < EventKeys.Count; i++)
            {
                if (k.CompareTo(EventKeys[i]) == 0)
                {
                    return EventParams[i];
                }
            }
            // A missing key reads as 0, which is indistinguishable from a recorded zero.
            return 0.0f;
        }

        public ACombatCaptureEvent CreateCopy()
        {
            ACombatCaptureEvent newEvent = new ACombatCaptureEvent()
            {
                EventType = this.EventType,
                EventSourceID = this.EventSourceID,
                EventTargetID = this.EventTargetID,
                LogMessage = this.LogMessage
            };
            
            // Strings and floats are immutable or value types, so copying the list contents is a
            // full copy.
            newEvent.EventKeys.AddRange(this.EventKeys);
            newEvent.EventParams.AddRange(this.EventParams);
            return newEvent;
        }
    }

    [Serializable]
    public class ACombatResultEntry
    {
        public int TargetVal;
        public string ID;
        public List<ACardEffect> Effects = new List<ACardEffect>();
    }

    public class ACombatInitiativeEntry
    {
        public AEntityCharacter Unit;
        public float Initiative;
        public float Tiebreaker;
    }

    // Only used by the combat simulator, which has an abbreviated list of what gets cached
    public class ACombatSimulationReinforcementEntry
    {
        public int TileHash;
        public int PlayerNum;
        public Dictionary<string, int> Units = new Dictionary<string, int>();
    }

    // === Combat simulation data ===
    public class ACombatSimulation
    {
        // Maps the combat sim's tile hash to the simulated results for that combat
        // The tile hash is computed in a similar manner to the Union State Hash,
        // except it stores that information local to the combat tile (meaning the
        // further way you get from the combat tile, the fuzzier the information becomes)
        public Dictionary<string, List<ACombatSimulationResult>> Results = new Dictionary<string, List<ACombatSimulationResult>>();
        // How many of for each combat unit type we've seen air reinforcements composed of
        public List<ACombatSimulationReinforcementEntry> AirReinforcements = new List<ACombatSimulationReinforcementEntry>();

        /// <summary>
        /// Only Results counts toward emptiness, so a simulation holding just air reinforcements
        /// still reports as empty.
        /// </summary>
        public bool IsEmpty()
        {
            if (Results.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This counts how many of each unit type have reinforced a given tile. The entries are
        /// found by a linear scan over the tiles.
        /// </summary>
        public void AddReinforcementEntry(AEntityCharacter reinforceUnit, int tileHash)
        {
            // find entry for that tile
            ACombatSimulationReinforcementEntry myEntry = null;
            foreach (var entry in AirReinforcements)
            {
                if (entry.TileHash == tileHash)
                {
                    myEntry = entry;
                    break;
                }
            }

            // No entry for this tile, make a new one
            if (myEntry == null)
            {
                myEntry = new ACombatSimulationReinforcementEntry();
                myEntry.TileHash = tileHash;
                // The owning player is set from whichever unit first reinforces the tile. Later
                // units from another player are still tallied under this same entry.
                myEntry.PlayerNum = reinforceUnit.PlayerNum;
                AirReinforcements.Add(myEntry);
            }

            // Look for entry for this unit

            // Make if not exist
            if(!myEntry.Units.ContainsKey(reinforceUnit.TypeID))
            {
                myEntry.Units.Add(reinforceUnit.TypeID, 0);
            }

            // Increment
            int cnt = myEntry.Units[reinforceUnit.TypeID] + 1;
            myEntry.Units[reinforceUnit.TypeID] = cnt;
        }

    }


    // === Combat manager (for playback) === 
    [Serializable]   
    public class ACombatManagerState
    {
        /// <summary>
        /// This holds the ID to assign to the next stored combat capture.
        /// </summary>
        public int NextCombatID;
        public List<ACombatCapture> StoredCombats = new List<ACombatCapture>();
    }

    // === The entity struct ====
    public class ACombatEntity
    {
        public AEntityCharacter Unit;
        public AGameData DataComponent; // Combat data component
        public int PlayerNum;  // Player we're supposed to play for

        // Reference to a combat proxy if we're worried about the state before the combat round resolves
        // (We're playing back or analyzing a captured round.)
        public ACombatProxy Proxy;

        /// <summary>
        /// The proxy is left null for live combat. It is set only when reading a captured round's
        /// pre-resolution state.
        /// </summary>
        public ACombatEntity(AEntityCharacter unit, AGameData dataComp, int plrNum, ACombatProxy proxy = null)
        {
            Unit = unit;
            DataComponent = dataComp;
            PlayerNum = plrNum;
            Proxy = proxy;
        }
    }

    // === Boosts === 
    public class ACombatModifier
    {
        // Units of type ModTargetType + param ... that have my type + param ... and meet condition ... get ModVal
        public string ModStat; // Atk / Def / Moves (+Range)
        public float ModVal;
        /// <summary>
        /// Modifiers multiply by default, so a ModVal of 1 means no change under the default
        /// operator.
        /// </summary>
        public EffectOperator ModOp = EffectOperator.MUL;
        public List<ACombatModifierCondition> ModConditions = new List<ACombatModifierCondition>();
    }

    [Serializable]
    public class ACombatModifierCondition
    {
        public ACombatModifierType ModType;
        public bool IsTagParam;
        public string ModParam;
        public int ModParamInt;
        public CombatRole ModRole;
    }
}
