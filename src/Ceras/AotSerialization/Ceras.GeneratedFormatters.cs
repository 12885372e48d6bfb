/*
 * Converts nine ElveNo types to and from a flat byte array by passing each field, in a fixed
 * sequence, to a child formatter for that field's type. The running offset is passed by ref, so
 * each child starts reading or writing where the previous one stopped. Each class's child
 * formatters sit in fields it never assigns itself, so they must be filled in before Serialize,
 * Deserialize or Skip runs. Deserialize has two paths: with no versioning map it reads in
 * Serialize order; after SetMapping it walks the map and reads, skips or rejects each stored field
 * by its runtime index. Skip reuses Deserialize on a throwaway instance to pass over one stored
 * value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using Ceras.Helpers;
using Ceras;

#pragma warning disable 693
#pragma warning disable 219
namespace Ceras.AotSerialization
{
	#region Formatter for ElveNo.ACombatModifierProxy
	
	/// <summary>
	/// Writes and reads the fields of ElveNo.ACombatModifierProxy in one fixed order. The byte
	/// layout has no field names or tags, so the write order in Serialize and the read order in
	/// Deserialize must always stay identical.
	/// </summary>
	class ACombatModifierProxyFormatter : IFormatter<ElveNo.ACombatModifierProxy>, IGeneratedFormatter
	{
        // Version Mapping (C.P.G)
        List<CpgVersioningMapEntry> _versioningMap;

        /// <summary>
        /// Child formatters, one per distinct field type here. None is assigned inside this class,
        /// so a call to Serialize, Deserialize or Skip before they are set throws
        /// NullReferenceException on the first field.
        /// </summary>
        IFormatter<ElveNo.EffectOperator> _effectOperatorFormatter;
        IFormatter<ElveNo.SerializableDictionary<int, UInt64>> _serializableDictionary_int_ulongFormatter;
        IFormatter<List<ElveNo.ACombatModifierCondition>> _list_ACombatModifierConditionFormatter;
        IFormatter<float> _floatFormatter;
        IFormatter<string> _stringFormatter;

		/// <summary>
		/// Writes the five fields back to back, with nothing between them, and each child moves
		/// offset past its own bytes. Because buffer is passed by ref, a child can hand back a
		/// different array, so a caller must use buffer as it is after the call, not the array it
		/// passed in. The position of each line here fixes the runtime index that the versioning
		/// branch of Deserialize uses for that field.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ACombatModifierProxy value)
		{
            _effectOperatorFormatter.Serialize(ref buffer, ref offset, value.ModOp);
            _serializableDictionary_int_ulongFormatter.Serialize(ref buffer, ref offset, value.RoundEventDictionary);
            _list_ACombatModifierConditionFormatter.Serialize(ref buffer, ref offset, value.ModConditions);
            _floatFormatter.Serialize(ref buffer, ref offset, value.ModVal);
            _stringFormatter.Serialize(ref buffer, ref offset, value.ModStat);
        }

		/// <summary>
		/// Fills the instance that value refers to rather than building a new one. Each field is
		/// passed by ref, which C# allows only for fields and not properties, so the child writes
		/// straight into it.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ACombatModifierProxy value)
		{
			// A null map means the stored layout is taken to be this type's current one, so the
			// five fields are read in exactly the Serialize sequence.
			if (_versioningMap == null)
            {
                _effectOperatorFormatter.Deserialize(buffer, ref offset, ref value.ModOp);
                _serializableDictionary_int_ulongFormatter.Deserialize(buffer, ref offset, ref value.RoundEventDictionary);
                _list_ACombatModifierConditionFormatter.Deserialize(buffer, ref offset, ref value.ModConditions);
                _floatFormatter.Deserialize(buffer, ref offset, ref value.ModVal);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.ModStat);
            }
            else
            {
                // The loop runs once per stored field, in buffer order, and not once per current
                // field. For example, a map of [1, -1, 0] reads RoundEventDictionary, skips one
                // field this type no longer has, then reads ModOp. ModConditions, ModVal and
                // ModStat keep whatever value they held on entry. If two entries carry the same
                // index, that field is read twice and the later read wins.
                for (int i = 0; i < _versioningMap.Count; i++)
                {
                    var versionMapping = _versioningMap[i];
                    switch (versionMapping.RuntimeIndex)
                    {
                        case -1:
                            // An index of -1 marks a stored field with no counterpart in this
                            // type. Its entry supplies a formatter that only moves offset past
                            // those bytes, so the fields after it still start at the right place.
                            versionMapping.SkipFormatter.Skip(buffer, ref offset);
                            break;
                        case 0:
                            _effectOperatorFormatter.Deserialize(buffer, ref offset, ref value.ModOp);
                            break;
                        case 1:
                            _serializableDictionary_int_ulongFormatter.Deserialize(buffer, ref offset, ref value.RoundEventDictionary);
                            break;
                        case 2:
                            _list_ACombatModifierConditionFormatter.Deserialize(buffer, ref offset, ref value.ModConditions);
                            break;
                        case 3:
                            _floatFormatter.Deserialize(buffer, ref offset, ref value.ModVal);
                            break;
                        case 4:
                            _stringFormatter.Deserialize(buffer, ref offset, ref value.ModStat);
                            break;
                        // Any index outside -1..4 leaves no formatter to measure the field with.
                        // Reading stops with a CerasException instead of carrying on at an offset
                        // that would be wrong for every later field.
                        default:
                            throw new CerasException($"Unknown field mapping ID {versionMapping.RuntimeIndex} for type ElveNo.ACombatModifierProxy");
                    }
                }
            }
        }

        /// <summary>
        /// Passes over one stored value by reading it into a temporary instance that is then
        /// dropped, so only the change to offset survives. GetUninitializedObject creates that
        /// instance without running a constructor, so its fields start as zero or null. Because the
        /// work goes through Deserialize, a skip follows the current versioning map exactly as a
        /// real read would.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.ACombatModifierProxy tmp = (ElveNo.ACombatModifierProxy)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ACombatModifierProxy));
			Deserialize(buffer, ref offset, ref tmp);
        }
        
        /// <summary>
        /// Keeps a reference to the list, not a copy, so later edits to that list change how
        /// Deserialize reads. Passing null sends Deserialize back to the fixed-order path.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
	}
	#endregion

	#region Formatter for ElveNo.ACombatModifierCondition
	
	/// <summary>
	/// Same scheme as the other formatters here, for ElveNo.ACombatModifierCondition. Map indices
	/// 0..4 follow the Serialize order below.
	/// </summary>
	class ACombatModifierConditionFormatter : IFormatter<ElveNo.ACombatModifierCondition>, IGeneratedFormatter
	{
        // Version Mapping (C.P.G)
        List<CpgVersioningMapEntry> _versioningMap;

        /// <summary>
        /// Each of the five field types differs, so each child formatter here serves exactly one
        /// field.
        /// </summary>
        IFormatter<ElveNo.ACombatModifierType> _aCombatModifierTypeFormatter;
        IFormatter<ElveNo.CombatRole> _combatRoleFormatter;
        IFormatter<bool> _boolFormatter;
        IFormatter<int> _intFormatter;
        IFormatter<string> _stringFormatter;

		/// <summary>
		/// ModType goes first and ModParam last. Moving a line changes where every later field
		/// begins in the bytes, so older data would then be read into the wrong fields.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ACombatModifierCondition value)
		{
            _aCombatModifierTypeFormatter.Serialize(ref buffer, ref offset, value.ModType);
            _combatRoleFormatter.Serialize(ref buffer, ref offset, value.ModRole);
            _boolFormatter.Serialize(ref buffer, ref offset, value.IsTagParam);
            _intFormatter.Serialize(ref buffer, ref offset, value.ModParamInt);
            _stringFormatter.Serialize(ref buffer, ref offset, value.ModParam);
        }

		/// <summary>
		/// Writes into the existing instance. On the versioned path, any field the map leaves out
		/// keeps its prior value; for the temporary object made by Skip, that value is zero or
		/// null.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ACombatModifierCondition value)
		{
			// Without a map, the reads follow the Serialize sequence one for one. Any field added
			// to or removed from Serialize must be added to or removed from both this block and
			// the switch below.
			if (_versioningMap == null)
            {
                _aCombatModifierTypeFormatter.Deserialize(buffer, ref offset, ref value.ModType);
                _combatRoleFormatter.Deserialize(buffer, ref offset, ref value.ModRole);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.IsTagParam);
                _intFormatter.Deserialize(buffer, ref offset, ref value.ModParamInt);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.ModParam);
            }
            else
            {
                // For example, a map of [0, 1, -1, 3, 4] reads ModType and ModRole, skips one
                // stored field with no runtime match, then reads ModParamInt and ModParam.
                // IsTagParam is left untouched because no entry names index 2.
                for (int i = 0; i < _versioningMap.Count; i++)
                {
                    var versionMapping = _versioningMap[i];
                    switch (versionMapping.RuntimeIndex)
                    {
                        case -1:
                            // The skipped bytes are measured by the formatter carried in the map
                            // entry, not by any of this class's children, so a field can be
                            // skipped even when its type no longer exists here.
                            versionMapping.SkipFormatter.Skip(buffer, ref offset);
                            break;
                        case 0:
                            _aCombatModifierTypeFormatter.Deserialize(buffer, ref offset, ref value.ModType);
                            break;
                        case 1:
                            _combatRoleFormatter.Deserialize(buffer, ref offset, ref value.ModRole);
                            break;
                        case 2:
                            _boolFormatter.Deserialize(buffer, ref offset, ref value.IsTagParam);
                            break;
                        case 3:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.ModParamInt);
                            break;
                        case 4:
                            _stringFormatter.Deserialize(buffer, ref offset, ref value.ModParam);
                            break;
                        default:
                            // The exception names the type and the bad index. It leaves value
                            // partly filled, up to the last field read before the unknown entry.
                            throw new CerasException($"Unknown field mapping ID {versionMapping.RuntimeIndex} for type ElveNo.ACombatModifierCondition");
                    }
                }
            }
        }

        /// <summary>
        /// This skip gives the same result as a full read, but the caller never sees the filled
        /// object. Its cost grows with ModParam's length and with the size of whatever the other
        /// formatters read.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.ACombatModifierCondition tmp = (ElveNo.ACombatModifierCondition)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ACombatModifierCondition));
			Deserialize(buffer, ref offset, ref tmp);
        }
        
        /// <summary>
        /// Store a map only when the incoming bytes were written with a different field set.
        /// Leaving it null assumes the stored layout matches the current one.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
	}
	#endregion

	#region Formatter for ElveNo.ABuffProxy
	
	/// <summary>
	/// Formatter for ElveNo.ABuffProxy. It holds three fields, with map indices 0..2 in the order
	/// Effects, BuffID, BuffName.
	/// </summary>
	class ABuffProxyFormatter : IFormatter<ElveNo.ABuffProxy>, IGeneratedFormatter
	{
        // Version Mapping (C.P.G)
        List<CpgVersioningMapEntry> _versioningMap;

        IFormatter<List<ElveNo.BuffEffectEntry>> _list_BuffEffectEntryFormatter;
        /// <summary>
        /// One string formatter serves both BuffID and BuffName, so nothing in the bytes tells
        /// those two fields apart except their position.
        /// </summary>
        IFormatter<string> _stringFormatter;

		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ABuffProxy value)
		{
            // Effects comes first, so the whole encoded list, however long, sits ahead of both
            // strings in the buffer.
            _list_BuffEffectEntryFormatter.Serialize(ref buffer, ref offset, value.Effects);
            // Swapping these two lines, or the matching pair of reads, raises no error. Every
            // record would simply come back with BuffID and BuffName exchanged.
            _stringFormatter.Serialize(ref buffer, ref offset, value.BuffID);
            _stringFormatter.Serialize(ref buffer, ref offset, value.BuffName);
        }

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ABuffProxy value)
		{
			// Without a map, Effects is read first and then the two strings, matching Serialize
			// exactly.
			if (_versioningMap == null)
            {
                _list_BuffEffectEntryFormatter.Deserialize(buffer, ref offset, ref value.Effects);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.BuffID);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.BuffName);
            }
            else
            {
                // For example, a map of [-1, 1, 2] skips a stored field in slot 0 and then reads
                // BuffID and BuffName. Effects keeps whatever list, or null, it held before.
                for (int i = 0; i < _versioningMap.Count; i++)
                {
                    var versionMapping = _versioningMap[i];
                    switch (versionMapping.RuntimeIndex)
                    {
                        case -1:
                            versionMapping.SkipFormatter.Skip(buffer, ref offset);
                            break;
                        case 0:
                            _list_BuffEffectEntryFormatter.Deserialize(buffer, ref offset, ref value.Effects);
                            break;
                        case 1:
                            _stringFormatter.Deserialize(buffer, ref offset, ref value.BuffID);
                            break;
                        case 2:
                            _stringFormatter.Deserialize(buffer, ref offset, ref value.BuffName);
                            break;
                        default:
                            // Any index above 2 or below -1 stops the read here. By then, value
                            // may already hold the fields read before the unknown entry.
                            throw new CerasException($"Unknown field mapping ID {versionMapping.RuntimeIndex} for type ElveNo.ABuffProxy");
                    }
                }
            }
        }

        /// <summary>
        /// The temporary ABuffProxy is built without a constructor, so its Effects starts null
        /// until Deserialize fills it or the map leaves it out.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.ABuffProxy tmp = (ElveNo.ABuffProxy)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ABuffProxy));
			Deserialize(buffer, ref offset, ref tmp);
        }
        
        /// <summary>
        /// The same rule holds as for the other classes: the list is kept by reference, and null
        /// restores fixed-order reads.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
	}
	#endregion

	#region Formatter for ElveNo.APlayerAIState
	
	/// <summary>
	/// Formatter for ElveNo.APlayerAIState, the top-level planning record. It nests the data view
	/// and the operations list, whose formatters carry their own versioning maps.
	/// </summary>
	class APlayerAIStateFormatter : IFormatter<ElveNo.APlayerAIState>, IGeneratedFormatter
	{
        // Version Mapping (C.P.G)
        List<CpgVersioningMapEntry> _versioningMap;

        /// <summary>
        /// _list_stringFormatter serves four fields and _intFormatter serves two, so the line order
        /// alone keeps those fields apart in the bytes.
        /// </summary>
        IFormatter<ElveNo.APlayerAIDataView> _aPlayerAIDataViewFormatter;
        IFormatter<bool> _boolFormatter;
        IFormatter<List<ElveNo.APlayerAIOperationBase>> _list_APlayerAIOperationBaseFormatter;
        IFormatter<List<int>> _list_intFormatter;
        IFormatter<List<string>> _list_stringFormatter;
        IFormatter<int> _intFormatter;

		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.APlayerAIState value)
		{
            // DataView is written first, and every byte its formatter produces, including its
            // nested lists, comes before RebuildGoalTags. Any change to that nested layout shifts
            // where each later field of this type starts.
            _aPlayerAIDataViewFormatter.Serialize(ref buffer, ref offset, value.DataView);
            _boolFormatter.Serialize(ref buffer, ref offset, value.RebuildGoalTags);
            _list_APlayerAIOperationBaseFormatter.Serialize(ref buffer, ref offset, value.Operations);
            _list_intFormatter.Serialize(ref buffer, ref offset, value.PendingChoiceMessages);
            // ActiveGoalCards, GoalTags, InactiveGoalCards and StartingBuilds share one formatter
            // and one encoding. Reordering these four lines would silently move the contents
            // between the lists.
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.ActiveGoalCards);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.GoalTags);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.InactiveGoalCards);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.StartingBuilds);
            // NextOperationID and NumTurnsNoDomain are two ints through the same formatter. Only
            // their position distinguishes them, just as it does for the string lists above.
            _intFormatter.Serialize(ref buffer, ref offset, value.NextOperationID);
            _intFormatter.Serialize(ref buffer, ref offset, value.NumTurnsNoDomain);
        }

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.APlayerAIState value)
		{
			// The fixed path reads all ten fields, DataView first and NumTurnsNoDomain last, in
			// the same sequence as Serialize.
			if (_versioningMap == null)
            {
                _aPlayerAIDataViewFormatter.Deserialize(buffer, ref offset, ref value.DataView);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.RebuildGoalTags);
                _list_APlayerAIOperationBaseFormatter.Deserialize(buffer, ref offset, ref value.Operations);
                _list_intFormatter.Deserialize(buffer, ref offset, ref value.PendingChoiceMessages);
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActiveGoalCards);
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.GoalTags);
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.InactiveGoalCards);
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.StartingBuilds);
                _intFormatter.Deserialize(buffer, ref offset, ref value.NextOperationID);
                _intFormatter.Deserialize(buffer, ref offset, ref value.NumTurnsNoDomain);
            }
            else
            {
                // For example, a stored map of [0, 1, 2, 3, 4, 5, 6, 7, 8] reads the first nine
                // fields. NumTurnsNoDomain, index 9, is never read and keeps its value on entry,
                // such as 0 after Skip.
                for (int i = 0; i < _versioningMap.Count; i++)
                {
                    var versionMapping = _versioningMap[i];
                    switch (versionMapping.RuntimeIndex)
                    {
                        case -1:
                            versionMapping.SkipFormatter.Skip(buffer, ref offset);
                            break;
                        case 0:
                            // Index 0 gives control to the DataView child, which consumes the
                            // entire nested value before this loop moves on to the next entry.
                            _aPlayerAIDataViewFormatter.Deserialize(buffer, ref offset, ref value.DataView);
                            break;
                        case 1:
                            _boolFormatter.Deserialize(buffer, ref offset, ref value.RebuildGoalTags);
                            break;
                        case 2:
                            _list_APlayerAIOperationBaseFormatter.Deserialize(buffer, ref offset, ref value.Operations);
                            break;
                        case 3:
                            _list_intFormatter.Deserialize(buffer, ref offset, ref value.PendingChoiceMessages);
                            break;
                        case 4:
                            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActiveGoalCards);
                            break;
                        case 5:
                            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.GoalTags);
                            break;
                        case 6:
                            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.InactiveGoalCards);
                            break;
                        case 7:
                            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.StartingBuilds);
                            break;
                        case 8:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.NextOperationID);
                            break;
                        case 9:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.NumTurnsNoDomain);
                            break;
                        default:
                            // Valid indices here run from -1 to 9. Anything else ends the read
                            // with the type name and the bad index in the message.
                            throw new CerasException($"Unknown field mapping ID {versionMapping.RuntimeIndex} for type ElveNo.APlayerAIState");
                    }
                }
            }
        }

        /// <summary>
        /// Skipping this type walks the whole nested DataView and the Operations list through
        /// Deserialize, so it costs as much as a full read.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.APlayerAIState tmp = (ElveNo.APlayerAIState)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.APlayerAIState));
			Deserialize(buffer, ref offset, ref tmp);
        }
        
        /// <summary>
        /// The map set here applies to this type only. The formatters for DataView and the
        /// Operations list keep whatever maps they hold, so each level has to be mapped on its own.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
	}
	#endregion

	#region Formatter for ElveNo.APlayerAIOperation_TakeCity
	
	/// <summary>
	/// Formatter for ElveNo.APlayerAIOperation_TakeCity. It has eight fields: CurrentState first,
	/// then the reinforcement list, then six ints at indices 2..7.
	/// </summary>
	class APlayerAIOperation_TakeCityFormatter : IFormatter<ElveNo.APlayerAIOperation_TakeCity>, IGeneratedFormatter
	{
        // Version Mapping (C.P.G)
        List<CpgVersioningMapEntry> _versioningMap;

        /// <summary>
        /// This formatter handles OpState, a type nested inside APlayerAIOperation_TakeCity, and
        /// serves only CurrentState.
        /// </summary>
        IFormatter<ElveNo.APlayerAIOperation_TakeCity.OpState> _opStateFormatter;
        IFormatter<List<int>> _list_intFormatter;
        IFormatter<int> _intFormatter;

		/// <summary>
		/// CurrentState and then ReinforcingArmies come first. The six ints that follow share one
		/// formatter, so their relative sequence is the only thing that marks which value is
		/// AssignedArmy and which is TargetFront.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.APlayerAIOperation_TakeCity value)
		{
            _opStateFormatter.Serialize(ref buffer, ref offset, value.CurrentState);
            _list_intFormatter.Serialize(ref buffer, ref offset, value.ReinforcingArmies);
            // Inserting a new int field between these lines would not fail at write time. Data
            // written before the change would load each later int into its neighbour.
            _intFormatter.Serialize(ref buffer, ref offset, value.AssignedArmy);
            _intFormatter.Serialize(ref buffer, ref offset, value.FightCommitTurns);
            _intFormatter.Serialize(ref buffer, ref offset, value.OperationID);
            _intFormatter.Serialize(ref buffer, ref offset, value.PlayerID);
            _intFormatter.Serialize(ref buffer, ref offset, value.StagingLocation);
            _intFormatter.Serialize(ref buffer, ref offset, value.TargetFront);
        }

		/// <summary>
		/// Without a map, the eight reads follow Serialize one for one, with index 0 at the top and
		/// index 7 at the bottom.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.APlayerAIOperation_TakeCity value)
		{
			if (_versioningMap == null)
            {
                _opStateFormatter.Deserialize(buffer, ref offset, ref value.CurrentState);
                _list_intFormatter.Deserialize(buffer, ref offset, ref value.ReinforcingArmies);
                _intFormatter.Deserialize(buffer, ref offset, ref value.AssignedArmy);
                _intFormatter.Deserialize(buffer, ref offset, ref value.FightCommitTurns);
                _intFormatter.Deserialize(buffer, ref offset, ref value.OperationID);
                _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerID);
                _intFormatter.Deserialize(buffer, ref offset, ref value.StagingLocation);
                _intFormatter.Deserialize(buffer, ref offset, ref value.TargetFront);
            }
            else
            {
                // For example, a map of [0, 1, 2, -1, 4, 5, 6, 7] skips the stored slot for index
                // 3, so FightCommitTurns keeps its prior value while the other seven fields are
                // read.
                for (int i = 0; i < _versioningMap.Count; i++)
                {
                    var versionMapping = _versioningMap[i];
                    switch (versionMapping.RuntimeIndex)
                    {
                        case -1:
                            versionMapping.SkipFormatter.Skip(buffer, ref offset);
                            break;
                        case 0:
                            _opStateFormatter.Deserialize(buffer, ref offset, ref value.CurrentState);
                            break;
                        case 1:
                            _list_intFormatter.Deserialize(buffer, ref offset, ref value.ReinforcingArmies);
                            break;
                        case 2:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.AssignedArmy);
                            break;
                        case 3:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.FightCommitTurns);
                            break;
                        case 4:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.OperationID);
                            break;
                        case 5:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerID);
                            break;
                        case 6:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.StagingLocation);
                            break;
                        case 7:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.TargetFront);
                            break;
                        default:
                            // Any index above 7 ends the read. Fields read before the unknown
                            // entry stay set on value.
                            throw new CerasException($"Unknown field mapping ID {versionMapping.RuntimeIndex} for type ElveNo.APlayerAIOperation_TakeCity");
                    }
                }
            }
        }

        /// <summary>
        /// The temporary TakeCity instance starts with CurrentState at its zero value and
        /// ReinforcingArmies null. Those values are overwritten only for entries the map lists.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.APlayerAIOperation_TakeCity tmp = (ElveNo.APlayerAIOperation_TakeCity)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.APlayerAIOperation_TakeCity));
			Deserialize(buffer, ref offset, ref tmp);
        }
        
        /// <summary>
        /// The list is stored without a copy or a check; its indices are first checked in
        /// Deserialize, one entry at a time.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
	}
	#endregion

	#region Formatter for ElveNo.APlayerAIDataView
	
	/// <summary>
	/// Formatter for ElveNo.APlayerAIDataView, the AI's record of known armies, sighted entities
	/// and fronts. Map indices run 0..5 in Serialize order.
	/// </summary>
	class APlayerAIDataViewFormatter : IFormatter<ElveNo.APlayerAIDataView>, IGeneratedFormatter
	{
        // Version Mapping (C.P.G)
        List<CpgVersioningMapEntry> _versioningMap;

        /// <summary>
        /// OutbreakTiles is a HashSet&lt;int&gt;, not a list, so it has its own child formatter
        /// even though its elements are ints.
        /// </summary>
        IFormatter<HashSet<int>> _hashSet_intFormatter;
        IFormatter<List<ElveNo.ADataViewArmy>> _list_ADataViewArmyFormatter;
        IFormatter<List<ElveNo.ADataViewEntity>> _list_ADataViewEntityFormatter;
        IFormatter<List<ElveNo.ADataViewFront>> _list_ADataViewFrontFormatter;
        IFormatter<int> _intFormatter;

		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.APlayerAIDataView value)
		{
            // The set comes first, then the three lists of armies, entities and fronts, then two
            // ints. Each list's own element formatter runs inside these calls.
            _hashSet_intFormatter.Serialize(ref buffer, ref offset, value.OutbreakTiles);
            _list_ADataViewArmyFormatter.Serialize(ref buffer, ref offset, value.Armies);
            _list_ADataViewEntityFormatter.Serialize(ref buffer, ref offset, value.RawEntities);
            _list_ADataViewFrontFormatter.Serialize(ref buffer, ref offset, value.Fronts);
            // NextFreeFrontID and PlayerNum share _intFormatter, so their order here is what tells
            // them apart in the bytes.
            _intFormatter.Serialize(ref buffer, ref offset, value.NextFreeFrontID);
            _intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
        }

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.APlayerAIDataView value)
		{
			// The fixed path reads indices 0 through 5 in Serialize order. OutbreakTiles is filled
			// first and PlayerNum last.
			if (_versioningMap == null)
            {
                _hashSet_intFormatter.Deserialize(buffer, ref offset, ref value.OutbreakTiles);
                _list_ADataViewArmyFormatter.Deserialize(buffer, ref offset, ref value.Armies);
                _list_ADataViewEntityFormatter.Deserialize(buffer, ref offset, ref value.RawEntities);
                _list_ADataViewFrontFormatter.Deserialize(buffer, ref offset, ref value.Fronts);
                _intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeFrontID);
                _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
            }
            else
            {
                // For example, a map of [0, 1, 2, 3, 5] reads everything except NextFreeFrontID,
                // which keeps the value it had on entry.
                for (int i = 0; i < _versioningMap.Count; i++)
                {
                    var versionMapping = _versioningMap[i];
                    switch (versionMapping.RuntimeIndex)
                    {
                        case -1:
                            versionMapping.SkipFormatter.Skip(buffer, ref offset);
                            break;
                        case 0:
                            _hashSet_intFormatter.Deserialize(buffer, ref offset, ref value.OutbreakTiles);
                            break;
                        case 1:
                            _list_ADataViewArmyFormatter.Deserialize(buffer, ref offset, ref value.Armies);
                            break;
                        case 2:
                            _list_ADataViewEntityFormatter.Deserialize(buffer, ref offset, ref value.RawEntities);
                            break;
                        case 3:
                            _list_ADataViewFrontFormatter.Deserialize(buffer, ref offset, ref value.Fronts);
                            break;
                        case 4:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeFrontID);
                            break;
                        case 5:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                            break;
                        default:
                            // The valid range here is -1 to 5. Any other index ends the read after
                            // whatever fields the earlier entries set.
                            throw new CerasException($"Unknown field mapping ID {versionMapping.RuntimeIndex} for type ElveNo.APlayerAIDataView");
                    }
                }
            }
        }

        /// <summary>
        /// Skipping walks all three nested lists through Deserialize, so the offset ends just past
        /// the last stored field of this value.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.APlayerAIDataView tmp = (ElveNo.APlayerAIDataView)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.APlayerAIDataView));
			Deserialize(buffer, ref offset, ref tmp);
        }
        
        /// <summary>
        /// Replacing the map affects only later reads; a read already in progress keeps using the
        /// list it started with, unless that list object itself is edited.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
	}
	#endregion

	#region Formatter for ElveNo.ADataViewFront
	
	/// <summary>
	/// Formatter for ElveNo.ADataViewFront. It has five fields, with map indices 0..4.
	/// </summary>
	class ADataViewFrontFormatter : IFormatter<ElveNo.ADataViewFront>, IGeneratedFormatter
	{
        // Version Mapping (C.P.G)
        List<CpgVersioningMapEntry> _versioningMap;

        /// <summary>
        /// Both ATileCoord fields go through one formatter, and both int fields go through another.
        /// </summary>
        IFormatter<ElveNo.ADataViewFrontType> _aDataViewFrontTypeFormatter;
        IFormatter<ElveNo.ATileCoord> _aTileCoordFormatter;
        IFormatter<int> _intFormatter;

		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ADataViewFront value)
		{
            _aDataViewFrontTypeFormatter.Serialize(ref buffer, ref offset, value.FrontType);
            // FrontRegionCoord is written before TileCoord. Since both use the same formatter,
            // swapping these lines would exchange the two coordinates in stored data without any
            // error.
            _aTileCoordFormatter.Serialize(ref buffer, ref offset, value.FrontRegionCoord);
            _aTileCoordFormatter.Serialize(ref buffer, ref offset, value.TileCoord);
            // FrontID and TileRadius are likewise told apart only by their position after the two
            // coordinates.
            _intFormatter.Serialize(ref buffer, ref offset, value.FrontID);
            _intFormatter.Serialize(ref buffer, ref offset, value.TileRadius);
        }

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ADataViewFront value)
		{
			// Without a map, the five reads mirror Serialize: FrontType, the two coordinates, then
			// FrontID and TileRadius.
			if (_versioningMap == null)
            {
                _aDataViewFrontTypeFormatter.Deserialize(buffer, ref offset, ref value.FrontType);
                _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.FrontRegionCoord);
                _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TileCoord);
                _intFormatter.Deserialize(buffer, ref offset, ref value.FrontID);
                _intFormatter.Deserialize(buffer, ref offset, ref value.TileRadius);
            }
            else
            {
                // For example, a map of [0, -1, 2, 3, 4] skips the stored region coordinate, so
                // FrontRegionCoord keeps its prior value while TileCoord is still read from the
                // next stored slot.
                for (int i = 0; i < _versioningMap.Count; i++)
                {
                    var versionMapping = _versioningMap[i];
                    switch (versionMapping.RuntimeIndex)
                    {
                        case -1:
                            versionMapping.SkipFormatter.Skip(buffer, ref offset);
                            break;
                        case 0:
                            _aDataViewFrontTypeFormatter.Deserialize(buffer, ref offset, ref value.FrontType);
                            break;
                        case 1:
                            _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.FrontRegionCoord);
                            break;
                        case 2:
                            _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TileCoord);
                            break;
                        case 3:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.FrontID);
                            break;
                        case 4:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.TileRadius);
                            break;
                        default:
                            // The only indices handled are -1 to 4; any other ends the read here.
                            throw new CerasException($"Unknown field mapping ID {versionMapping.RuntimeIndex} for type ElveNo.ADataViewFront");
                    }
                }
            }
        }

        /// <summary>
        /// A skip always reads every stored field through Deserialize, including both coordinates,
        /// before the temporary object is dropped.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.ADataViewFront tmp = (ElveNo.ADataViewFront)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ADataViewFront));
			Deserialize(buffer, ref offset, ref tmp);
        }
        
        /// <summary>
        /// Passing null returns this formatter to reading the five fields in Serialize order.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
	}
	#endregion

	#region Formatter for ElveNo.ADataViewEntity
	
	/// <summary>
	/// Formatter for ElveNo.ADataViewEntity, one sighting of an entity. The map indices are 0
	/// KnownPosition, 1 LastSeen, 2 PlayerNum, 3 EntityID.
	/// </summary>
	class ADataViewEntityFormatter : IFormatter<ElveNo.ADataViewEntity>, IGeneratedFormatter
	{
        // Version Mapping (C.P.G)
        List<CpgVersioningMapEntry> _versioningMap;

        /// <summary>
        /// KnownPosition uses the tile formatter, LastSeen and PlayerNum share the int formatter,
        /// and EntityID uses the string formatter.
        /// </summary>
        IFormatter<ElveNo.ATileCoord> _aTileCoordFormatter;
        IFormatter<int> _intFormatter;
        IFormatter<string> _stringFormatter;

		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ADataViewEntity value)
		{
            // The coordinate comes first, then the two ints, and the string comes last, so
            // EntityID's variable length does not move where the other fields start.
            _aTileCoordFormatter.Serialize(ref buffer, ref offset, value.KnownPosition);
            // LastSeen comes before PlayerNum, and because both are ints the bytes carry nothing
            // else that separates them.
            _intFormatter.Serialize(ref buffer, ref offset, value.LastSeen);
            _intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
            _stringFormatter.Serialize(ref buffer, ref offset, value.EntityID);
        }

		/// <summary>
		/// Without a map, the reads mirror Serialize. With one, EntityID is read only if some entry
		/// carries index 3.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ADataViewEntity value)
		{
			if (_versioningMap == null)
            {
                _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.KnownPosition);
                _intFormatter.Deserialize(buffer, ref offset, ref value.LastSeen);
                _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.EntityID);
            }
            else
            {
                // For example, a map of [3, 0] reads EntityID from the first stored slot and
                // KnownPosition from the second, leaving LastSeen and PlayerNum unchanged.
                for (int i = 0; i < _versioningMap.Count; i++)
                {
                    var versionMapping = _versioningMap[i];
                    switch (versionMapping.RuntimeIndex)
                    {
                        case -1:
                            versionMapping.SkipFormatter.Skip(buffer, ref offset);
                            break;
                        case 0:
                            _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.KnownPosition);
                            break;
                        case 1:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.LastSeen);
                            break;
                        case 2:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                            break;
                        case 3:
                            _stringFormatter.Deserialize(buffer, ref offset, ref value.EntityID);
                            break;
                        default:
                            // Indices above 3 end the read. The exception message carries the type
                            // name to show which nested formatter failed.
                            throw new CerasException($"Unknown field mapping ID {versionMapping.RuntimeIndex} for type ElveNo.ADataViewEntity");
                    }
                }
            }
        }

        /// <summary>
        /// The temporary entity has EntityID null until Deserialize reads it. The object is dropped
        /// once offset has moved past the value.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.ADataViewEntity tmp = (ElveNo.ADataViewEntity)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ADataViewEntity));
			Deserialize(buffer, ref offset, ref tmp);
        }
        
        /// <summary>
        /// The map applies only to ADataViewEntity values. Other formatters hold their own maps.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
	}
	#endregion

	#region Formatter for ElveNo.ADataViewArmy
	
	/// <summary>
	/// Formatter for ElveNo.ADataViewArmy. The map indices are 0 PlayerNum, 1 ArmyStrength, 2
	/// EntityCount, 3 ArmyCenterPosAsString.
	/// </summary>
	class ADataViewArmyFormatter : IFormatter<ElveNo.ADataViewArmy>, IGeneratedFormatter
	{
        // Version Mapping (C.P.G)
        List<CpgVersioningMapEntry> _versioningMap;

        /// <summary>
        /// PlayerNum uses the int formatter. ArmyStrength and EntityCount both go through the float
        /// formatter, and ArmyCenterPosAsString uses the string formatter.
        /// </summary>
        IFormatter<int> _intFormatter;
        IFormatter<float> _floatFormatter;
        IFormatter<string> _stringFormatter;

		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ADataViewArmy value)
		{
            _intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
            // ArmyStrength and EntityCount share one formatter, so exchanging these two lines
            // would silently swap the values in stored data.
            _floatFormatter.Serialize(ref buffer, ref offset, value.ArmyStrength);
            _floatFormatter.Serialize(ref buffer, ref offset, value.EntityCount);
            _stringFormatter.Serialize(ref buffer, ref offset, value.ArmyCenterPosAsString);
        }

		/// <summary>
		/// Without a map, the four reads follow Serialize: PlayerNum, then the two floats, then the
		/// position string.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ADataViewArmy value)
		{
			if (_versioningMap == null)
            {
                _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                _floatFormatter.Deserialize(buffer, ref offset, ref value.ArmyStrength);
                _floatFormatter.Deserialize(buffer, ref offset, ref value.EntityCount);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.ArmyCenterPosAsString);
            }
            else
            {
                // For example, a map of [0, 1, -1, 3] reads PlayerNum and ArmyStrength, skips the
                // stored slot for index 2, then reads ArmyCenterPosAsString. EntityCount is left
                // as it was.
                for (int i = 0; i < _versioningMap.Count; i++)
                {
                    var versionMapping = _versioningMap[i];
                    switch (versionMapping.RuntimeIndex)
                    {
                        case -1:
                            versionMapping.SkipFormatter.Skip(buffer, ref offset);
                            break;
                        case 0:
                            _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                            break;
                        case 1:
                            _floatFormatter.Deserialize(buffer, ref offset, ref value.ArmyStrength);
                            break;
                        case 2:
                            _floatFormatter.Deserialize(buffer, ref offset, ref value.EntityCount);
                            break;
                        case 3:
                            _stringFormatter.Deserialize(buffer, ref offset, ref value.ArmyCenterPosAsString);
                            break;
                        default:
                            // Valid indices run from -1 to 3. Any other value ends the read with a
                            // CerasException that names ADataViewArmy.
                            throw new CerasException($"Unknown field mapping ID {versionMapping.RuntimeIndex} for type ElveNo.ADataViewArmy");
                    }
                }
            }
        }

        /// <summary>
        /// As in the other classes, skipping means a full read into an object made without a
        /// constructor, and only the new offset is kept.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.ADataViewArmy tmp = (ElveNo.ADataViewArmy)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ADataViewArmy));
			Deserialize(buffer, ref offset, ref tmp);
        }
        
        /// <summary>
        /// The map is stored by reference, and null restores the fixed four-field read.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
	}
	#endregion

	// Formatter count: 9
}
