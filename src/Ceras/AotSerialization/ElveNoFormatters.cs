/*
 * Converts several ElveNo game-state types to and from a byte buffer, using one fixed field order
 * per type and handing each field to the formatter for that field's type. Serialize always writes
 * every field in that order, and each inner call moves offset past the bytes it wrote. If no
 * versioning map has been set, Deserialize reads the fields back in the same order. Once
 * SetMapping supplies a map, Deserialize walks the map entries instead, reading a field for each
 * known index and stepping over stored data for index -1. Skip runs Deserialize on a throwaway
 * uninitialized instance only to move offset, and no class here assigns its per-field formatter
 * fields.
 */
using System;
using System.Collections.Generic;
using Ceras;
using Ceras.Exceptions;
using Ceras.Formatters;
using Ceras.CPG;

namespace Ceras.AotSerialization
{
    /// <summary>
    /// Formatter for ANetworkManagerState, which has a single field, UserIDs. It is the smallest
    /// case of the pattern that every class below repeats: the same four methods and the same -1
    /// skip case.
    /// </summary>
    internal class ANetworkManagerStateFormatter : Ceras.Formatters.IFormatter<ElveNo.ANetworkManagerState>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
    {
        // ============================================
        // Mapping
        // ============================================
        System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// Reads and writes the whole List&lt;ulong&gt; held in UserIDs. Serialize, Deserialize and
        /// Skip all call it, so it must be non-null before any of them runs, or that call throws
        /// NullReferenceException.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<System.UInt64>> _list_ulongFormatter;
        // ============================================
        // Serialize 

        public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.ANetworkManagerState value)
        {
            // UserIDs
            _list_ulongFormatter.Serialize(ref buffer, ref offset, value.UserIDs);
        }
        // ============================================
        // Deserialize

        public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.ANetworkManagerState value)
        {
            // It's possible we have no mapping, so just do it the hardcoded way!
            if (_versioningMap == null)
            {
                // UserIDs
                _list_ulongFormatter.Deserialize(buffer, ref offset, ref value.UserIDs);
                // This return is required, because the loop below reads _versioningMap.Count and
                // would throw on this path, where the map is null.
                return;
            }

            // Each map entry stands for one field as stored in the buffer, and the entries are in
            // buffer order. Each entry therefore consumes its bytes before the next one starts. An
            // empty map reads nothing and leaves both offset and value unchanged.
            for (int i = 0; i < _versioningMap.Count; i++)
            {
                CpgVersioningMapEntry mapping = _versioningMap[i];

                // RuntimeIndex selects the current field that receives the stored data. Here 0
                // means UserIDs, and -1 means the stored field has no counterpart in this type.
                switch (mapping.RuntimeIndex)
                {
                    case -1: // SkipFormatter
                    {
                        // Index -1 has no field formatter in this class, so the entry's own
                        // SkipFormatter moves offset past the stored bytes and nothing is
                        // assigned.
                        mapping.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    }
                    // Example: the map [-1, 0] steps over one leading stored field and then reads
                    // UserIDs. The map [-1] moves offset but leaves UserIDs as it was before the
                    // call.
                    case 0: // UserIDs
                    {
                        _list_ulongFormatter.Deserialize(buffer, ref offset, ref value.UserIDs);
                        break;
                    }
                    // Any index other than -1 or 0 ends the read with an exception. Bytes already
                    // consumed by earlier entries stay consumed, and any field they filled keeps
                    // its new value.
                    default: throw new CerasException($"Unknown field mapping ID {mapping.RuntimeIndex} for type ElveNo.ANetworkManagerState");
                }
            }
        }
        // ============================================
        // Skip

        public void Skip(System.Byte[] buffer, ref System.Int32 offset)
        {
            // GetUninitializedObject creates the instance without running a constructor, so every
            // field starts at its default value. The object only receives the read and is dropped
            // when Skip returns.
            ElveNo.ANetworkManagerState value = (ElveNo.ANetworkManagerState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ANetworkManagerState));
            // Going through Deserialize makes Skip follow the same versioning map, so offset ends
            // exactly where a real read of this object would leave it.
            Deserialize(buffer, ref offset, ref value);
        }
        // ============================================
        // Versioning Map

        public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
        {
            // Replaces any earlier map, and passing null puts Deserialize back on the fixed-order
            // path. The map affects reading only, since Serialize never looks at it.
            _versioningMap = mapping;
        }
        // ============================================

    }


    /// <summary>
    /// Formatter for ACityState, which has seven fields. Fields with the same type share one inner
    /// formatter, so only the order of the calls tells those fields apart.
    /// </summary>
    internal class ACityStateFormatter : Ceras.Formatters.IFormatter<ElveNo.ACityState>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
    {
        // ============================================
        // Mapping
        // ============================================
        System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// Shared by ControlledLocations and LinkedTownLocations, which are written and read one
        /// right after the other.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.ATileCoord>> _list_ATileCoordFormatter;
        /// <summary>
        /// Handles the TradeEntries list as a whole, including its count and its elements, in a
        /// single call.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.ATradeEntry>> _list_ATradeEntryFormatter;
        /// <summary>
        /// Shared by ActiveNeeds and ProductionQueue. Both are List&lt;string&gt;, so nothing in
        /// this class's bytes tells them apart, and their order in Serialize and in Deserialize
        /// must match.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<System.String>> _list_stringFormatter;
        /// <summary>
        /// Handles PlayerNum, the only int field in ACityState.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Int32> _intFormatter;
        /// <summary>
        /// Handles EntityID, which is the last field written, so it also comes last in the
        /// fixed-order read.
        /// </summary>
        Ceras.Formatters.IFormatter<System.String> _stringFormatter;
        // ============================================
        // Serialize 

        public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.ACityState value)
        {
            // ControlledLocations
            _list_ATileCoordFormatter.Serialize(ref buffer, ref offset, value.ControlledLocations);
            // LinkedTownLocations
            _list_ATileCoordFormatter.Serialize(ref buffer, ref offset, value.LinkedTownLocations);
            // TradeEntries
            _list_ATradeEntryFormatter.Serialize(ref buffer, ref offset, value.TradeEntries);
            // ActiveNeeds
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.ActiveNeeds);
            // ProductionQueue
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.ProductionQueue);
            // PlayerNum
            _intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
            // EntityID
            _stringFormatter.Serialize(ref buffer, ref offset, value.EntityID);
        }
        // ============================================
        // Deserialize

        public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.ACityState value)
        {
            // It's possible we have no mapping, so just do it the hardcoded way!
            if (_versioningMap == null)
            {
                // ControlledLocations
                _list_ATileCoordFormatter.Deserialize(buffer, ref offset, ref value.ControlledLocations);
                // LinkedTownLocations
                _list_ATileCoordFormatter.Deserialize(buffer, ref offset, ref value.LinkedTownLocations);
                // TradeEntries
                _list_ATradeEntryFormatter.Deserialize(buffer, ref offset, ref value.TradeEntries);
                // ActiveNeeds
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActiveNeeds);
                // ProductionQueue
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ProductionQueue);
                // PlayerNum
                _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                // EntityID
                _stringFormatter.Deserialize(buffer, ref offset, ref value.EntityID);
                // Ends the fixed-order read, so the versioned loop below does not run. The seven
                // calls above must mirror Serialize exactly. If two same-typed fields such as
                // ActiveNeeds and ProductionQueue were swapped, each list would load into the
                // other with no error raised.
                return;
            }

            // Example: the map [0, 1, -1, 6] reads both coordinate lists, steps over one stored
            // field, then reads EntityID. TradeEntries, ActiveNeeds, ProductionQueue and PlayerNum
            // keep whatever values they held before the call.
            for (int i = 0; i < _versioningMap.Count; i++)
            {
                CpgVersioningMapEntry mapping = _versioningMap[i];

                // Indexes 0 to 6 follow the order in which Serialize writes the fields, from
                // ControlledLocations through EntityID.
                switch (mapping.RuntimeIndex)
                {
                    case -1: // SkipFormatter
                    {
                        // Moves offset past a stored field that has no counterpart in ACityState.
                        // No member of value changes.
                        mapping.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    }
                    // The same list formatter serves index 0 and index 1. The index alone decides
                    // which of the two coordinate fields is filled.
                    case 0: // ControlledLocations
                    {
                        _list_ATileCoordFormatter.Deserialize(buffer, ref offset, ref value.ControlledLocations);
                        break;
                    }
                    case 1: // LinkedTownLocations
                    {
                        _list_ATileCoordFormatter.Deserialize(buffer, ref offset, ref value.LinkedTownLocations);
                        break;
                    }
                    // TradeEntries is read as a complete list at whatever position its entry has
                    // in the map.
                    case 2: // TradeEntries
                    {
                        _list_ATradeEntryFormatter.Deserialize(buffer, ref offset, ref value.TradeEntries);
                        break;
                    }
                    // Indexes 3 and 4 both use the string-list formatter, and the index chooses
                    // whether ActiveNeeds or ProductionQueue receives the list.
                    case 3: // ActiveNeeds
                    {
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActiveNeeds);
                        break;
                    }
                    case 4: // ProductionQueue
                    {
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ProductionQueue);
                        break;
                    }
                    // PlayerNum is filled here only when the map lists it. Otherwise it keeps its
                    // prior value, which is 0 when the call comes from Skip.
                    case 5: // PlayerNum
                    {
                        _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                        break;
                    }
                    case 6: // EntityID
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.EntityID);
                        break;
                    }
                    // Any index other than -1 through 6 throws. Entries before the bad one have
                    // already advanced offset and written their fields.
                    default: throw new CerasException($"Unknown field mapping ID {mapping.RuntimeIndex} for type ElveNo.ACityState");
                }
            }
        }
        // ============================================
        // Skip

        public void Skip(System.Byte[] buffer, ref System.Int32 offset)
        {
            // The instance is created without a constructor, so all seven fields start as null or
            // 0. Reading into it costs the same allocations as a real read, but the result is
            // discarded.
            ElveNo.ACityState value = (ElveNo.ACityState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ACityState));
            // Skip relies on Deserialize to follow either the fixed order or the map, so the two
            // paths can never disagree about how many bytes an ACityState takes.
            Deserialize(buffer, ref offset, ref value);
        }
        // ============================================
        // Versioning Map

        public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
        {
            // Stores the caller's list reference as is, and Deserialize indexes into it on every
            // call, so the list should not be changed while a read is in progress.
            _versioningMap = mapping;
        }
        // ============================================

    }


    /// <summary>
    /// Formatter for ATradeEntry, which holds two bool fields and one string field.
    /// </summary>
    internal class ATradeEntryFormatter : Ceras.Formatters.IFormatter<ElveNo.ATradeEntry>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
    {
        // ============================================
        // Mapping
        // ============================================
        System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// Shared by Active and Import, which have the same type, so their relative order is the
        /// only thing that separates them in the buffer.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Boolean> _boolFormatter;
        /// <summary>
        /// Handles GoodsType, the last field written and read.
        /// </summary>
        Ceras.Formatters.IFormatter<System.String> _stringFormatter;
        // ============================================
        // Serialize 

        public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.ATradeEntry value)
        {
            // Active
            _boolFormatter.Serialize(ref buffer, ref offset, value.Active);
            // Import
            _boolFormatter.Serialize(ref buffer, ref offset, value.Import);
            // GoodsType
            _stringFormatter.Serialize(ref buffer, ref offset, value.GoodsType);
        }
        // ============================================
        // Deserialize

        public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.ATradeEntry value)
        {
            // It's possible we have no mapping, so just do it the hardcoded way!
            if (_versioningMap == null)
            {
                // Active
                _boolFormatter.Deserialize(buffer, ref offset, ref value.Active);
                // Import
                _boolFormatter.Deserialize(buffer, ref offset, ref value.Import);
                // GoodsType
                _stringFormatter.Deserialize(buffer, ref offset, ref value.GoodsType);
                // Stops here so the loop below, which requires a non-null map, is never reached on
                // this path.
                return;
            }

            // The loop makes one pass per stored field, so the number of map entries, not the
            // number of fields in ATradeEntry, decides how many reads take place.
            for (int i = 0; i < _versioningMap.Count; i++)
            {
                CpgVersioningMapEntry mapping = _versioningMap[i];

                // The indexes 0, 1 and 2 match the write order Active, Import, GoodsType.
                switch (mapping.RuntimeIndex)
                {
                    case -1: // SkipFormatter
                    {
                        // Steps over stored data for a field that ATradeEntry lacks. Only offset
                        // changes.
                        mapping.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    }
                    // Example: the map [1, 0, 2] would load the first stored bool into Import and
                    // the second into Active, because the index decides which field receives the
                    // data.
                    case 0: // Active
                    {
                        _boolFormatter.Deserialize(buffer, ref offset, ref value.Active);
                        break;
                    }
                    case 1: // Import
                    {
                        _boolFormatter.Deserialize(buffer, ref offset, ref value.Import);
                        break;
                    }
                    // GoodsType is filled only if the map includes index 2. Otherwise it stays as
                    // it was, which is null in Skip.
                    case 2: // GoodsType
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.GoodsType);
                        break;
                    }
                    // Any index outside -1 to 2 throws, and fields assigned by earlier entries
                    // keep their new values.
                    default: throw new CerasException($"Unknown field mapping ID {mapping.RuntimeIndex} for type ElveNo.ATradeEntry");
                }
            }
        }
        // ============================================
        // Skip

        public void Skip(System.Byte[] buffer, ref System.Int32 offset)
        {
            // This uninitialized instance receives the read only so that offset advances, and its
            // field values are thrown away.
            ElveNo.ATradeEntry value = (ElveNo.ATradeEntry)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ATradeEntry));
            // The same map that Deserialize uses decides how far offset moves here.
            Deserialize(buffer, ref offset, ref value);
        }
        // ============================================
        // Versioning Map

        public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
        {
            // A null mapping makes Deserialize read Active, Import and GoodsType in the fixed
            // order.
            _versioningMap = mapping;
        }
        // ============================================

    }


    /// <summary>
    /// Formatter for ACulturePower, which has ten fields: a nested ParamHelper value, two enum
    /// fields, two string lists, one int and four strings.
    /// </summary>
    internal class ACulturePowerFormatter : Ceras.Formatters.IFormatter<ElveNo.ACulturePower>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
    {
        // ============================================
        // Mapping
        // ============================================
        System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// The whole nested ParamHelper value is read and written by this one call, and this class
        /// never touches its inner fields.
        /// </summary>
        Ceras.Formatters.IFormatter<ElveNo.AParamHelper> _aParamHelperFormatter;
        /// <summary>
        /// EffectType gets its own formatter because its enum type is different from PowerType's.
        /// </summary>
        Ceras.Formatters.IFormatter<ElveNo.CultureEffectType> _cultureEffectTypeFormatter;
        /// <summary>
        /// Handles PowerType, the third field in write order.
        /// </summary>
        Ceras.Formatters.IFormatter<ElveNo.CulturePowerType> _culturePowerTypeFormatter;
        /// <summary>
        /// Shared by Params and Tags, which must stay in the same relative order when written and
        /// when read.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<System.String>> _list_stringFormatter;
        /// <summary>
        /// Handles Cooldown, the only int field in ACulturePower.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Int32> _intFormatter;
        /// <summary>
        /// Shared by four string fields, written in the order Cost, Domain, ID, IconName. Because
        /// they share a type, a reordering mistake among them would raise no error.
        /// </summary>
        Ceras.Formatters.IFormatter<System.String> _stringFormatter;
        // ============================================
        // Serialize 

        public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.ACulturePower value)
        {
            // ParamHelper
            _aParamHelperFormatter.Serialize(ref buffer, ref offset, value.ParamHelper);
            // EffectType
            _cultureEffectTypeFormatter.Serialize(ref buffer, ref offset, value.EffectType);
            // PowerType
            _culturePowerTypeFormatter.Serialize(ref buffer, ref offset, value.PowerType);
            // Params
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.Params);
            // Tags
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.Tags);
            // Cooldown
            _intFormatter.Serialize(ref buffer, ref offset, value.Cooldown);
            // Cost
            _stringFormatter.Serialize(ref buffer, ref offset, value.Cost);
            // Domain
            _stringFormatter.Serialize(ref buffer, ref offset, value.Domain);
            // ID
            _stringFormatter.Serialize(ref buffer, ref offset, value.ID);
            // IconName
            _stringFormatter.Serialize(ref buffer, ref offset, value.IconName);
        }
        // ============================================
        // Deserialize

        public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.ACulturePower value)
        {
            // It's possible we have no mapping, so just do it the hardcoded way!
            if (_versioningMap == null)
            {
                // ParamHelper
                _aParamHelperFormatter.Deserialize(buffer, ref offset, ref value.ParamHelper);
                // EffectType
                _cultureEffectTypeFormatter.Deserialize(buffer, ref offset, ref value.EffectType);
                // PowerType
                _culturePowerTypeFormatter.Deserialize(buffer, ref offset, ref value.PowerType);
                // Params
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Params);
                // Tags
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Tags);
                // Cooldown
                _intFormatter.Deserialize(buffer, ref offset, ref value.Cooldown);
                // Cost
                _stringFormatter.Deserialize(buffer, ref offset, ref value.Cost);
                // Domain
                _stringFormatter.Deserialize(buffer, ref offset, ref value.Domain);
                // ID
                _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
                // IconName
                _stringFormatter.Deserialize(buffer, ref offset, ref value.IconName);
                // The ten calls above must match Serialize one for one. Skipping or adding a call
                // would shift every later field onto the wrong bytes.
                return;
            }

            // Example: the map [0, 1, 2, 8] reads ParamHelper, both enums and ID. Params, Tags,
            // Cooldown, Cost, Domain and IconName keep their prior values.
            for (int i = 0; i < _versioningMap.Count; i++)
            {
                CpgVersioningMapEntry mapping = _versioningMap[i];

                // Indexes 0 to 9 follow the field order used by Serialize, from ParamHelper
                // through IconName.
                switch (mapping.RuntimeIndex)
                {
                    case -1: // SkipFormatter
                    {
                        // Moves offset past a stored field with no counterpart in ACulturePower.
                        // The value is left unchanged.
                        mapping.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    }
                    // Only the ParamHelper reference or value is replaced. Any index error inside
                    // the nested type is raised by its own formatter.
                    case 0: // ParamHelper
                    {
                        _aParamHelperFormatter.Deserialize(buffer, ref offset, ref value.ParamHelper);
                        break;
                    }
                    case 1: // EffectType
                    {
                        _cultureEffectTypeFormatter.Deserialize(buffer, ref offset, ref value.EffectType);
                        break;
                    }
                    case 2: // PowerType
                    {
                        _culturePowerTypeFormatter.Deserialize(buffer, ref offset, ref value.PowerType);
                        break;
                    }
                    // Indexes 3 and 4 share the string-list formatter, so only the index decides
                    // whether Params or Tags is filled.
                    case 3: // Params
                    {
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Params);
                        break;
                    }
                    case 4: // Tags
                    {
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Tags);
                        break;
                    }
                    // Cooldown is filled only if the map lists index 5.
                    case 5: // Cooldown
                    {
                        _intFormatter.Deserialize(buffer, ref offset, ref value.Cooldown);
                        break;
                    }
                    // Indexes 6 to 9 all use _stringFormatter, and the index picks which of Cost,
                    // Domain, ID or IconName receives the string.
                    case 6: // Cost
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.Cost);
                        break;
                    }
                    case 7: // Domain
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.Domain);
                        break;
                    }
                    case 8: // ID
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
                        break;
                    }
                    case 9: // IconName
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.IconName);
                        break;
                    }
                    // Any index outside -1 to 9 throws after earlier entries have already advanced
                    // offset.
                    default: throw new CerasException($"Unknown field mapping ID {mapping.RuntimeIndex} for type ElveNo.ACulturePower");
                }
            }
        }
        // ============================================
        // Skip

        public void Skip(System.Byte[] buffer, ref System.Int32 offset)
        {
            // The instance starts with every field at its default value, such as null for strings
            // and lists and 0 for Cooldown.
            ElveNo.ACulturePower value = (ElveNo.ACulturePower)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ACulturePower));
            // This read, including the nested ParamHelper read, runs only to move offset to the
            // end of this object's stored data.
            Deserialize(buffer, ref offset, ref value);
        }
        // ============================================
        // Versioning Map

        public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
        {
            // Setting a map changes only how later Deserialize and Skip calls read, not what
            // Serialize writes.
            _versioningMap = mapping;
        }
        // ============================================

    }


    /// <summary>
    /// Formatter for AParamHelper, which has one field, Params.
    /// </summary>
    internal class AParamHelperFormatter : Ceras.Formatters.IFormatter<ElveNo.AParamHelper>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
    {
        // ============================================
        // Mapping
        // ============================================
        System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// Reads and writes the Params list of strings as a single unit.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<System.String>> _list_stringFormatter;
        // ============================================
        // Serialize 

        public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.AParamHelper value)
        {
            // Params
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.Params);
        }
        // ============================================
        // Deserialize

        public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.AParamHelper value)
        {
            // It's possible we have no mapping, so just do it the hardcoded way!
            if (_versioningMap == null)
            {
                // Params
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Params);
                // This return keeps the loop below from dereferencing the null map.
                return;
            }

            // With the map [-1, 0], one stored field is stepped over and then Params is read. With
            // the map [-1], Params is not touched.
            for (int i = 0; i < _versioningMap.Count; i++)
            {
                CpgVersioningMapEntry mapping = _versioningMap[i];

                // Index 0 is Params, and -1 marks stored data that has no field here.
                switch (mapping.RuntimeIndex)
                {
                    case -1: // SkipFormatter
                    {
                        // The entry's SkipFormatter consumes the unknown field's bytes, and
                        // nothing in value changes.
                        mapping.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    }
                    // Params is assigned only when this index appears, and it is assigned again if
                    // the index appears twice.
                    case 0: // Params
                    {
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Params);
                        break;
                    }
                    // Any other index throws, so a map built for a type with more fields cannot be
                    // used with this formatter.
                    default: throw new CerasException($"Unknown field mapping ID {mapping.RuntimeIndex} for type ElveNo.AParamHelper");
                }
            }
        }
        // ============================================
        // Skip

        public void Skip(System.Byte[] buffer, ref System.Int32 offset)
        {
            // The instance is created without a constructor, so Params starts as null.
            ElveNo.AParamHelper value = (ElveNo.AParamHelper)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AParamHelper));
            // The read goes through Deserialize so that Skip consumes the same number of bytes as
            // a real read.
            Deserialize(buffer, ref offset, ref value);
        }
        // ============================================
        // Versioning Map

        public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
        {
            // Stores the list reference that Deserialize and Skip walk on every later call.
            _versioningMap = mapping;
        }
        // ============================================

    }


    /// <summary>
    /// Formatter for AGameAlertState, which has eleven fields: two enums, a tile coordinate, two
    /// bools, three ints and three strings.
    /// </summary>
    internal class AGameAlertStateFormatter : Ceras.Formatters.IFormatter<ElveNo.AGameAlertState>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
    {
        // ============================================
        // Mapping
        // ============================================
        System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// Handles Severity, which is written first.
        /// </summary>
        Ceras.Formatters.IFormatter<ElveNo.AGameAlertSeverity> _aGameAlertSeverityFormatter;
        /// <summary>
        /// Handles AlertType, which is written second.
        /// </summary>
        Ceras.Formatters.IFormatter<ElveNo.AGameAlertType> _aGameAlertTypeFormatter;
        /// <summary>
        /// Handles the single TargetCoord value as one unit.
        /// </summary>
        Ceras.Formatters.IFormatter<ElveNo.ATileCoord> _aTileCoordFormatter;
        /// <summary>
        /// Shared by AllowCancelWhenRequired and IsPersistent, in that order.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Boolean> _boolFormatter;
        /// <summary>
        /// Shared by PlayerNum, SourcePlayerNum and TargetParam. All three are ints, so only their
        /// order tells them apart.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Int32> _intFormatter;
        /// <summary>
        /// Shared by TargetCardID, TargetEntityID and TargetStringParam, which are the last three
        /// fields written.
        /// </summary>
        Ceras.Formatters.IFormatter<System.String> _stringFormatter;
        // ============================================
        // Serialize 

        public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.AGameAlertState value)
        {
            // Severity
            _aGameAlertSeverityFormatter.Serialize(ref buffer, ref offset, value.Severity);
            // AlertType
            _aGameAlertTypeFormatter.Serialize(ref buffer, ref offset, value.AlertType);
            // TargetCoord
            _aTileCoordFormatter.Serialize(ref buffer, ref offset, value.TargetCoord);
            // AllowCancelWhenRequired
            _boolFormatter.Serialize(ref buffer, ref offset, value.AllowCancelWhenRequired);
            // IsPersistent
            _boolFormatter.Serialize(ref buffer, ref offset, value.IsPersistent);
            // PlayerNum
            _intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
            // SourcePlayerNum
            _intFormatter.Serialize(ref buffer, ref offset, value.SourcePlayerNum);
            // TargetParam
            _intFormatter.Serialize(ref buffer, ref offset, value.TargetParam);
            // TargetCardID
            _stringFormatter.Serialize(ref buffer, ref offset, value.TargetCardID);
            // TargetEntityID
            _stringFormatter.Serialize(ref buffer, ref offset, value.TargetEntityID);
            // TargetStringParam
            _stringFormatter.Serialize(ref buffer, ref offset, value.TargetStringParam);
        }
        // ============================================
        // Deserialize

        public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.AGameAlertState value)
        {
            // It's possible we have no mapping, so just do it the hardcoded way!
            if (_versioningMap == null)
            {
                // Severity
                _aGameAlertSeverityFormatter.Deserialize(buffer, ref offset, ref value.Severity);
                // AlertType
                _aGameAlertTypeFormatter.Deserialize(buffer, ref offset, ref value.AlertType);
                // TargetCoord
                _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TargetCoord);
                // AllowCancelWhenRequired
                _boolFormatter.Deserialize(buffer, ref offset, ref value.AllowCancelWhenRequired);
                // IsPersistent
                _boolFormatter.Deserialize(buffer, ref offset, ref value.IsPersistent);
                // PlayerNum
                _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                // SourcePlayerNum
                _intFormatter.Deserialize(buffer, ref offset, ref value.SourcePlayerNum);
                // TargetParam
                _intFormatter.Deserialize(buffer, ref offset, ref value.TargetParam);
                // TargetCardID
                _stringFormatter.Deserialize(buffer, ref offset, ref value.TargetCardID);
                // TargetEntityID
                _stringFormatter.Deserialize(buffer, ref offset, ref value.TargetEntityID);
                // TargetStringParam
                _stringFormatter.Deserialize(buffer, ref offset, ref value.TargetStringParam);
                // The eleven calls above must follow Serialize's order exactly. Swapping two of
                // the three ints would silently give, for example, PlayerNum the stored value of
                // SourcePlayerNum.
                return;
            }

            // Example: the map [5, 6, -1, 9] reads PlayerNum and SourcePlayerNum, steps over one
            // stored field, then reads TargetEntityID. Every other field keeps its previous value.
            for (int i = 0; i < _versioningMap.Count; i++)
            {
                CpgVersioningMapEntry mapping = _versioningMap[i];

                // Indexes 0 to 10 follow the write order, from Severity through TargetStringParam.
                switch (mapping.RuntimeIndex)
                {
                    case -1: // SkipFormatter
                    {
                        // Steps over a stored field that AGameAlertState does not have, and only
                        // offset moves.
                        mapping.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    }
                    // The enum formatter decides how many bytes Severity occupies, and this loop
                    // only calls it.
                    case 0: // Severity
                    {
                        _aGameAlertSeverityFormatter.Deserialize(buffer, ref offset, ref value.Severity);
                        break;
                    }
                    case 1: // AlertType
                    {
                        _aGameAlertTypeFormatter.Deserialize(buffer, ref offset, ref value.AlertType);
                        break;
                    }
                    // TargetCoord is replaced as a whole value in one call.
                    case 2: // TargetCoord
                    {
                        _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TargetCoord);
                        break;
                    }
                    // Indexes 3 and 4 share the bool formatter, and the index decides which bool
                    // is set.
                    case 3: // AllowCancelWhenRequired
                    {
                        _boolFormatter.Deserialize(buffer, ref offset, ref value.AllowCancelWhenRequired);
                        break;
                    }
                    case 4: // IsPersistent
                    {
                        _boolFormatter.Deserialize(buffer, ref offset, ref value.IsPersistent);
                        break;
                    }
                    // Indexes 5, 6 and 7 all use _intFormatter, and each index picks a different
                    // int field.
                    case 5: // PlayerNum
                    {
                        _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                        break;
                    }
                    case 6: // SourcePlayerNum
                    {
                        _intFormatter.Deserialize(buffer, ref offset, ref value.SourcePlayerNum);
                        break;
                    }
                    case 7: // TargetParam
                    {
                        _intFormatter.Deserialize(buffer, ref offset, ref value.TargetParam);
                        break;
                    }
                    // Indexes 8, 9 and 10 all use _stringFormatter, and each index picks a
                    // different string field.
                    case 8: // TargetCardID
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.TargetCardID);
                        break;
                    }
                    case 9: // TargetEntityID
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.TargetEntityID);
                        break;
                    }
                    case 10: // TargetStringParam
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.TargetStringParam);
                        break;
                    }
                    // Any index outside -1 to 10 throws, leaving value partly filled and offset
                    // moved past the entries already handled.
                    default: throw new CerasException($"Unknown field mapping ID {mapping.RuntimeIndex} for type ElveNo.AGameAlertState");
                }
            }
        }
        // ============================================
        // Skip

        public void Skip(System.Byte[] buffer, ref System.Int32 offset)
        {
            // The instance starts with null strings, false bools, 0 ints and default enum and
            // coordinate values.
            ElveNo.AGameAlertState value = (ElveNo.AGameAlertState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AGameAlertState));
            // This call is made only for its effect on offset, and the filled instance is
            // discarded.
            Deserialize(buffer, ref offset, ref value);
        }
        // ============================================
        // Versioning Map

        public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
        {
            // Replaces the map that Deserialize and Skip use for every later AGameAlertState read.
            _versioningMap = mapping;
        }
        // ============================================

    }


    /// <summary>
    /// Formatter for AGoodsInfoLoader, which has five fields: two string lists, one float and two
    /// strings.
    /// </summary>
    internal class AGoodsInfoLoaderFormatter : Ceras.Formatters.IFormatter<ElveNo.AGoodsInfoLoader>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
    {
        // ============================================
        // Mapping
        // ============================================
        System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// Shared by ConsumeValues and Tags, written in that order.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<System.String>> _list_stringFormatter;
        /// <summary>
        /// Handles TradeValue, the only float field.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Single> _floatFormatter;
        /// <summary>
        /// Shared by Chain and ID, with Chain written first.
        /// </summary>
        Ceras.Formatters.IFormatter<System.String> _stringFormatter;
        // ============================================
        // Serialize 

        public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.AGoodsInfoLoader value)
        {
            // ConsumeValues
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.ConsumeValues);
            // Tags
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.Tags);
            // TradeValue
            _floatFormatter.Serialize(ref buffer, ref offset, value.TradeValue);
            // Chain
            _stringFormatter.Serialize(ref buffer, ref offset, value.Chain);
            // ID
            _stringFormatter.Serialize(ref buffer, ref offset, value.ID);
        }
        // ============================================
        // Deserialize

        public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.AGoodsInfoLoader value)
        {
            // It's possible we have no mapping, so just do it the hardcoded way!
            if (_versioningMap == null)
            {
                // ConsumeValues
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ConsumeValues);
                // Tags
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Tags);
                // TradeValue
                _floatFormatter.Deserialize(buffer, ref offset, ref value.TradeValue);
                // Chain
                _stringFormatter.Deserialize(buffer, ref offset, ref value.Chain);
                // ID
                _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
                // Ends the fixed-order read. Swapping the two list calls or the two string calls
                // above would mix up the fields without raising any error.
                return;
            }

            // Example: the map [2, 4] reads only TradeValue and ID. ConsumeValues, Tags and Chain
            // keep their prior values.
            for (int i = 0; i < _versioningMap.Count; i++)
            {
                CpgVersioningMapEntry mapping = _versioningMap[i];

                // Index 0 is ConsumeValues and index 4 is ID, following Serialize's order.
                switch (mapping.RuntimeIndex)
                {
                    case -1: // SkipFormatter
                    {
                        // Moves offset past a stored field that has no counterpart in
                        // AGoodsInfoLoader.
                        mapping.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    }
                    // Indexes 0 and 1 share one list formatter, and the index picks the target
                    // list.
                    case 0: // ConsumeValues
                    {
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ConsumeValues);
                        break;
                    }
                    case 1: // Tags
                    {
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Tags);
                        break;
                    }
                    // TradeValue is read through the float formatter only when index 2 is present
                    // in the map.
                    case 2: // TradeValue
                    {
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.TradeValue);
                        break;
                    }
                    // Indexes 3 and 4 share _stringFormatter, so the index alone decides whether
                    // Chain or ID is assigned.
                    case 3: // Chain
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.Chain);
                        break;
                    }
                    case 4: // ID
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
                        break;
                    }
                    // Any index outside -1 to 4 throws.
                    default: throw new CerasException($"Unknown field mapping ID {mapping.RuntimeIndex} for type ElveNo.AGoodsInfoLoader");
                }
            }
        }
        // ============================================
        // Skip

        public void Skip(System.Byte[] buffer, ref System.Int32 offset)
        {
            // The instance starts with null lists and strings and a TradeValue of 0.
            ElveNo.AGoodsInfoLoader value = (ElveNo.AGoodsInfoLoader)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AGoodsInfoLoader));
            // The read runs only to advance offset past one stored AGoodsInfoLoader.
            Deserialize(buffer, ref offset, ref value);
        }
        // ============================================
        // Versioning Map

        public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
        {
            // Passing null makes Deserialize read all five fields again in their fixed order.
            _versioningMap = mapping;
        }
        // ============================================

    }


    /// <summary>
    /// Formatter for ALocationState, the widest type here with eighteen fields. Five of those
    /// fields share the int-list formatter, so keeping the call order aligned matters most in this
    /// class.
    /// </summary>
    internal class ALocationStateFormatter : Ceras.Formatters.IFormatter<ElveNo.ALocationState>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
    {
        // ============================================
        // Mapping
        // ============================================
        System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// Handles the nested GameData value as a single unit.
        /// </summary>
        Ceras.Formatters.IFormatter<ElveNo.AGameDataState> _aGameDataStateFormatter;
        /// <summary>
        /// Handles TileCoord, which is written second.
        /// </summary>
        Ceras.Formatters.IFormatter<ElveNo.ATileCoord> _aTileCoordFormatter;
        /// <summary>
        /// Handles BlockMovement, the only bool field.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Boolean> _boolFormatter;
        /// <summary>
        /// Handles DecorSocketRemovalZones as one list, including its count and its elements.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.ADecorRemovalZoneState>> _list_ADecorRemovalZoneStateFormatter;
        /// <summary>
        /// Handles the RoadTrackers list.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.ARoadTrackerEntry>> _list_ARoadTrackerEntryFormatter;
        /// <summary>
        /// Handles the ChunkSculptStates list.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.ATerrainChunkRegenData>> _list_ATerrainChunkRegenDataFormatter;
        /// <summary>
        /// Shared by five lists, written in the order EdgeInfoState, IsVisibleStorageCount,
        /// IsVisibleStoragePlayers, TransportRegionPlayers, TransportRegionValues.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<System.Int32>> _list_intFormatter;
        /// <summary>
        /// Handles IndexedMeshIDs, the only list of strings.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Collections.Generic.List<System.String>> _list_stringFormatter;
        /// <summary>
        /// Shared by PlayerNum and TerrainVariation, with PlayerNum written first.
        /// </summary>
        Ceras.Formatters.IFormatter<System.Int32> _intFormatter;
        /// <summary>
        /// Shared by ID and TerrainType, with ID written first.
        /// </summary>
        Ceras.Formatters.IFormatter<System.String> _stringFormatter;
        /// <summary>
        /// Handles RoadState, the only ushort field.
        /// </summary>
        Ceras.Formatters.IFormatter<System.UInt16> _ushortFormatter;
        /// <summary>
        /// Handles IsRevealedStorage, the only ulong field and the last one written.
        /// </summary>
        Ceras.Formatters.IFormatter<System.UInt64> _ulongFormatter;
        // ============================================
        // Serialize 

        public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.ALocationState value)
        {
            // GameData
            _aGameDataStateFormatter.Serialize(ref buffer, ref offset, value.GameData);
            // TileCoord
            _aTileCoordFormatter.Serialize(ref buffer, ref offset, value.TileCoord);
            // BlockMovement
            _boolFormatter.Serialize(ref buffer, ref offset, value.BlockMovement);
            // DecorSocketRemovalZones
            _list_ADecorRemovalZoneStateFormatter.Serialize(ref buffer, ref offset, value.DecorSocketRemovalZones);
            // RoadTrackers
            _list_ARoadTrackerEntryFormatter.Serialize(ref buffer, ref offset, value.RoadTrackers);
            // ChunkSculptStates
            _list_ATerrainChunkRegenDataFormatter.Serialize(ref buffer, ref offset, value.ChunkSculptStates);
            // EdgeInfoState
            _list_intFormatter.Serialize(ref buffer, ref offset, value.EdgeInfoState);
            // IsVisibleStorageCount
            _list_intFormatter.Serialize(ref buffer, ref offset, value.IsVisibleStorageCount);
            // IsVisibleStoragePlayers
            _list_intFormatter.Serialize(ref buffer, ref offset, value.IsVisibleStoragePlayers);
            // TransportRegionPlayers
            _list_intFormatter.Serialize(ref buffer, ref offset, value.TransportRegionPlayers);
            // TransportRegionValues
            _list_intFormatter.Serialize(ref buffer, ref offset, value.TransportRegionValues);
            // IndexedMeshIDs
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.IndexedMeshIDs);
            // PlayerNum
            _intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
            // TerrainVariation
            _intFormatter.Serialize(ref buffer, ref offset, value.TerrainVariation);
            // ID
            _stringFormatter.Serialize(ref buffer, ref offset, value.ID);
            // TerrainType
            _stringFormatter.Serialize(ref buffer, ref offset, value.TerrainType);
            // RoadState
            _ushortFormatter.Serialize(ref buffer, ref offset, value.RoadState);
            // IsRevealedStorage
            _ulongFormatter.Serialize(ref buffer, ref offset, value.IsRevealedStorage);
        }
        // ============================================
        // Deserialize

        public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.ALocationState value)
        {
            // It's possible we have no mapping, so just do it the hardcoded way!
            if (_versioningMap == null)
            {
                // GameData
                _aGameDataStateFormatter.Deserialize(buffer, ref offset, ref value.GameData);
                // TileCoord
                _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TileCoord);
                // BlockMovement
                _boolFormatter.Deserialize(buffer, ref offset, ref value.BlockMovement);
                // DecorSocketRemovalZones
                _list_ADecorRemovalZoneStateFormatter.Deserialize(buffer, ref offset, ref value.DecorSocketRemovalZones);
                // RoadTrackers
                _list_ARoadTrackerEntryFormatter.Deserialize(buffer, ref offset, ref value.RoadTrackers);
                // ChunkSculptStates
                _list_ATerrainChunkRegenDataFormatter.Deserialize(buffer, ref offset, ref value.ChunkSculptStates);
                // EdgeInfoState
                _list_intFormatter.Deserialize(buffer, ref offset, ref value.EdgeInfoState);
                // IsVisibleStorageCount
                _list_intFormatter.Deserialize(buffer, ref offset, ref value.IsVisibleStorageCount);
                // IsVisibleStoragePlayers
                _list_intFormatter.Deserialize(buffer, ref offset, ref value.IsVisibleStoragePlayers);
                // TransportRegionPlayers
                _list_intFormatter.Deserialize(buffer, ref offset, ref value.TransportRegionPlayers);
                // TransportRegionValues
                _list_intFormatter.Deserialize(buffer, ref offset, ref value.TransportRegionValues);
                // IndexedMeshIDs
                _list_stringFormatter.Deserialize(buffer, ref offset, ref value.IndexedMeshIDs);
                // PlayerNum
                _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                // TerrainVariation
                _intFormatter.Deserialize(buffer, ref offset, ref value.TerrainVariation);
                // ID
                _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
                // TerrainType
                _stringFormatter.Deserialize(buffer, ref offset, ref value.TerrainType);
                // RoadState
                _ushortFormatter.Deserialize(buffer, ref offset, ref value.RoadState);
                // IsRevealedStorage
                _ulongFormatter.Deserialize(buffer, ref offset, ref value.IsRevealedStorage);
                // All eighteen reads above must stay in Serialize's order. The five int lists have
                // the same type, so a swap among them would put the wrong data into a field with
                // no error.
                return;
            }

            // Example: the map [1, 12, -1, 17] reads TileCoord and PlayerNum, steps over one
            // stored field, then reads IsRevealedStorage. The other fifteen fields keep their
            // prior values.
            for (int i = 0; i < _versioningMap.Count; i++)
            {
                CpgVersioningMapEntry mapping = _versioningMap[i];

                // Indexes 0 to 17 follow the write order, from GameData through IsRevealedStorage.
                switch (mapping.RuntimeIndex)
                {
                    case -1: // SkipFormatter
                    {
                        // Moves offset past stored data for a field ALocationState does not have,
                        // and no field changes.
                        mapping.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    }
                    // The whole GameData value is replaced in one call, and its own formatter
                    // handles what is inside it.
                    case 0: // GameData
                    {
                        _aGameDataStateFormatter.Deserialize(buffer, ref offset, ref value.GameData);
                        break;
                    }
                    case 1: // TileCoord
                    {
                        _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TileCoord);
                        break;
                    }
                    case 2: // BlockMovement
                    {
                        _boolFormatter.Deserialize(buffer, ref offset, ref value.BlockMovement);
                        break;
                    }
                    case 3: // DecorSocketRemovalZones
                    {
                        _list_ADecorRemovalZoneStateFormatter.Deserialize(buffer, ref offset, ref value.DecorSocketRemovalZones);
                        break;
                    }
                    case 4: // RoadTrackers
                    {
                        _list_ARoadTrackerEntryFormatter.Deserialize(buffer, ref offset, ref value.RoadTrackers);
                        break;
                    }
                    case 5: // ChunkSculptStates
                    {
                        _list_ATerrainChunkRegenDataFormatter.Deserialize(buffer, ref offset, ref value.ChunkSculptStates);
                        break;
                    }
                    // Indexes 6 to 10 all use _list_intFormatter. The index is the only thing that
                    // sends each list to its own field.
                    case 6: // EdgeInfoState
                    {
                        _list_intFormatter.Deserialize(buffer, ref offset, ref value.EdgeInfoState);
                        break;
                    }
                    case 7: // IsVisibleStorageCount
                    {
                        _list_intFormatter.Deserialize(buffer, ref offset, ref value.IsVisibleStorageCount);
                        break;
                    }
                    case 8: // IsVisibleStoragePlayers
                    {
                        _list_intFormatter.Deserialize(buffer, ref offset, ref value.IsVisibleStoragePlayers);
                        break;
                    }
                    case 9: // TransportRegionPlayers
                    {
                        _list_intFormatter.Deserialize(buffer, ref offset, ref value.TransportRegionPlayers);
                        break;
                    }
                    case 10: // TransportRegionValues
                    {
                        _list_intFormatter.Deserialize(buffer, ref offset, ref value.TransportRegionValues);
                        break;
                    }
                    case 11: // IndexedMeshIDs
                    {
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.IndexedMeshIDs);
                        break;
                    }
                    // Indexes 12 and 13 share _intFormatter, and the index picks PlayerNum or
                    // TerrainVariation.
                    case 12: // PlayerNum
                    {
                        _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                        break;
                    }
                    case 13: // TerrainVariation
                    {
                        _intFormatter.Deserialize(buffer, ref offset, ref value.TerrainVariation);
                        break;
                    }
                    // Indexes 14 and 15 share _stringFormatter, and the index picks ID or
                    // TerrainType.
                    case 14: // ID
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
                        break;
                    }
                    case 15: // TerrainType
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.TerrainType);
                        break;
                    }
                    // RoadState goes through the ushort formatter, so its stored form must have
                    // been written by the same type of formatter.
                    case 16: // RoadState
                    {
                        _ushortFormatter.Deserialize(buffer, ref offset, ref value.RoadState);
                        break;
                    }
                    // IsRevealedStorage is the highest index, 17, and the last field written.
                    case 17: // IsRevealedStorage
                    {
                        _ulongFormatter.Deserialize(buffer, ref offset, ref value.IsRevealedStorage);
                        break;
                    }
                    // Any index outside -1 to 17 throws, after earlier entries have already
                    // advanced offset and filled their fields.
                    default: throw new CerasException($"Unknown field mapping ID {mapping.RuntimeIndex} for type ElveNo.ALocationState");
                }
            }
        }
        // ============================================
        // Skip

        public void Skip(System.Byte[] buffer, ref System.Int32 offset)
        {
            // The instance is created without a constructor, so all lists and strings start as
            // null and all numbers start as 0.
            ElveNo.ALocationState value = (ElveNo.ALocationState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ALocationState));
            // This full read, including nested GameData and every list, runs only to move offset
            // past one stored ALocationState.
            Deserialize(buffer, ref offset, ref value);
        }
        // ============================================
        // Versioning Map

        public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
        {
            // Stores the map that Deserialize and Skip follow for every later ALocationState read,
            // and null restores the fixed order.
            _versioningMap = mapping;
        }
        // ============================================

    }



}
