/*
 * Reads and writes six record types as a flat run of field values, with one formatter class per
 * type that hands each field to a sub-formatter of that field's type. Serialize writes fields in
 * one fixed order, and the plain read path consumes them in exactly that order, so the two must
 * change together. Once SetMapping has supplied a list of entries, reading follows that list
 * instead: each entry either names a field of the current type by its position in the write order
 * or, with -1, is passed over through the entry's own skip formatter. Skip reads a whole value
 * into a throwaway instance only to move the offset past it. The sub-formatter fields are never
 * assigned inside these classes, so they have to be filled in before any call.
 */
namespace Ceras.AotSerialization
{
    using global::Ceras;
    using global::Ceras.Exceptions;
    using global::Ceras.Formatters;
    using global::Ceras.Helpers;
    using global::Ceras.Resolvers;
    using global::Ceras.CPG;
    using ElveNo;
    using System.Collections.Generic;
    /// <summary>
    /// Handles the 18 fields of AGameSnapshot_PerTurnCityInfo. The order in which Serialize writes
    /// them also serves as the numbering, 0 to 17, used by the versioned read.
    /// </summary>
    internal class AGameSnapshot_PerTurnCityInfoFormatter : IFormatter<AGameSnapshot_PerTurnCityInfo>, IGeneratedFormatter
    {
        /// <summary>
        /// Null means the bytes use exactly the layout Serialize writes now. When it is set, the
        /// list holds one entry per field stored in the data, in stored order. Only SetMapping
        /// changes it.
        /// </summary>
        List<CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// There is one sub-formatter per distinct field type, shared by every field of that type;
        /// this one serves both Improvements and ReligiousPops. Nothing in this class assigns these
        /// fields, so each must be set from outside before use, or the first call through it throws
        /// NullReferenceException.
        /// </summary>
        IFormatter<AGameSnapshot_SerializableDictionary<string, int>> _aGameSnapshot_SerializableDictionary_string_intFormatter;
        IFormatter<AGameSnapshot_SerializableDictionary<string, float>> _aGameSnapshot_SerializableDictionary_string_floatFormatter;
        IFormatter<List<AGameSnapshot_TownInfo>> _list_AGameSnapshot_TownInfoFormatter;
        IFormatter<List<string>> _list_stringFormatter;
        IFormatter<int> _intFormatter;
        IFormatter<float> _floatFormatter;
        IFormatter<string> _stringFormatter;
        /// <summary>
        /// Appends the fields back to back and adds no tags or lengths of its own, so the bytes are
        /// just the concatenation of what each sub-formatter writes. Fields are grouped by type:
        /// dictionaries, lists, ints, floats, then strings. buffer and offset are passed by ref so
        /// each callee can advance offset and swap in another array, and the next field continues
        /// from there. Callers must keep using the array they get back.
        /// </summary>
        public void Serialize(ref byte[] buffer, ref int offset, AGameSnapshot_PerTurnCityInfo value)
        {
            // This is position 0, and each following line is the next position: Towns is the
            // seventh write and so case 6 in DeserializeWithVersioning, while Name, the last, is
            // case 17.
            _aGameSnapshot_SerializableDictionary_string_intFormatter.Serialize(ref buffer, ref offset, value.Improvements);
            _aGameSnapshot_SerializableDictionary_string_intFormatter.Serialize(ref buffer, ref offset, value.ReligiousPops);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.NeedSatisfaction);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.Needs);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.Religions);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.ResourceIncome);
            _list_AGameSnapshot_TownInfoFormatter.Serialize(ref buffer, ref offset, value.Towns);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.Buildings);
            _intFormatter.Serialize(ref buffer, ref offset, value.Pop);
            _intFormatter.Serialize(ref buffer, ref offset, value.TileArea);
            _intFormatter.Serialize(ref buffer, ref offset, value.UnrestLevel);
            _floatFormatter.Serialize(ref buffer, ref offset, value.CurrentProductionProgress);
            _floatFormatter.Serialize(ref buffer, ref offset, value.GrowthProgress);
            _floatFormatter.Serialize(ref buffer, ref offset, value.OverallNeedSatisfaction);
            _floatFormatter.Serialize(ref buffer, ref offset, value.Unrest);
            _floatFormatter.Serialize(ref buffer, ref offset, value.UnrestDelta);
            _stringFormatter.Serialize(ref buffer, ref offset, value.CurrentProduction);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Name);
        }
        /// <summary>
        /// Chooses the read path on every call from whether a mapping is present, so a SetMapping
        /// call affects the next read. value is filled in place, one field at a time, rather than
        /// being replaced by a new instance here.
        /// </summary>
        public void Deserialize(byte[] buffer, ref int offset, ref AGameSnapshot_PerTurnCityInfo value)
        {
            if (_versioningMap == null)
            {
                DeserializeWithoutVersioning(buffer, ref offset, ref value);
            }
            else
            {
                DeserializeWithVersioning(buffer, ref offset, ref value);
            }
        }

        /// <summary>
        /// Mirrors Serialize line for line. If a field is added, removed or moved on only one side,
        /// every later sub-formatter starts at the wrong offset and reads bytes meant for another
        /// field.
        /// </summary>
        private void DeserializeWithoutVersioning(byte[] buffer, ref int offset, ref AGameSnapshot_PerTurnCityInfo value)
        {
            // Passing ref value.Improvements works only because Improvements is a field, not a
            // property. It lets the sub-formatter see the field's current contents and write the
            // result straight back into it.
            _aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.Improvements);
            _aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.ReligiousPops);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.NeedSatisfaction);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.Needs);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.Religions);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.ResourceIncome);
            _list_AGameSnapshot_TownInfoFormatter.Deserialize(buffer, ref offset, ref value.Towns);
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Buildings);
            _intFormatter.Deserialize(buffer, ref offset, ref value.Pop);
            _intFormatter.Deserialize(buffer, ref offset, ref value.TileArea);
            _intFormatter.Deserialize(buffer, ref offset, ref value.UnrestLevel);
            _floatFormatter.Deserialize(buffer, ref offset, ref value.CurrentProductionProgress);
            _floatFormatter.Deserialize(buffer, ref offset, ref value.GrowthProgress);
            _floatFormatter.Deserialize(buffer, ref offset, ref value.OverallNeedSatisfaction);
            _floatFormatter.Deserialize(buffer, ref offset, ref value.Unrest);
            _floatFormatter.Deserialize(buffer, ref offset, ref value.UnrestDelta);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.CurrentProduction);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Name);
        }

        /// <summary>
        /// Read order comes from the map, and so from the data, not from Serialize. Fields of the
        /// current type that no entry names keep whatever they already held. For example, entries
        /// with RuntimeIndex [17, -1, 8] read Name, pass over one stored field, then read Pop, and
        /// leave the other 15 fields untouched.
        /// </summary>
        private void DeserializeWithVersioning(byte[] buffer, ref int offset, ref AGameSnapshot_PerTurnCityInfo value)
        {
            // The loop runs once per stored field, which can be more or fewer than 18. An empty
            // map reads nothing, leaves offset where it was and leaves value unchanged.
            for (var i = 0; i < _versioningMap.Count; i++)
            {
                var versioningEntry = _versioningMap[i];
                // RuntimeIndex is the field's position in this type's Serialize order, not its
                // position in the stored data; the loop counter i carries the stored position.
                switch (versioningEntry.RuntimeIndex)
                {
                    // -1 marks a stored field the current type has no slot for. The entry's own
                    // SkipFormatter moves offset past those bytes and keeps no value, so the next
                    // entry starts at the correct byte.
                    case -1:
                        versioningEntry.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    case 0:
                        _aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.Improvements);
                        break;
                    case 1:
                        _aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.ReligiousPops);
                        break;
                    case 2:
                        _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.NeedSatisfaction);
                        break;
                    case 3:
                        _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.Needs);
                        break;
                    case 4:
                        _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.Religions);
                        break;
                    case 5:
                        _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.ResourceIncome);
                        break;
                    case 6:
                        _list_AGameSnapshot_TownInfoFormatter.Deserialize(buffer, ref offset, ref value.Towns);
                        break;
                    case 7:
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Buildings);
                        break;
                    case 8:
                        _intFormatter.Deserialize(buffer, ref offset, ref value.Pop);
                        break;
                    case 9:
                        _intFormatter.Deserialize(buffer, ref offset, ref value.TileArea);
                        break;
                    case 10:
                        _intFormatter.Deserialize(buffer, ref offset, ref value.UnrestLevel);
                        break;
                    case 11:
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.CurrentProductionProgress);
                        break;
                    case 12:
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.GrowthProgress);
                        break;
                    case 13:
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.OverallNeedSatisfaction);
                        break;
                    case 14:
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.Unrest);
                        break;
                    case 15:
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.UnrestDelta);
                        break;
                    case 16:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.CurrentProduction);
                        break;
                    case 17:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.Name);
                        break;
                    // Any index outside -1 to 17 matches no field. Reading stops here with a
                    // CerasException naming the index and type, instead of consuming bytes with a
                    // formatter chosen at random.
                    default:
                        throw new CerasException($"Unknown field mapping ID {versioningEntry.RuntimeIndex} for type ElveNo.AGameSnapshot_PerTurnCityInfo");
                }
            }
        }
        /// <summary>
        /// Moves offset past one serialized value by reading it in full into an instance that is
        /// then dropped. GetUninitializedObject creates that instance without running any
        /// constructor, so every field starts at its default (null, 0, false) and the
        /// sub-formatters have nothing to reuse. Because this goes through Deserialize, any mapping
        /// set on this formatter also applies while skipping.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            // The cast is safe by construction: the type passed in is the one cast to.
            AGameSnapshot_PerTurnCityInfo tmp = (AGameSnapshot_PerTurnCityInfo)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(AGameSnapshot_PerTurnCityInfo));
            Deserialize(buffer, ref offset, ref tmp);
        }
        /// <summary>
        /// Keeps a reference to the caller's list rather than a copy, so later edits to that list
        /// change how following reads behave. Passing null switches back to the plain read path.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Handles the two fields of AGameSnapshot_TownInfo: Level as index 0 and Specialization as
    /// index 1. The city and vassal formatters hold a formatter for
    /// List&lt;AGameSnapshot_TownInfo&gt; in their Towns field, which is a separate field from this
    /// class.
    /// </summary>
    internal class AGameSnapshot_TownInfoFormatter : IFormatter<AGameSnapshot_TownInfo>, IGeneratedFormatter
    {
        List<CpgVersioningMapEntry> _versioningMap;
        IFormatter<int> _intFormatter;
        IFormatter<string> _stringFormatter;
        /// <summary>
        /// Level is written before Specialization. Both read paths and the 0 and 1 case numbers
        /// depend on this order.
        /// </summary>
        public void Serialize(ref byte[] buffer, ref int offset, AGameSnapshot_TownInfo value)
        {
            _intFormatter.Serialize(ref buffer, ref offset, value.Level);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Specialization);
        }
        public void Deserialize(byte[] buffer, ref int offset, ref AGameSnapshot_TownInfo value)
        {
            if (_versioningMap == null)
            {
                DeserializeWithoutVersioning(buffer, ref offset, ref value);
            }
            else
            {
                DeserializeWithVersioning(buffer, ref offset, ref value);
            }
        }

        /// <summary>
        /// Reads Level, then Specialization, matching Serialize with no framing between them.
        /// </summary>
        private void DeserializeWithoutVersioning(byte[] buffer, ref int offset, ref AGameSnapshot_TownInfo value)
        {
            _intFormatter.Deserialize(buffer, ref offset, ref value.Level);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Specialization);
        }

        /// <summary>
        /// With only two known fields, entries [1, 0] read Specialization and then Level. Entries
        /// [-1, 0] pass over one stored field and then read Level, leaving Specialization as it
        /// was.
        /// </summary>
        private void DeserializeWithVersioning(byte[] buffer, ref int offset, ref AGameSnapshot_TownInfo value)
        {
            for (var i = 0; i < _versioningMap.Count; i++)
            {
                var versioningEntry = _versioningMap[i];
                switch (versioningEntry.RuntimeIndex)
                {
                    case -1:
                        versioningEntry.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    case 0:
                        _intFormatter.Deserialize(buffer, ref offset, ref value.Level);
                        break;
                    case 1:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.Specialization);
                        break;
                    // Valid indices here are only -1, 0 and 1.
                    default:
                        throw new CerasException($"Unknown field mapping ID {versioningEntry.RuntimeIndex} for type ElveNo.AGameSnapshot_TownInfo");
                }
            }
        }
        /// <summary>
        /// Same throwaway read as the other Skip methods. On the temporary instance Level starts at
        /// 0 and Specialization at null before the read overwrites them.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            AGameSnapshot_TownInfo tmp = (AGameSnapshot_TownInfo)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(AGameSnapshot_TownInfo));
            Deserialize(buffer, ref offset, ref tmp);
        }
        /// <summary>
        /// Has the same effect as the other SetMapping methods, but it applies only to this
        /// formatter instance, so the city and vassal formatters keep their own maps.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Handles AGameSnapshot_PerTurnOutpostInfo: the int-valued dictionary Improvements as index 0,
    /// then the string OutpostType as index 1.
    /// </summary>
    internal class AGameSnapshot_PerTurnOutpostInfoFormatter : IFormatter<AGameSnapshot_PerTurnOutpostInfo>, IGeneratedFormatter
    {
        List<CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// Has the same dictionary type as the matching fields on the city and vassal formatters,
        /// but it is a separate field on this instance and has to be assigned on its own.
        /// </summary>
        IFormatter<AGameSnapshot_SerializableDictionary<string, int>> _aGameSnapshot_SerializableDictionary_string_intFormatter;
        IFormatter<string> _stringFormatter;
        /// <summary>
        /// Writes Improvements first, so all the dictionary's bytes come before OutpostType in the
        /// stream.
        /// </summary>
        public void Serialize(ref byte[] buffer, ref int offset, AGameSnapshot_PerTurnOutpostInfo value)
        {
            _aGameSnapshot_SerializableDictionary_string_intFormatter.Serialize(ref buffer, ref offset, value.Improvements);
            _stringFormatter.Serialize(ref buffer, ref offset, value.OutpostType);
        }
        public void Deserialize(byte[] buffer, ref int offset, ref AGameSnapshot_PerTurnOutpostInfo value)
        {
            if (_versioningMap == null)
            {
                DeserializeWithoutVersioning(buffer, ref offset, ref value);
            }
            else
            {
                DeserializeWithVersioning(buffer, ref offset, ref value);
            }
        }

        /// <summary>
        /// Expects exactly the two-field layout from Serialize. Extra or missing stored fields are
        /// handled only when a mapping is set.
        /// </summary>
        private void DeserializeWithoutVersioning(byte[] buffer, ref int offset, ref AGameSnapshot_PerTurnOutpostInfo value)
        {
            _aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.Improvements);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.OutpostType);
        }

        /// <summary>
        /// An entry list of [0] alone reads Improvements and leaves OutpostType at its prior value.
        /// [1, 0] reads the two fields in reverse of the current write order.
        /// </summary>
        private void DeserializeWithVersioning(byte[] buffer, ref int offset, ref AGameSnapshot_PerTurnOutpostInfo value)
        {
            for (var i = 0; i < _versioningMap.Count; i++)
            {
                var versioningEntry = _versioningMap[i];
                switch (versioningEntry.RuntimeIndex)
                {
                    case -1:
                        versioningEntry.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    case 0:
                        _aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.Improvements);
                        break;
                    case 1:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.OutpostType);
                        break;
                    default:
                        // Valid indices here are -1, 0 and 1.
                        throw new CerasException($"Unknown field mapping ID {versioningEntry.RuntimeIndex} for type ElveNo.AGameSnapshot_PerTurnOutpostInfo");
                }
            }
        }
        /// <summary>
        /// Creates an empty instance with no constructor run and reads into it, only to advance
        /// offset past one outpost record.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            AGameSnapshot_PerTurnOutpostInfo tmp = (AGameSnapshot_PerTurnOutpostInfo)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(AGameSnapshot_PerTurnOutpostInfo));
            Deserialize(buffer, ref offset, ref tmp);
        }
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Handles the 13 fields of AGameSnapshot_PerTurnVassalInfo. Many names match the city record,
    /// but the numbers differ: Religions is case 2 here and case 4 in the city formatter. Indices
    /// count positions in each type's own Serialize order, so a map built for one of the two types
    /// cannot be used with the other.
    /// </summary>
    internal class AGameSnapshot_PerTurnVassalInfoFormatter : IFormatter<AGameSnapshot_PerTurnVassalInfo>, IGeneratedFormatter
    {
        List<CpgVersioningMapEntry> _versioningMap;
        IFormatter<AGameSnapshot_SerializableDictionary<string, int>> _aGameSnapshot_SerializableDictionary_string_intFormatter;
        IFormatter<AGameSnapshot_SerializableDictionary<string, float>> _aGameSnapshot_SerializableDictionary_string_floatFormatter;
        IFormatter<List<AGameSnapshot_TownInfo>> _list_AGameSnapshot_TownInfoFormatter;
        IFormatter<List<string>> _list_stringFormatter;
        IFormatter<int> _intFormatter;
        IFormatter<float> _floatFormatter;
        IFormatter<string> _stringFormatter;
        /// <summary>
        /// Uses the same type grouping as the city record: four dictionaries, two lists, two ints,
        /// four floats, then the single string Name at position 12.
        /// </summary>
        public void Serialize(ref byte[] buffer, ref int offset, AGameSnapshot_PerTurnVassalInfo value)
        {
            _aGameSnapshot_SerializableDictionary_string_intFormatter.Serialize(ref buffer, ref offset, value.Improvements);
            _aGameSnapshot_SerializableDictionary_string_intFormatter.Serialize(ref buffer, ref offset, value.ReligiousPops);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.Religions);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Serialize(ref buffer, ref offset, value.ResourceIncome);
            _list_AGameSnapshot_TownInfoFormatter.Serialize(ref buffer, ref offset, value.Towns);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.Buildings);
            _intFormatter.Serialize(ref buffer, ref offset, value.Pop);
            _intFormatter.Serialize(ref buffer, ref offset, value.TileArea);
            // GrowthProgress is position 8, followed by Integration, IntegrationNeeded and
            // Prosperity at 9 to 11. These four floats share one sub-formatter and are told apart
            // only by their order.
            _floatFormatter.Serialize(ref buffer, ref offset, value.GrowthProgress);
            _floatFormatter.Serialize(ref buffer, ref offset, value.Integration);
            _floatFormatter.Serialize(ref buffer, ref offset, value.IntegrationNeeded);
            _floatFormatter.Serialize(ref buffer, ref offset, value.Prosperity);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Name);
        }
        public void Deserialize(byte[] buffer, ref int offset, ref AGameSnapshot_PerTurnVassalInfo value)
        {
            if (_versioningMap == null)
            {
                DeserializeWithoutVersioning(buffer, ref offset, ref value);
            }
            else
            {
                DeserializeWithVersioning(buffer, ref offset, ref value);
            }
        }

        /// <summary>
        /// Must track Serialize exactly. Because the four floats sit next to each other, reordering
        /// any two of them would read without error but put values into the wrong fields.
        /// </summary>
        private void DeserializeWithoutVersioning(byte[] buffer, ref int offset, ref AGameSnapshot_PerTurnVassalInfo value)
        {
            _aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.Improvements);
            _aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.ReligiousPops);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.Religions);
            _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.ResourceIncome);
            _list_AGameSnapshot_TownInfoFormatter.Deserialize(buffer, ref offset, ref value.Towns);
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Buildings);
            _intFormatter.Deserialize(buffer, ref offset, ref value.Pop);
            _intFormatter.Deserialize(buffer, ref offset, ref value.TileArea);
            _floatFormatter.Deserialize(buffer, ref offset, ref value.GrowthProgress);
            _floatFormatter.Deserialize(buffer, ref offset, ref value.Integration);
            _floatFormatter.Deserialize(buffer, ref offset, ref value.IntegrationNeeded);
            _floatFormatter.Deserialize(buffer, ref offset, ref value.Prosperity);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Name);
        }

        /// <summary>
        /// Each entry is handled independently. If a map names the same index twice, the field is
        /// read twice, and the later read decides its final value.
        /// </summary>
        private void DeserializeWithVersioning(byte[] buffer, ref int offset, ref AGameSnapshot_PerTurnVassalInfo value)
        {
            for (var i = 0; i < _versioningMap.Count; i++)
            {
                var versioningEntry = _versioningMap[i];
                switch (versioningEntry.RuntimeIndex)
                {
                    case -1:
                        versioningEntry.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    case 0:
                        _aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.Improvements);
                        break;
                    case 1:
                        _aGameSnapshot_SerializableDictionary_string_intFormatter.Deserialize(buffer, ref offset, ref value.ReligiousPops);
                        break;
                    case 2:
                        _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.Religions);
                        break;
                    case 3:
                        _aGameSnapshot_SerializableDictionary_string_floatFormatter.Deserialize(buffer, ref offset, ref value.ResourceIncome);
                        break;
                    case 4:
                        _list_AGameSnapshot_TownInfoFormatter.Deserialize(buffer, ref offset, ref value.Towns);
                        break;
                    case 5:
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Buildings);
                        break;
                    case 6:
                        _intFormatter.Deserialize(buffer, ref offset, ref value.Pop);
                        break;
                    case 7:
                        _intFormatter.Deserialize(buffer, ref offset, ref value.TileArea);
                        break;
                    case 8:
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.GrowthProgress);
                        break;
                    case 9:
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.Integration);
                        break;
                    case 10:
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.IntegrationNeeded);
                        break;
                    case 11:
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.Prosperity);
                        break;
                    case 12:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.Name);
                        break;
                    default:
                        // Valid indices here are -1 and 0 to 12.
                        throw new CerasException($"Unknown field mapping ID {versioningEntry.RuntimeIndex} for type ElveNo.AGameSnapshot_PerTurnVassalInfo");
                }
            }
        }
        /// <summary>
        /// Reading the nested dictionaries and Towns list into the temporary instance makes
        /// skipping a vassal cost about as much as reading one.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            AGameSnapshot_PerTurnVassalInfo tmp = (AGameSnapshot_PerTurnVassalInfo)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(AGameSnapshot_PerTurnVassalInfo));
            Deserialize(buffer, ref offset, ref tmp);
        }
        /// <summary>
        /// Stores the given list as is. A map prepared for the city formatter has different index
        /// meanings and would read these fields wrongly.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Handles AEntityInfoEntry, which pairs a nested AEntityInfo (index 0) with a string TypeID
    /// (index 1).
    /// </summary>
    internal class AEntityInfoEntryFormatter : IFormatter<AEntityInfoEntry>, IGeneratedFormatter
    {
        List<CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// Has type IFormatter&lt;AEntityInfo&gt;, the same type AEntityInfoFormatter below reads
        /// and writes. The bytes for Info are whatever this sub-formatter produces.
        /// </summary>
        IFormatter<AEntityInfo> _aEntityInfoFormatter;
        IFormatter<string> _stringFormatter;
        /// <summary>
        /// Info is written first, so its whole nested content comes before TypeID in the stream. A
        /// reader that wants TypeID has to get through Info first.
        /// </summary>
        public void Serialize(ref byte[] buffer, ref int offset, AEntityInfoEntry value)
        {
            _aEntityInfoFormatter.Serialize(ref buffer, ref offset, value.Info);
            _stringFormatter.Serialize(ref buffer, ref offset, value.TypeID);
        }
        public void Deserialize(byte[] buffer, ref int offset, ref AEntityInfoEntry value)
        {
            if (_versioningMap == null)
            {
                DeserializeWithoutVersioning(buffer, ref offset, ref value);
            }
            else
            {
                DeserializeWithVersioning(buffer, ref offset, ref value);
            }
        }

        /// <summary>
        /// Reads the nested Info in full before TypeID, matching Serialize.
        /// </summary>
        private void DeserializeWithoutVersioning(byte[] buffer, ref int offset, ref AEntityInfoEntry value)
        {
            _aEntityInfoFormatter.Deserialize(buffer, ref offset, ref value.Info);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.TypeID);
        }

        /// <summary>
        /// The map here only orders and selects Info and TypeID. How the fields inside Info are
        /// laid out and read is up to its own sub-formatter, not to this list.
        /// </summary>
        private void DeserializeWithVersioning(byte[] buffer, ref int offset, ref AEntityInfoEntry value)
        {
            for (var i = 0; i < _versioningMap.Count; i++)
            {
                var versioningEntry = _versioningMap[i];
                switch (versioningEntry.RuntimeIndex)
                {
                    case -1:
                        versioningEntry.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    case 0:
                        _aEntityInfoFormatter.Deserialize(buffer, ref offset, ref value.Info);
                        break;
                    case 1:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.TypeID);
                        break;
                    default:
                        // Valid indices here are -1, 0 and 1.
                        throw new CerasException($"Unknown field mapping ID {versioningEntry.RuntimeIndex} for type ElveNo.AEntityInfoEntry");
                }
            }
        }
        /// <summary>
        /// Reading Info into the temporary instance also walks the full nested record, so skipping
        /// an entry is no cheaper than reading one.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            AEntityInfoEntry tmp = (AEntityInfoEntry)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(AEntityInfoEntry));
            Deserialize(buffer, ref offset, ref tmp);
        }
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Handles the 20 fields of AEntityInfo, numbered 0 to 19 in Serialize order. There is one
    /// field each of EntityFaction and TileSpriteType, then one bool, seven string lists, three
    /// ints, one float and six strings.
    /// </summary>
    internal class AEntityInfoFormatter : IFormatter<AEntityInfo>, IGeneratedFormatter
    {
        List<CpgVersioningMapEntry> _versioningMap;
        IFormatter<EntityFaction> _entityFactionFormatter;
        IFormatter<TileSpriteType> _tileSpriteTypeFormatter;
        IFormatter<bool> _boolFormatter;
        /// <summary>
        /// One list formatter serves all seven List&lt;string&gt; fields. Nothing in the stream
        /// separates them other than their order.
        /// </summary>
        IFormatter<List<string>> _list_stringFormatter;
        IFormatter<int> _intFormatter;
        IFormatter<float> _floatFormatter;
        IFormatter<string> _stringFormatter;
        /// <summary>
        /// Examples of the index rule: Faction is position 0, Tags position 9, MapScale position 13
        /// and TileSpriteName position 19. Those are also the case numbers in the versioned read.
        /// </summary>
        public void Serialize(ref byte[] buffer, ref int offset, AEntityInfo value)
        {
            _entityFactionFormatter.Serialize(ref buffer, ref offset, value.Faction);
            _tileSpriteTypeFormatter.Serialize(ref buffer, ref offset, value.SpriteType);
            // ImportResolved is position 2, between the two leading typed fields and the first
            // list.
            _boolFormatter.Serialize(ref buffer, ref offset, value.ImportResolved);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.ActionCards);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.ActionCardsTurnStart);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.Attachments);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.PlacementData);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.RevealHiddenData);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.StartingData);
            _list_stringFormatter.Serialize(ref buffer, ref offset, value.Tags);
            _intFormatter.Serialize(ref buffer, ref offset, value.SpriteVariations);
            _intFormatter.Serialize(ref buffer, ref offset, value.UnitLayer);
            _intFormatter.Serialize(ref buffer, ref offset, value.UpdatePriority);
            _floatFormatter.Serialize(ref buffer, ref offset, value.MapScale);
            // The six strings at positions 14 to 19 share one formatter, so their order alone
            // tells ID, Icon, IconName, Import, Portrait and TileSpriteName apart.
            _stringFormatter.Serialize(ref buffer, ref offset, value.ID);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Icon);
            _stringFormatter.Serialize(ref buffer, ref offset, value.IconName);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Import);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Portrait);
            _stringFormatter.Serialize(ref buffer, ref offset, value.TileSpriteName);
        }
        public void Deserialize(byte[] buffer, ref int offset, ref AEntityInfo value)
        {
            if (_versioningMap == null)
            {
                DeserializeWithoutVersioning(buffer, ref offset, ref value);
            }
            else
            {
                DeserializeWithVersioning(buffer, ref offset, ref value);
            }
        }

        /// <summary>
        /// Must stay in step with Serialize line for line. Swapping two of the same-typed string or
        /// list fields here would read without error and put the values in the wrong fields.
        /// </summary>
        private void DeserializeWithoutVersioning(byte[] buffer, ref int offset, ref AEntityInfo value)
        {
            _entityFactionFormatter.Deserialize(buffer, ref offset, ref value.Faction);
            _tileSpriteTypeFormatter.Deserialize(buffer, ref offset, ref value.SpriteType);
            _boolFormatter.Deserialize(buffer, ref offset, ref value.ImportResolved);
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActionCards);
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActionCardsTurnStart);
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Attachments);
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.PlacementData);
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.RevealHiddenData);
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.StartingData);
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Tags);
            _intFormatter.Deserialize(buffer, ref offset, ref value.SpriteVariations);
            _intFormatter.Deserialize(buffer, ref offset, ref value.UnitLayer);
            _intFormatter.Deserialize(buffer, ref offset, ref value.UpdatePriority);
            _floatFormatter.Deserialize(buffer, ref offset, ref value.MapScale);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Icon);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.IconName);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Import);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Portrait);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.TileSpriteName);
        }

        /// <summary>
        /// A map only needs entries for fields that are in the stored data. For instance, a map
        /// with no entry for index 2 leaves ImportResolved unchanged; when called from Skip, that
        /// means it stays false on the uninitialized instance.
        /// </summary>
        private void DeserializeWithVersioning(byte[] buffer, ref int offset, ref AEntityInfo value)
        {
            for (var i = 0; i < _versioningMap.Count; i++)
            {
                var versioningEntry = _versioningMap[i];
                switch (versioningEntry.RuntimeIndex)
                {
                    // Stored fields the current AEntityInfo no longer has are passed over here, so
                    // older bytes with extra fields can still be read.
                    case -1:
                        versioningEntry.SkipFormatter.Skip(buffer, ref offset);
                        break;
                    case 0:
                        _entityFactionFormatter.Deserialize(buffer, ref offset, ref value.Faction);
                        break;
                    case 1:
                        _tileSpriteTypeFormatter.Deserialize(buffer, ref offset, ref value.SpriteType);
                        break;
                    case 2:
                        _boolFormatter.Deserialize(buffer, ref offset, ref value.ImportResolved);
                        break;
                    case 3:
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActionCards);
                        break;
                    case 4:
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActionCardsTurnStart);
                        break;
                    case 5:
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Attachments);
                        break;
                    case 6:
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.PlacementData);
                        break;
                    case 7:
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.RevealHiddenData);
                        break;
                    case 8:
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.StartingData);
                        break;
                    case 9:
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Tags);
                        break;
                    case 10:
                        _intFormatter.Deserialize(buffer, ref offset, ref value.SpriteVariations);
                        break;
                    case 11:
                        _intFormatter.Deserialize(buffer, ref offset, ref value.UnitLayer);
                        break;
                    case 12:
                        _intFormatter.Deserialize(buffer, ref offset, ref value.UpdatePriority);
                        break;
                    case 13:
                        _floatFormatter.Deserialize(buffer, ref offset, ref value.MapScale);
                        break;
                    case 14:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
                        break;
                    case 15:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.Icon);
                        break;
                    case 16:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.IconName);
                        break;
                    case 17:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.Import);
                        break;
                    case 18:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.Portrait);
                        break;
                    case 19:
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.TileSpriteName);
                        break;
                    default:
                        // Valid indices here are -1 and 0 to 19.
                        throw new CerasException($"Unknown field mapping ID {versioningEntry.RuntimeIndex} for type ElveNo.AEntityInfo");
                }
            }
        }
        /// <summary>
        /// Reads one AEntityInfo into a constructor-less temporary instance only to move offset
        /// past it. The versioned path applies whenever a mapping is set.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            AEntityInfo tmp = (AEntityInfo)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(AEntityInfo));
            Deserialize(buffer, ref offset, ref tmp);
        }
        /// <summary>
        /// Replaces any earlier mapping on this instance. Reads already in progress have already
        /// looked at the old value.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }
}
