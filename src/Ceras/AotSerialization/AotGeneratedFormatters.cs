/*
 * Reads and writes four game-state types as binary by handing each field to a sub-formatter for
 * its type, with all of them advancing one shared offset into a byte buffer. Serialize and the
 * map-free branch of Deserialize walk the fields in the same fixed sequence, so that sequence is
 * the byte layout. Once SetMapping installs a versioning map, Deserialize follows the map's entry
 * order instead, reading listed fields into runtime fields and skipping data for fields with no
 * runtime counterpart. Skip runs Deserialize on a throwaway instance only to move the offset past
 * one whole value.
 */
using System;
using Ceras;
using Ceras.Formatters;
using Ceras.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Resolvers;
using ElveNo;



namespace Ceras.AotSerialization
{
	#pragma warning disable CS1591

	using Ceras.Formatters.AotGenerator;
	
	#region Formatters
	
	
	/// <summary>
	/// Handles AGameSnapshot_PerTurnPlayerInfo, whose 21 fields take runtime indexes 0 to 20 in the
	/// same order Serialize writes them.
	/// </summary>
	class AGameSnapshot_PerTurnPlayerInfoFormatter : IFormatter<AGameSnapshot_PerTurnPlayerInfo>, IGeneratedFormatter
	{
		/// <summary>
		/// Writes dictionaries first, then lists, then scalars and strings. Reading without a map
		/// depends on this exact order, so moving, adding or removing a line here changes the
		/// layout and breaks reading existing data.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, AGameSnapshot_PerTurnPlayerInfo value)
		{
			// buffer is passed by ref so a sub-formatter can replace the array, and offset by ref
			// so each write starts where the previous one ended.
			_aGameSnapshot_SerializableDictionary_int_floatFormatter.Serialize(ref buffer, ref offset, value.DiplomaticVibes);
			_aGameSnapshot_SerializableDictionary_int_stringFormatter.Serialize(ref buffer, ref offset, value.DiplomaticStatus);
			_aGameSnapshot_SerializableDictionary_string_intFormatter.Serialize(ref buffer, ref offset, value.Units);
			_aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.ResourceIncome);
			// One string-to-float dictionary formatter serves five fields in a row; nothing in the
			// bytes marks which is which, only their position in the sequence.
			_aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.ResourceUpkeep);
			_aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.Resources);
			_aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.ScoreBreakdown);
			_aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.SoFab);
			_list_AGameSnapshot_EventFormatter.Serialize(ref buffer, ref offset, value.Events);
			_list_AGameSnapshot_PerTurnCityInfoFormatter.Serialize(ref buffer, ref offset, value.Cities);
			_list_AGameSnapshot_PerTurnOutpostInfoFormatter.Serialize(ref buffer, ref offset, value.Outposts);
			_list_AGameSnapshot_PerTurnVassalInfoFormatter.Serialize(ref buffer, ref offset, value.Vassals);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.ChosenDomains);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.Techs);
			// The scalar formatters share the same buffer and offset, so the first float starts
			// exactly where CurrentAge's bytes end.
			_intFormatter.Serialize(ref buffer, ref offset, value.CurrentAge);
			_floatFormatter.Serialize(ref buffer, ref offset, value.CultureMeterMax);
			_floatFormatter.Serialize(ref buffer, ref offset, value.CurrentTechProgress);
			_floatFormatter.Serialize(ref buffer, ref offset, value.MilitaryPower);
			_floatFormatter.Serialize(ref buffer, ref offset, value.Score);
			_stringFormatter.Serialize(ref buffer, ref offset, value.CurrentTech);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Religion);
		}

		/// <summary>
		/// Fills the fields of the passed instance through ref, so sub-formatters write straight
		/// into value's fields, and any field not read keeps the value it already had.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref AGameSnapshot_PerTurnPlayerInfo value)
		{
			// With no map, the data is assumed to have exactly the layout Serialize writes today.
			if (_versioningMap is null)
			{
				// Must mirror Serialize line for line; a single mismatch makes every later field
				// read from the wrong offset.
				_aGameSnapshot_SerializableDictionary_int_floatFormatter.Deserialize(buffer, ref offset, ref value.DiplomaticVibes);
				_aGameSnapshot_SerializableDictionary_int_stringFormatter.Deserialize(buffer, ref offset, ref value.DiplomaticStatus);
				_aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.Units);
				_aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.ResourceIncome);
				_aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.ResourceUpkeep);
				_aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.Resources);
				_aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.ScoreBreakdown);
				_aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.SoFab);
				_list_AGameSnapshot_EventFormatter.Deserialize(buffer, ref offset, ref value.Events);
				_list_AGameSnapshot_PerTurnCityInfoFormatter.Deserialize(buffer, ref offset, ref value.Cities);
				_list_AGameSnapshot_PerTurnOutpostInfoFormatter.Deserialize(buffer, ref offset, ref value.Outposts);
				_list_AGameSnapshot_PerTurnVassalInfoFormatter.Deserialize(buffer, ref offset, ref value.Vassals);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ChosenDomains);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.Techs);
				_intFormatter.Deserialize(buffer, ref offset, ref value.CurrentAge);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.CultureMeterMax);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.CurrentTechProgress);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.MilitaryPower);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.Score);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.CurrentTech);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Religion);
			}
			else
			{
				// Each map entry describes one field stored in the data, in stored order, so the
				// loop consumes the bytes sequentially even when the runtime fields are arranged
				// differently. For example, entries with runtime indexes 19, -1 and 14 read
				// CurrentTech, skip one stored field, then read CurrentAge, and leave the other 18
				// fields untouched. An empty map reads nothing and leaves offset unchanged.
				for (int i = 0; i < _versioningMap.Count; i++)
				{
					var versioning = _versioningMap[i];
					switch (versioning.RuntimeIndex)
					{
						// -1 marks a stored field the runtime type has no place for; its own skip
						// formatter only advances offset past its bytes, so later entries stay
						// aligned.
						case -1:
						{
							versioning.SkipFormatter.Skip(buffer, ref offset);
							break;
						}
						// Runtime indexes 0 to 20 match the Serialize order, so index 0 is
						// DiplomaticVibes. If an index appears twice, the field is read twice and
						// the later value wins.
						case 0:
						{
							_aGameSnapshot_SerializableDictionary_int_floatFormatter.Deserialize(buffer, ref offset, ref value.DiplomaticVibes);
							break;
						}
						case 1:
						{
							_aGameSnapshot_SerializableDictionary_int_stringFormatter.Deserialize(buffer, ref offset, ref value.DiplomaticStatus);
							break;
						}
						case 2:
						{
							_aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.Units);
							break;
						}
						case 3:
						{
							_aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.ResourceIncome);
							break;
						}
						case 4:
						{
							_aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.ResourceUpkeep);
							break;
						}
						case 5:
						{
							_aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.Resources);
							break;
						}
						case 6:
						{
							_aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.ScoreBreakdown);
							break;
						}
						case 7:
						{
							_aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.SoFab);
							break;
						}
						case 8:
						{
							_list_AGameSnapshot_EventFormatter.Deserialize(buffer, ref offset, ref value.Events);
							break;
						}
						case 9:
						{
							_list_AGameSnapshot_PerTurnCityInfoFormatter.Deserialize(buffer, ref offset, ref value.Cities);
							break;
						}
						case 10:
						{
							_list_AGameSnapshot_PerTurnOutpostInfoFormatter.Deserialize(buffer, ref offset, ref value.Outposts);
							break;
						}
						case 11:
						{
							_list_AGameSnapshot_PerTurnVassalInfoFormatter.Deserialize(buffer, ref offset, ref value.Vassals);
							break;
						}
						case 12:
						{
							_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ChosenDomains);
							break;
						}
						case 13:
						{
							_list_stringFormatter.Deserialize(buffer, ref offset, ref value.Techs);
							break;
						}
						case 14:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.CurrentAge);
							break;
						}
						case 15:
						{
							_floatFormatter.Deserialize(buffer, ref offset, ref value.CultureMeterMax);
							break;
						}
						case 16:
						{
							_floatFormatter.Deserialize(buffer, ref offset, ref value.CurrentTechProgress);
							break;
						}
						case 17:
						{
							_floatFormatter.Deserialize(buffer, ref offset, ref value.MilitaryPower);
							break;
						}
						case 18:
						{
							_floatFormatter.Deserialize(buffer, ref offset, ref value.Score);
							break;
						}
						case 19:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.CurrentTech);
							break;
						}
						case 20:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Religion);
							break;
						}
						// Any index outside -1 to 20 stops deserialization with a CerasException
						// that names this type.
						default:
							throw new CerasException("Unknown field mapping ID " + versioning.RuntimeIndex + " for type " + "ElveNo.AGameSnapshot_PerTurnPlayerInfo");
					}
				}
			}
		}
	
		/// <summary>
		/// Moves offset past one serialized value by fully deserializing it into an instance that
		/// is then discarded, so skipping costs as much as reading.
		/// </summary>
		public void Skip(byte[] buffer, ref int offset)
		{
			// GetUninitializedObject makes an instance without running any constructor, so every
			// field starts as null or zero before Deserialize fills it.
			AGameSnapshot_PerTurnPlayerInfo dummy = (AGameSnapshot_PerTurnPlayerInfo)RuntimeHelpers.GetUninitializedObject(typeof(AGameSnapshot_PerTurnPlayerInfo));
			Deserialize(buffer, ref offset, ref dummy);
		}
		
		/// <summary>
		/// Stays null until SetMapping runs, and that null is what selects the fixed-order read
		/// path in Deserialize.
		/// </summary>
		List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
		/// <summary>
		/// Stores the list by reference without copying, so changes made to that list later also
		/// change how Deserialize reads.
		/// </summary>
		public void SetMapping(List<Ceras.CPG.CpgVersioningMapEntry> mapping)
		{
			this._versioningMap = mapping;
		}

		/// <summary>
		/// Every one of these fields must hold an instance before the first Serialize, Deserialize
		/// or Skip call; nothing in this class assigns them, so a null one fails at its first use.
		/// </summary>
		IFormatter<AGameSnapshot_SerializableDictionary<System.Int32,System.Single>> _aGameSnapshot_SerializableDictionary_int_floatFormatter;
		IFormatter<AGameSnapshot_SerializableDictionary<System.Int32,System.String>> _aGameSnapshot_SerializableDictionary_int_stringFormatter;
		IFormatter<AGameSnapshot_SerializableDictionary<System.String,System.Int32>> _aGameSnapshot_SerializableDictionary_string_intFormatter;
		/// <summary>
		/// Shared by ResourceIncome, ResourceUpkeep, Resources, ScoreBreakdown and SoFab.
		/// </summary>
		IFormatter<AGameSnapshot_SerializableDictionary<System.String,System.Single>> _aGameSnapshot_SerializableDictionary_string_floatFormatter;
		IFormatter<List<ElveNo.AGameSnapshot_Event>> _list_AGameSnapshot_EventFormatter;
		IFormatter<List<ElveNo.AGameSnapshot_PerTurnCityInfo>> _list_AGameSnapshot_PerTurnCityInfoFormatter;
		IFormatter<List<ElveNo.AGameSnapshot_PerTurnOutpostInfo>> _list_AGameSnapshot_PerTurnOutpostInfoFormatter;
		IFormatter<List<ElveNo.AGameSnapshot_PerTurnVassalInfo>> _list_AGameSnapshot_PerTurnVassalInfoFormatter;
		IFormatter<List<System.String>> _list_stringFormatter;
		IFormatter<System.Int32> _intFormatter;
		/// <summary>
		/// Used for four fields: CultureMeterMax, CurrentTechProgress, MilitaryPower and Score.
		/// </summary>
		IFormatter<System.Single> _floatFormatter;
		IFormatter<System.String> _stringFormatter;
	}
	
	/// <summary>
	/// Handles AGameSnapshot_BasePlayerInfo: two ints and five strings, with runtime indexes 0 to 6
	/// in Serialize order.
	/// </summary>
	class AGameSnapshot_BasePlayerInfoFormatter : IFormatter<AGameSnapshot_BasePlayerInfo>, IGeneratedFormatter
	{
		/// <summary>
		/// The two ints come before the five strings, and the map-free read expects the same order.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, AGameSnapshot_BasePlayerInfo value)
		{
			_intFormatter.Serialize(ref buffer, ref offset, value.AIDifficulty);
			_intFormatter.Serialize(ref buffer, ref offset, value.ID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.AIPersonality);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Color);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Name);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Nation);
			_stringFormatter.Serialize(ref buffer, ref offset, value.PlayerType);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref AGameSnapshot_BasePlayerInfo value)
		{
			// A null map means the data is read in the current Serialize order.
			if (_versioningMap is null)
			{
				_intFormatter.Deserialize(buffer, ref offset, ref value.AIDifficulty);
				_intFormatter.Deserialize(buffer, ref offset, ref value.ID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.AIPersonality);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Color);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Name);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Nation);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.PlayerType);
			}
			else
			{
				// For example, a map with indexes 4, -1 and 0 reads Name, skips one stored field,
				// then reads AIDifficulty, and leaves ID, AIPersonality, Color, Nation and
				// PlayerType as they were.
				for (int i = 0; i < _versioningMap.Count; i++)
				{
					var versioning = _versioningMap[i];
					switch (versioning.RuntimeIndex)
					{
						case -1:
						{
							versioning.SkipFormatter.Skip(buffer, ref offset);
							break;
						}
						case 0:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.AIDifficulty);
							break;
						}
						case 1:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.ID);
							break;
						}
						case 2:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.AIPersonality);
							break;
						}
						case 3:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Color);
							break;
						}
						case 4:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Name);
							break;
						}
						case 5:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Nation);
							break;
						}
						case 6:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.PlayerType);
							break;
						}
						// Indexes above 6 or below -1 end the read with a CerasException that
						// names this type.
						default:
							throw new CerasException("Unknown field mapping ID " + versioning.RuntimeIndex + " for type " + "ElveNo.AGameSnapshot_BasePlayerInfo");
					}
				}
			}
		}
	
		public void Skip(byte[] buffer, ref int offset)
		{
			// No constructor runs for this instance, so its fields start as null or zero and only
			// serve as somewhere for Deserialize to write.
			AGameSnapshot_BasePlayerInfo dummy = (AGameSnapshot_BasePlayerInfo)RuntimeHelpers.GetUninitializedObject(typeof(AGameSnapshot_BasePlayerInfo));
			Deserialize(buffer, ref offset, ref dummy);
		}
		
		List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
		public void SetMapping(List<Ceras.CPG.CpgVersioningMapEntry> mapping)
		{
			this._versioningMap = mapping;
		}

		/// <summary>
		/// One int formatter and one string formatter serve all seven fields; order alone tells
		/// them apart in the bytes.
		/// </summary>
		IFormatter<System.Int32> _intFormatter;
		IFormatter<System.String> _stringFormatter;
	}
	
	/// <summary>
	/// Handles AGameState, the largest of these layouts, with 29 fields at runtime indexes 0 to 28
	/// in Serialize order.
	/// </summary>
	class AGameStateFormatter : IFormatter<AGameState>, IGeneratedFormatter
	{
		/// <summary>
		/// Nested objects go first, then the phase, four flags, six lists, twelve ints, the random
		/// generator state and two strings, and the map-free read repeats exactly this sequence.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, AGameState value)
		{
			_aGameDataStateFormatter.Serialize(ref buffer, ref offset, value.GameData);
			_aGameResultLogFormatter.Serialize(ref buffer, ref offset, value.ResultLog);
			_gamePhaseFormatter.Serialize(ref buffer, ref offset, value.CurrentPhase);
			_boolFormatter.Serialize(ref buffer, ref offset, value.GameIsValidForTelemetry);
			_boolFormatter.Serialize(ref buffer, ref offset, value.IsGameOver);
			_boolFormatter.Serialize(ref buffer, ref offset, value.OnlineGame);
			_boolFormatter.Serialize(ref buffer, ref offset, value.ShouldDoAutosaves);
			_list_ACrisisHistoryEntryFormatter.Serialize(ref buffer, ref offset, value.CrisisHistory);
			_list_AEntityFreeIDInfoFormatter.Serialize(ref buffer, ref offset, value.EntityFreeIDs);
			_list_AEntityInfoEntryFormatter.Serialize(ref buffer, ref offset, value.EntityInfo);
			_list_AEntityNameTableStateFormatter.Serialize(ref buffer, ref offset, value.NameTables);
			_list_intFormatter.Serialize(ref buffer, ref offset, value.CombatSimulationSeeds);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.ChosenAges);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.ExistingReligions);
			_intFormatter.Serialize(ref buffer, ref offset, value.CommandManagerExecutableCommandID);
			_intFormatter.Serialize(ref buffer, ref offset, value.CommandManagerLastExecutedCommandID);
			_intFormatter.Serialize(ref buffer, ref offset, value.CurrentPlayerID);
			_intFormatter.Serialize(ref buffer, ref offset, value.NextAutosaveTurn);
			_intFormatter.Serialize(ref buffer, ref offset, value.NextFreeCommandID);
			_intFormatter.Serialize(ref buffer, ref offset, value.NextFreeFakeNeutralPlayerOffset);
			_intFormatter.Serialize(ref buffer, ref offset, value.NextFreeStackID);
			_intFormatter.Serialize(ref buffer, ref offset, value.Seed);
			_intFormatter.Serialize(ref buffer, ref offset, value.TurnCount);
			_intFormatter.Serialize(ref buffer, ref offset, value.TurnCountLimit);
			_intFormatter.Serialize(ref buffer, ref offset, value.TurnCountWarning);
			_intFormatter.Serialize(ref buffer, ref offset, value.TurnYearConversionSet);
			// GameRand goes through a formatter of its own for System.Random, so whatever that
			// formatter writes for it sits between TurnYearConversionSet and FullLogText.
			_randomFormatter.Serialize(ref buffer, ref offset, value.GameRand);
			_stringFormatter.Serialize(ref buffer, ref offset, value.FullLogText);
			_stringFormatter.Serialize(ref buffer, ref offset, value.GameID);
		}

		/// <summary>
		/// Has the same two paths as the other formatters; every field read goes through ref into
		/// value, so value must already refer to an instance.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref AGameState value)
		{
			if (_versioningMap is null)
			{
				_aGameDataStateFormatter.Deserialize(buffer, ref offset, ref value.GameData);
				_aGameResultLogFormatter.Deserialize(buffer, ref offset, ref value.ResultLog);
				_gamePhaseFormatter.Deserialize(buffer, ref offset, ref value.CurrentPhase);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.GameIsValidForTelemetry);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.IsGameOver);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.OnlineGame);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.ShouldDoAutosaves);
				_list_ACrisisHistoryEntryFormatter.Deserialize(buffer, ref offset, ref value.CrisisHistory);
				_list_AEntityFreeIDInfoFormatter.Deserialize(buffer, ref offset, ref value.EntityFreeIDs);
				_list_AEntityInfoEntryFormatter.Deserialize(buffer, ref offset, ref value.EntityInfo);
				_list_AEntityNameTableStateFormatter.Deserialize(buffer, ref offset, ref value.NameTables);
				_list_intFormatter.Deserialize(buffer, ref offset, ref value.CombatSimulationSeeds);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ChosenAges);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ExistingReligions);
				_intFormatter.Deserialize(buffer, ref offset, ref value.CommandManagerExecutableCommandID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.CommandManagerLastExecutedCommandID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.CurrentPlayerID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.NextAutosaveTurn);
				_intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeCommandID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeFakeNeutralPlayerOffset);
				_intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeStackID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.Seed);
				_intFormatter.Deserialize(buffer, ref offset, ref value.TurnCount);
				_intFormatter.Deserialize(buffer, ref offset, ref value.TurnCountLimit);
				_intFormatter.Deserialize(buffer, ref offset, ref value.TurnCountWarning);
				_intFormatter.Deserialize(buffer, ref offset, ref value.TurnYearConversionSet);
				_randomFormatter.Deserialize(buffer, ref offset, ref value.GameRand);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.FullLogText);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.GameID);
			}
			else
			{
				// Each entry is one stored field in stored order. An entry with runtime index 26
				// reads GameRand wherever it sits in the stored data.
				for (int i = 0; i < _versioningMap.Count; i++)
				{
					var versioning = _versioningMap[i];
					switch (versioning.RuntimeIndex)
					{
						// Skipping a field that has no runtime place keeps the offset aligned for
						// the entries after it.
						case -1:
						{
							versioning.SkipFormatter.Skip(buffer, ref offset);
							break;
						}
						case 0:
						{
							_aGameDataStateFormatter.Deserialize(buffer, ref offset, ref value.GameData);
							break;
						}
						case 1:
						{
							_aGameResultLogFormatter.Deserialize(buffer, ref offset, ref value.ResultLog);
							break;
						}
						case 2:
						{
							_gamePhaseFormatter.Deserialize(buffer, ref offset, ref value.CurrentPhase);
							break;
						}
						case 3:
						{
							_boolFormatter.Deserialize(buffer, ref offset, ref value.GameIsValidForTelemetry);
							break;
						}
						case 4:
						{
							_boolFormatter.Deserialize(buffer, ref offset, ref value.IsGameOver);
							break;
						}
						case 5:
						{
							_boolFormatter.Deserialize(buffer, ref offset, ref value.OnlineGame);
							break;
						}
						case 6:
						{
							_boolFormatter.Deserialize(buffer, ref offset, ref value.ShouldDoAutosaves);
							break;
						}
						case 7:
						{
							_list_ACrisisHistoryEntryFormatter.Deserialize(buffer, ref offset, ref value.CrisisHistory);
							break;
						}
						case 8:
						{
							_list_AEntityFreeIDInfoFormatter.Deserialize(buffer, ref offset, ref value.EntityFreeIDs);
							break;
						}
						case 9:
						{
							_list_AEntityInfoEntryFormatter.Deserialize(buffer, ref offset, ref value.EntityInfo);
							break;
						}
						case 10:
						{
							_list_AEntityNameTableStateFormatter.Deserialize(buffer, ref offset, ref value.NameTables);
							break;
						}
						case 11:
						{
							_list_intFormatter.Deserialize(buffer, ref offset, ref value.CombatSimulationSeeds);
							break;
						}
						case 12:
						{
							_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ChosenAges);
							break;
						}
						case 13:
						{
							_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ExistingReligions);
							break;
						}
						case 14:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.CommandManagerExecutableCommandID);
							break;
						}
						case 15:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.CommandManagerLastExecutedCommandID);
							break;
						}
						case 16:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.CurrentPlayerID);
							break;
						}
						case 17:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.NextAutosaveTurn);
							break;
						}
						case 18:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeCommandID);
							break;
						}
						case 19:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeFakeNeutralPlayerOffset);
							break;
						}
						case 20:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeStackID);
							break;
						}
						case 21:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.Seed);
							break;
						}
						case 22:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.TurnCount);
							break;
						}
						case 23:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.TurnCountLimit);
							break;
						}
						case 24:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.TurnCountWarning);
							break;
						}
						case 25:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.TurnYearConversionSet);
							break;
						}
						case 26:
						{
							_randomFormatter.Deserialize(buffer, ref offset, ref value.GameRand);
							break;
						}
						case 27:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.FullLogText);
							break;
						}
						case 28:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.GameID);
							break;
						}
						// Runtime indexes 0 to 28 are valid; anything else throws rather than
						// guessing a layout.
						default:
							throw new CerasException("Unknown field mapping ID " + versioning.RuntimeIndex + " for type " + "ElveNo.AGameState");
					}
				}
			}
		}
	
		/// <summary>
		/// Deserializes a whole AGameState into a throwaway object, so nested game data and lists
		/// are fully read just to advance offset.
		/// </summary>
		public void Skip(byte[] buffer, ref int offset)
		{
			AGameState dummy = (AGameState)RuntimeHelpers.GetUninitializedObject(typeof(AGameState));
			Deserialize(buffer, ref offset, ref dummy);
		}
		
		List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
		public void SetMapping(List<Ceras.CPG.CpgVersioningMapEntry> mapping)
		{
			this._versioningMap = mapping;
		}

		/// <summary>
		/// As with the other formatters, these must all be set before use, and each field's type
		/// has to match the declared field type it reads into through ref.
		/// </summary>
		IFormatter<ElveNo.AGameDataState> _aGameDataStateFormatter;
		IFormatter<ElveNo.AGameResultLog> _aGameResultLogFormatter;
		IFormatter<ElveNo.GamePhase> _gamePhaseFormatter;
		IFormatter<System.Boolean> _boolFormatter;
		IFormatter<List<ElveNo.ACrisisHistoryEntry>> _list_ACrisisHistoryEntryFormatter;
		IFormatter<List<ElveNo.AEntityFreeIDInfo>> _list_AEntityFreeIDInfoFormatter;
		IFormatter<List<ElveNo.AEntityInfoEntry>> _list_AEntityInfoEntryFormatter;
		IFormatter<List<ElveNo.AEntityNameTableState>> _list_AEntityNameTableStateFormatter;
		IFormatter<List<System.Int32>> _list_intFormatter;
		IFormatter<List<System.String>> _list_stringFormatter;
		IFormatter<System.Int32> _intFormatter;
		IFormatter<System.Random> _randomFormatter;
		IFormatter<System.String> _stringFormatter;
	}
	
	/// <summary>
	/// Handles AEntityFreeIDInfo, a pair of FreeID and TypeID with runtime indexes 0 and 1.
	/// </summary>
	class AEntityFreeIDInfoFormatter : IFormatter<AEntityFreeIDInfo>, IGeneratedFormatter
	{
		/// <summary>
		/// FreeID is written before TypeID, which is the order the map-free read expects.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, AEntityFreeIDInfo value)
		{
			_intFormatter.Serialize(ref buffer, ref offset, value.FreeID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.TypeID);
		}

		/// <summary>
		/// Reads into value's fields through ref; with a map, a field missing from it keeps its
		/// prior value.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref AEntityFreeIDInfo value)
		{
			if (_versioningMap is null)
			{
				_intFormatter.Deserialize(buffer, ref offset, ref value.FreeID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.TypeID);
			}
			else
			{
				// For example, a map with indexes 1 and 0 reads TypeID first, then FreeID,
				// matching data that stored them in that order.
				for (int i = 0; i < _versioningMap.Count; i++)
				{
					var versioning = _versioningMap[i];
					switch (versioning.RuntimeIndex)
					{
						case -1:
						{
							versioning.SkipFormatter.Skip(buffer, ref offset);
							break;
						}
						case 0:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.FreeID);
							break;
						}
						case 1:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.TypeID);
							break;
						}
						// Indexes other than -1, 0 and 1 throw a CerasException that names this
						// type.
						default:
							throw new CerasException("Unknown field mapping ID " + versioning.RuntimeIndex + " for type " + "ElveNo.AEntityFreeIDInfo");
					}
				}
			}
		}
	
		public void Skip(byte[] buffer, ref int offset)
		{
			// Unlike the other Skip methods, this one builds its throwaway instance with new
			// rather than GetUninitializedObject; either way the instance is discarded once offset
			// has moved.
			AEntityFreeIDInfo dummy = new AEntityFreeIDInfo();
			Deserialize(buffer, ref offset, ref dummy);
		}
		
		List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
		public void SetMapping(List<Ceras.CPG.CpgVersioningMapEntry> mapping)
		{
			this._versioningMap = mapping;
		}

		/// <summary>
		/// Both must be set before any Serialize, Deserialize or Skip call.
		/// </summary>
		IFormatter<System.Int32> _intFormatter;
		IFormatter<System.String> _stringFormatter;
	}
	
	#endregion
	
	#pragma warning restore CS1591
}
