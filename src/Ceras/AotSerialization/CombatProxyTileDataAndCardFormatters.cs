/*
 * Binary formatters for nine game data types, one class per type, each writing and reading that
 * type's fields in one fixed order by handing every field to a formatter for the field's own type.
 * Serialize always writes the current field order and moves offset past what it wrote. Deserialize
 * reads that same order unless SetMapping has stored a versioning map; with a map it walks the map
 * entry by entry, sending each stored value to a current field or skipping it. Skip reuses
 * Deserialize on a throwaway instance only to move offset past one encoded value. A map affects
 * only the Deserialize and Skip calls made after SetMapping.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;

namespace Ceras.AotSerialization
{
    /// <summary>
    /// Encodes ACombatProxy as five consecutive values: proxy type, data entry list, player number,
    /// entity type info string, then ID string. Positions 0 to 4 in that order are the RuntimeIndex
    /// values that the versioning switch in Deserialize accepts.
    /// </summary>
    internal class ACombatProxyFormatter : IFormatter<ACombatProxy>, IFormatter, IGeneratedFormatter
    {
        /// <summary>
        /// Null means the stored layout matches the current field order. Once set, each entry
        /// stands for one stored field, in stored order, and names the current field that receives
        /// it, or none.
        /// </summary>
        private List<CpgVersioningMapEntry> _versioningMap;
        private IFormatter<ACombatProxyType> _aCombatProxyTypeFormatter;
        private IFormatter<List<ACombatProxyDataEntry>> _list_ACombatProxyDataEntryFormatter;
        private IFormatter<int> _intFormatter;
        /// <summary>
        /// One string formatter serves both string fields, so only the call order decides whether a
        /// value lands in EntityTypeInfo or in ID.
        /// </summary>
        private IFormatter<string> _stringFormatter;

        /// <summary>
        /// Ignores _versioningMap, so output is always in the current order. buffer is passed by
        /// ref so a field formatter can hand back a different array, and offset ends just past the
        /// last byte written. Reordering these calls changes the format and must be matched in the
        /// no-map branch of Deserialize and in the case numbers.
        /// </summary>
        public void Serialize(ref byte[] buffer, ref int offset, ACombatProxy value)
        {
            _aCombatProxyTypeFormatter.Serialize(ref buffer, ref offset, value.ProxyType);
            _list_ACombatProxyDataEntryFormatter.Serialize(ref buffer, ref offset, value.Data);
            _intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
            _stringFormatter.Serialize(ref buffer, ref offset, value.EntityTypeInfo);
            _stringFormatter.Serialize(ref buffer, ref offset, value.ID);
        }

        /// <summary>
        /// value is passed by ref so the field formatters can fill or replace the caller's existing
        /// list and strings. Any field the stream does not supply keeps the value it already had.
        /// </summary>
        public void Deserialize(byte[] buffer, ref int offset, ref ACombatProxy value)
        {
            // Without a map, read exactly the order Serialize writes.
            if (_versioningMap == null)
            {
                _aCombatProxyTypeFormatter.Deserialize(buffer, ref offset, ref value.ProxyType);
                _list_ACombatProxyDataEntryFormatter.Deserialize(buffer, ref offset, ref value.Data);
                _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.EntityTypeInfo);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
                return;
            }

            // Each entry consumes one stored value. Example: RuntimeIndex values -1, 0, 4 skip the
            // first stored value with that entry's SkipFormatter, read the second into ProxyType
            // and the third into ID, and leave Data, PlayerNum and EntityTypeInfo untouched. An
            // empty map reads nothing and leaves offset where it was.
            foreach (CpgVersioningMapEntry entry in _versioningMap)
            {
                switch (entry.RuntimeIndex)
                {
                    // -1 marks a stored field with no current counterpart. Its bytes must still be
                    // consumed, or every later field would be read from the wrong offset.
                    case -1: entry.SkipFormatter.Skip(buffer, ref offset); break;
                    case 0: _aCombatProxyTypeFormatter.Deserialize(buffer, ref offset, ref value.ProxyType); break;
                    case 1: _list_ACombatProxyDataEntryFormatter.Deserialize(buffer, ref offset, ref value.Data); break;
                    case 2: _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum); break;
                    case 3: _stringFormatter.Deserialize(buffer, ref offset, ref value.EntityTypeInfo); break;
                    case 4: _stringFormatter.Deserialize(buffer, ref offset, ref value.ID); break;
                    // An index outside -1 to 4 means the map does not fit this type, so the read
                    // stops with a CerasException rather than go on with a field of unknown width.
                    default:
                        throw new CerasException(string.Format("Unknown field mapping ID {0} for type ElveNo.ACombatProxy", entry.RuntimeIndex));
                }
            }
        }

        /// <summary>
        /// Moves offset past one encoded ACombatProxy by decoding into a scratch object that is
        /// then dropped. GetUninitializedObject builds it without running the constructor, so Data
        /// starts null rather than as a new list.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            ACombatProxy skipped = (ACombatProxy)RuntimeHelpers.GetUninitializedObject(typeof(ACombatProxy));
            Deserialize(buffer, ref offset, ref skipped);
        }

        /// <summary>
        /// Replaces any earlier map for all later Deserialize and Skip calls, and null returns to
        /// the fixed-order path. The list reference is stored as given, so later changes to that
        /// list are seen here.
        /// </summary>
        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Encodes ACombatProxyDataEntry as its float Val followed by its Key string, so index 0 is Val
    /// and 1 is Key. This is the reverse of the order in which the class declares them.
    /// </summary>
    internal class ACombatProxyDataEntryFormatter : IFormatter<ACombatProxyDataEntry>, IFormatter, IGeneratedFormatter
    {
        private List<CpgVersioningMapEntry> _versioningMap;
        private IFormatter<float> _floatFormatter;
        private IFormatter<string> _stringFormatter;

        /// <summary>
        /// Val goes before Key, and the no-map branch of Deserialize relies on that order.
        /// </summary>
        public void Serialize(ref byte[] buffer, ref int offset, ACombatProxyDataEntry value)
        {
            _floatFormatter.Serialize(ref buffer, ref offset, value.Val);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Key);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref ACombatProxyDataEntry value)
        {
            if (_versioningMap == null)
            {
                _floatFormatter.Deserialize(buffer, ref offset, ref value.Val);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.Key);
                return;
            }

            // Example: a map with indices 1, 0 reads a stored layout that had Key first. The first
            // stored value goes into Key and the second into Val.
            foreach (CpgVersioningMapEntry entry in _versioningMap)
            {
                switch (entry.RuntimeIndex)
                {
                    case -1: entry.SkipFormatter.Skip(buffer, ref offset); break;
                    case 0: _floatFormatter.Deserialize(buffer, ref offset, ref value.Val); break;
                    case 1: _stringFormatter.Deserialize(buffer, ref offset, ref value.Key); break;
                    // Any index other than -1, 0 or 1 throws.
                    default:
                        throw new CerasException(string.Format("Unknown field mapping ID {0} for type ElveNo.ACombatProxyDataEntry", entry.RuntimeIndex));
                }
            }
        }

        /// <summary>
        /// The scratch entry is built without its constructor, so Key is null and Val is 0 before
        /// the read.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            ACombatProxyDataEntry skipped = (ACombatProxyDataEntry)RuntimeHelpers.GetUninitializedObject(typeof(ACombatProxyDataEntry));
            Deserialize(buffer, ref offset, ref skipped);
        }

        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Encodes ATileState as seven values: construction slot, slot state list, worker info list,
    /// worker index list, sprite variation index, city center, recipe name, which gives
    /// RuntimeIndex 0 to 6. This order belongs to the formatter and is not the order in which
    /// ATileState declares its fields.
    /// </summary>
    internal class ATileStateFormatter : IFormatter<ATileState>, IFormatter, IGeneratedFormatter
    {
        private List<CpgVersioningMapEntry> _versioningMap;
        /// <summary>
        /// ConstructionSlotState goes through the single-slot formatter, while TileSlotStates goes
        /// through the list formatter.
        /// </summary>
        private IFormatter<ATileSlotState> _aTileSlotStateFormatter;
        private IFormatter<List<ATileSlotState>> _list_ATileSlotStateFormatter;
        private IFormatter<List<WorkerInfo>> _list_WorkerInfoFormatter;
        private IFormatter<List<int>> _list_intFormatter;
        private IFormatter<int> _intFormatter;
        private IFormatter<string> _stringFormatter;

        /// <summary>
        /// Writes all seven values whatever the map holds. SpriteVariationIndex is written as it
        /// is, including -1.
        /// </summary>
        public void Serialize(ref byte[] buffer, ref int offset, ATileState value)
        {
            _aTileSlotStateFormatter.Serialize(ref buffer, ref offset, value.ConstructionSlotState);
            _list_ATileSlotStateFormatter.Serialize(ref buffer, ref offset, value.TileSlotStates);
            _list_WorkerInfoFormatter.Serialize(ref buffer, ref offset, value.WorkerPoolInfo);
            _list_intFormatter.Serialize(ref buffer, ref offset, value.WorkerPoolData);
            _intFormatter.Serialize(ref buffer, ref offset, value.SpriteVariationIndex);
            _stringFormatter.Serialize(ref buffer, ref offset, value.CityCenter);
            _stringFormatter.Serialize(ref buffer, ref offset, value.RecipeName);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref ATileState value)
        {
            if (_versioningMap == null)
            {
                _aTileSlotStateFormatter.Deserialize(buffer, ref offset, ref value.ConstructionSlotState);
                _list_ATileSlotStateFormatter.Deserialize(buffer, ref offset, ref value.TileSlotStates);
                _list_WorkerInfoFormatter.Deserialize(buffer, ref offset, ref value.WorkerPoolInfo);
                _list_intFormatter.Deserialize(buffer, ref offset, ref value.WorkerPoolData);
                _intFormatter.Deserialize(buffer, ref offset, ref value.SpriteVariationIndex);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.CityCenter);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.RecipeName);
                return;
            }

            // Stored fields are visited in stored order. Example: entries 6, -1, 0 read RecipeName
            // first, skip a value that has no current field, then read ConstructionSlotState, and
            // leave the other four fields unchanged.
            foreach (CpgVersioningMapEntry entry in _versioningMap)
            {
                switch (entry.RuntimeIndex)
                {
                    case -1: entry.SkipFormatter.Skip(buffer, ref offset); break;
                    case 0: _aTileSlotStateFormatter.Deserialize(buffer, ref offset, ref value.ConstructionSlotState); break;
                    case 1: _list_ATileSlotStateFormatter.Deserialize(buffer, ref offset, ref value.TileSlotStates); break;
                    case 2: _list_WorkerInfoFormatter.Deserialize(buffer, ref offset, ref value.WorkerPoolInfo); break;
                    case 3: _list_intFormatter.Deserialize(buffer, ref offset, ref value.WorkerPoolData); break;
                    case 4: _intFormatter.Deserialize(buffer, ref offset, ref value.SpriteVariationIndex); break;
                    case 5: _stringFormatter.Deserialize(buffer, ref offset, ref value.CityCenter); break;
                    case 6: _stringFormatter.Deserialize(buffer, ref offset, ref value.RecipeName); break;
                    // Indices above 6 or below -1 stop the read with a CerasException that names
                    // the index.
                    default:
                        throw new CerasException(string.Format("Unknown field mapping ID {0} for type ElveNo.ATileState", entry.RuntimeIndex));
                }
            }
        }

        /// <summary>
        /// The scratch ATileState is built without its constructor, so its lists start null and
        /// SpriteVariationIndex starts at 0, not -1. The list formatters receive those null
        /// references by ref before they read.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            ATileState skipped = (ATileState)RuntimeHelpers.GetUninitializedObject(typeof(ATileState));
            Deserialize(buffer, ref offset, ref skipped);
        }

        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Encodes the WorkerInfo struct as its worker type followed by its data string, at indices 0
    /// and 1.
    /// </summary>
    internal class WorkerInfoFormatter : IFormatter<WorkerInfo>, IFormatter, IGeneratedFormatter
    {
        private List<CpgVersioningMapEntry> _versioningMap;
        private IFormatter<WorkerType> _workerTypeFormatter;
        private IFormatter<string> _stringFormatter;

        public void Serialize(ref byte[] buffer, ref int offset, WorkerInfo value)
        {
            _workerTypeFormatter.Serialize(ref buffer, ref offset, value.WorkerType);
            _stringFormatter.Serialize(ref buffer, ref offset, value.WorkerData);
        }

        /// <summary>
        /// WorkerInfo is a struct, so the ref parameter is what lets the field reads update the
        /// caller's copy rather than a local one.
        /// </summary>
        public void Deserialize(byte[] buffer, ref int offset, ref WorkerInfo value)
        {
            if (_versioningMap == null)
            {
                _workerTypeFormatter.Deserialize(buffer, ref offset, ref value.WorkerType);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.WorkerData);
                return;
            }

            foreach (CpgVersioningMapEntry entry in _versioningMap)
            {
                switch (entry.RuntimeIndex)
                {
                    case -1: entry.SkipFormatter.Skip(buffer, ref offset); break;
                    case 0: _workerTypeFormatter.Deserialize(buffer, ref offset, ref value.WorkerType); break;
                    case 1: _stringFormatter.Deserialize(buffer, ref offset, ref value.WorkerData); break;
                    default:
                        throw new CerasException(string.Format("Unknown field mapping ID {0} for type ElveNo.WorkerInfo", entry.RuntimeIndex));
                }
            }
        }

        /// <summary>
        /// A struct needs no uninitialized-object step, because default(WorkerInfo) is already a
        /// zeroed value to read into.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            WorkerInfo skipped = default(WorkerInfo);
            Deserialize(buffer, ref offset, ref skipped);
        }

        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Encodes ATileSlotState as modifier, worker type, slot index and worker data string, at
    /// indices 0 to 3.
    /// </summary>
    internal class ATileSlotStateFormatter : IFormatter<ATileSlotState>, IFormatter, IGeneratedFormatter
    {
        private List<CpgVersioningMapEntry> _versioningMap;
        private IFormatter<TileSlotModifier> _tileSlotModifierFormatter;
        private IFormatter<WorkerType> _workerTypeFormatter;
        private IFormatter<int> _intFormatter;
        private IFormatter<string> _stringFormatter;

        public void Serialize(ref byte[] buffer, ref int offset, ATileSlotState value)
        {
            _tileSlotModifierFormatter.Serialize(ref buffer, ref offset, value.WorkerSlotModifier);
            _workerTypeFormatter.Serialize(ref buffer, ref offset, value.WorkerSlot);
            _intFormatter.Serialize(ref buffer, ref offset, value.SlotIndex);
            _stringFormatter.Serialize(ref buffer, ref offset, value.WorkerData);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref ATileSlotState value)
        {
            if (_versioningMap == null)
            {
                _tileSlotModifierFormatter.Deserialize(buffer, ref offset, ref value.WorkerSlotModifier);
                _workerTypeFormatter.Deserialize(buffer, ref offset, ref value.WorkerSlot);
                _intFormatter.Deserialize(buffer, ref offset, ref value.SlotIndex);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.WorkerData);
                return;
            }

            // Example: entries 2, 3 for a stored layout that holds only slot index and data read
            // those two and leave WorkerSlotModifier and WorkerSlot unchanged.
            foreach (CpgVersioningMapEntry entry in _versioningMap)
            {
                switch (entry.RuntimeIndex)
                {
                    case -1: entry.SkipFormatter.Skip(buffer, ref offset); break;
                    case 0: _tileSlotModifierFormatter.Deserialize(buffer, ref offset, ref value.WorkerSlotModifier); break;
                    case 1: _workerTypeFormatter.Deserialize(buffer, ref offset, ref value.WorkerSlot); break;
                    case 2: _intFormatter.Deserialize(buffer, ref offset, ref value.SlotIndex); break;
                    case 3: _stringFormatter.Deserialize(buffer, ref offset, ref value.WorkerData); break;
                    // Valid indices are -1 and 0 to 3.
                    default:
                        throw new CerasException(string.Format("Unknown field mapping ID {0} for type ElveNo.ATileSlotState", entry.RuntimeIndex));
                }
            }
        }

        public void Skip(byte[] buffer, ref int offset)
        {
            ATileSlotState skipped = (ATileSlotState)RuntimeHelpers.GetUninitializedObject(typeof(ATileSlotState));
            Deserialize(buffer, ref offset, ref skipped);
        }

        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    internal class AGameDataEntryFormatter : IFormatter<AGameDataEntry>, IFormatter, IGeneratedFormatter
    {
        private List<CpgVersioningMapEntry> _versioningMap;
        private IFormatter<float> _floatFormatter;
        private IFormatter<string> _stringFormatter;

        public void Serialize(ref byte[] buffer, ref int offset, AGameDataEntry value)
        {
            _floatFormatter.Serialize(ref buffer, ref offset, value.Value);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Key);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref AGameDataEntry value)
        {
            if (_versioningMap == null)
            {
                _floatFormatter.Deserialize(buffer, ref offset, ref value.Value);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.Key);
                return;
            }

            foreach (CpgVersioningMapEntry entry in _versioningMap)
            {
                switch (entry.RuntimeIndex)
                {
                    case -1: entry.SkipFormatter.Skip(buffer, ref offset); break;
                    case 0: _floatFormatter.Deserialize(buffer, ref offset, ref value.Value); break;
                    case 1: _stringFormatter.Deserialize(buffer, ref offset, ref value.Key); break;
                    default:
                        throw new CerasException(string.Format("Unknown field mapping ID {0} for type ElveNo.AGameDataEntry", entry.RuntimeIndex));
                }
            }
        }

        public void Skip(byte[] buffer, ref int offset)
        {
            AGameDataEntry skipped = (AGameDataEntry)RuntimeHelpers.GetUninitializedObject(typeof(AGameDataEntry));
            Deserialize(buffer, ref offset, ref skipped);
        }

        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Both fields are strings handled by one formatter, so only position tells Key (written first)
    /// from Value (second). Swapping the calls would silently swap the two on read.
    /// </summary>
    internal class AGameDataStringEntryFormatter : IFormatter<AGameDataStringEntry>, IFormatter, IGeneratedFormatter
    {
        private List<CpgVersioningMapEntry> _versioningMap;
        private IFormatter<string> _stringFormatter;

        public void Serialize(ref byte[] buffer, ref int offset, AGameDataStringEntry value)
        {
            _stringFormatter.Serialize(ref buffer, ref offset, value.Key);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Value);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref AGameDataStringEntry value)
        {
            if (_versioningMap == null)
            {
                _stringFormatter.Deserialize(buffer, ref offset, ref value.Key);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.Value);
                return;
            }

            foreach (CpgVersioningMapEntry entry in _versioningMap)
            {
                switch (entry.RuntimeIndex)
                {
                    // A skipped entry uses the map's own SkipFormatter, not _stringFormatter,
                    // because the stored value's type may differ.
                    case -1: entry.SkipFormatter.Skip(buffer, ref offset); break;
                    case 0: _stringFormatter.Deserialize(buffer, ref offset, ref value.Key); break;
                    case 1: _stringFormatter.Deserialize(buffer, ref offset, ref value.Value); break;
                    default:
                        throw new CerasException(string.Format("Unknown field mapping ID {0} for type ElveNo.AGameDataStringEntry", entry.RuntimeIndex));
                }
            }
        }

        public void Skip(byte[] buffer, ref int offset)
        {
            AGameDataStringEntry skipped = (AGameDataStringEntry)RuntimeHelpers.GetUninitializedObject(typeof(AGameDataStringEntry));
            Deserialize(buffer, ref offset, ref skipped);
        }

        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Encodes ACardChoice as the compact tooltip flag, the effect list, the requirement list,
    /// ChoiceID and TooltipHeaderKey, at indices 0 to 4.
    /// </summary>
    internal class ACardChoiceFormatter : IFormatter<ACardChoice>, IFormatter, IGeneratedFormatter
    {
        private List<CpgVersioningMapEntry> _versioningMap;
        private IFormatter<bool> _boolFormatter;
        /// <summary>
        /// Effects and Requirements are handed whole to their list formatters, which decide how the
        /// elements are counted and encoded.
        /// </summary>
        private IFormatter<List<ACardEffect>> _list_ACardEffectFormatter;
        private IFormatter<List<ACardRequirement>> _list_ACardRequirementFormatter;
        private IFormatter<string> _stringFormatter;

        public void Serialize(ref byte[] buffer, ref int offset, ACardChoice value)
        {
            _boolFormatter.Serialize(ref buffer, ref offset, value.CompactTooltipEffects);
            _list_ACardEffectFormatter.Serialize(ref buffer, ref offset, value.Effects);
            _list_ACardRequirementFormatter.Serialize(ref buffer, ref offset, value.Requirements);
            _stringFormatter.Serialize(ref buffer, ref offset, value.ChoiceID);
            _stringFormatter.Serialize(ref buffer, ref offset, value.TooltipHeaderKey);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref ACardChoice value)
        {
            if (_versioningMap == null)
            {
                _boolFormatter.Deserialize(buffer, ref offset, ref value.CompactTooltipEffects);
                _list_ACardEffectFormatter.Deserialize(buffer, ref offset, ref value.Effects);
                _list_ACardRequirementFormatter.Deserialize(buffer, ref offset, ref value.Requirements);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.ChoiceID);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.TooltipHeaderKey);
                return;
            }

            // If the map has no entry with index 2, Requirements keeps its current value, which is
            // an empty list on an ACardChoice made by its constructor.
            foreach (CpgVersioningMapEntry entry in _versioningMap)
            {
                switch (entry.RuntimeIndex)
                {
                    case -1: entry.SkipFormatter.Skip(buffer, ref offset); break;
                    case 0: _boolFormatter.Deserialize(buffer, ref offset, ref value.CompactTooltipEffects); break;
                    case 1: _list_ACardEffectFormatter.Deserialize(buffer, ref offset, ref value.Effects); break;
                    case 2: _list_ACardRequirementFormatter.Deserialize(buffer, ref offset, ref value.Requirements); break;
                    case 3: _stringFormatter.Deserialize(buffer, ref offset, ref value.ChoiceID); break;
                    case 4: _stringFormatter.Deserialize(buffer, ref offset, ref value.TooltipHeaderKey); break;
                    default:
                        throw new CerasException(string.Format("Unknown field mapping ID {0} for type ElveNo.ACardChoice", entry.RuntimeIndex));
                }
            }
        }

        /// <summary>
        /// The scratch choice has null Effects and Requirements because field initializers do not
        /// run.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            ACardChoice skipped = (ACardChoice)RuntimeHelpers.GetUninitializedObject(typeof(ACardChoice));
            Deserialize(buffer, ref offset, ref skipped);
        }

        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }

    /// <summary>
    /// Encodes ACardEffect as nineteen values: trigger, effect type, ten bools, the filter list,
    /// TargetLimit, then five strings, which gives RuntimeIndex 0 to 18.
    /// </summary>
    internal class ACardEffectFormatter : IFormatter<ACardEffect>, IFormatter, IGeneratedFormatter
    {
        private List<CpgVersioningMapEntry> _versioningMap;
        private IFormatter<CardEffectTrigger> _cardEffectTriggerFormatter;
        private IFormatter<CardEffectType> _cardEffectTypeFormatter;
        /// <summary>
        /// One bool formatter writes all ten flags and one string formatter all five strings, so
        /// their relative order alone separates, for example, Hidden from HiddenInLog in the
        /// stream.
        /// </summary>
        private IFormatter<bool> _boolFormatter;
        private IFormatter<List<AFilterEntry>> _list_AFilterEntryFormatter;
        private IFormatter<int> _intFormatter;
        private IFormatter<string> _stringFormatter;

        /// <summary>
        /// Adding a field means one call here, one in the no-map branch and one case at the
        /// matching index in the switch. All three must agree.
        /// </summary>
        public void Serialize(ref byte[] buffer, ref int offset, ACardEffect value)
        {
            _cardEffectTriggerFormatter.Serialize(ref buffer, ref offset, value.Trigger);
            _cardEffectTypeFormatter.Serialize(ref buffer, ref offset, value.EffectType);
            _boolFormatter.Serialize(ref buffer, ref offset, value.AISkipEvaluation);
            _boolFormatter.Serialize(ref buffer, ref offset, value.DisplayAsPercentage);
            _boolFormatter.Serialize(ref buffer, ref offset, value.DisplayWithoutOperator);
            _boolFormatter.Serialize(ref buffer, ref offset, value.EvaluateInTooltip);
            _boolFormatter.Serialize(ref buffer, ref offset, value.Hidden);
            _boolFormatter.Serialize(ref buffer, ref offset, value.HiddenInLog);
            _boolFormatter.Serialize(ref buffer, ref offset, value.HiddenInTooltip);
            _boolFormatter.Serialize(ref buffer, ref offset, value.HideTargetInTooltip);
            _boolFormatter.Serialize(ref buffer, ref offset, value.ReverseOnPassive);
            _boolFormatter.Serialize(ref buffer, ref offset, value.UseNonTargetedTooltip);
            _list_AFilterEntryFormatter.Serialize(ref buffer, ref offset, value.EffectFilters);
            // TargetLimit is written as it is, so the -1 no-limit value round-trips unchanged.
            _intFormatter.Serialize(ref buffer, ref offset, value.TargetLimit);
            _stringFormatter.Serialize(ref buffer, ref offset, value.ExtraTargetParam);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Payload);
            _stringFormatter.Serialize(ref buffer, ref offset, value.PayloadParam);
            _stringFormatter.Serialize(ref buffer, ref offset, value.Target);
            _stringFormatter.Serialize(ref buffer, ref offset, value.TriggerParam);
        }

        public void Deserialize(byte[] buffer, ref int offset, ref ACardEffect value)
        {
            if (_versioningMap == null)
            {
                _cardEffectTriggerFormatter.Deserialize(buffer, ref offset, ref value.Trigger);
                _cardEffectTypeFormatter.Deserialize(buffer, ref offset, ref value.EffectType);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.AISkipEvaluation);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.DisplayAsPercentage);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.DisplayWithoutOperator);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.EvaluateInTooltip);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.Hidden);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.HiddenInLog);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.HiddenInTooltip);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.HideTargetInTooltip);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.ReverseOnPassive);
                _boolFormatter.Deserialize(buffer, ref offset, ref value.UseNonTargetedTooltip);
                _list_AFilterEntryFormatter.Deserialize(buffer, ref offset, ref value.EffectFilters);
                _intFormatter.Deserialize(buffer, ref offset, ref value.TargetLimit);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.ExtraTargetParam);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.Payload);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.PayloadParam);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.Target);
                _stringFormatter.Deserialize(buffer, ref offset, ref value.TriggerParam);
                return;
            }

            // Example: a map ending in index 13 followed by -1 reads TargetLimit and then skips
            // one stored value that no current field receives.
            foreach (CpgVersioningMapEntry entry in _versioningMap)
            {
                switch (entry.RuntimeIndex)
                {
                    case -1: entry.SkipFormatter.Skip(buffer, ref offset); break;
                    case 0: _cardEffectTriggerFormatter.Deserialize(buffer, ref offset, ref value.Trigger); break;
                    case 1: _cardEffectTypeFormatter.Deserialize(buffer, ref offset, ref value.EffectType); break;
                    case 2: _boolFormatter.Deserialize(buffer, ref offset, ref value.AISkipEvaluation); break;
                    case 3: _boolFormatter.Deserialize(buffer, ref offset, ref value.DisplayAsPercentage); break;
                    case 4: _boolFormatter.Deserialize(buffer, ref offset, ref value.DisplayWithoutOperator); break;
                    case 5: _boolFormatter.Deserialize(buffer, ref offset, ref value.EvaluateInTooltip); break;
                    case 6: _boolFormatter.Deserialize(buffer, ref offset, ref value.Hidden); break;
                    case 7: _boolFormatter.Deserialize(buffer, ref offset, ref value.HiddenInLog); break;
                    case 8: _boolFormatter.Deserialize(buffer, ref offset, ref value.HiddenInTooltip); break;
                    case 9: _boolFormatter.Deserialize(buffer, ref offset, ref value.HideTargetInTooltip); break;
                    case 10: _boolFormatter.Deserialize(buffer, ref offset, ref value.ReverseOnPassive); break;
                    case 11: _boolFormatter.Deserialize(buffer, ref offset, ref value.UseNonTargetedTooltip); break;
                    case 12: _list_AFilterEntryFormatter.Deserialize(buffer, ref offset, ref value.EffectFilters); break;
                    case 13: _intFormatter.Deserialize(buffer, ref offset, ref value.TargetLimit); break;
                    case 14: _stringFormatter.Deserialize(buffer, ref offset, ref value.ExtraTargetParam); break;
                    case 15: _stringFormatter.Deserialize(buffer, ref offset, ref value.Payload); break;
                    case 16: _stringFormatter.Deserialize(buffer, ref offset, ref value.PayloadParam); break;
                    case 17: _stringFormatter.Deserialize(buffer, ref offset, ref value.Target); break;
                    case 18: _stringFormatter.Deserialize(buffer, ref offset, ref value.TriggerParam); break;
                    // Valid indices are -1 and 0 to 18.
                    default:
                        throw new CerasException(string.Format("Unknown field mapping ID {0} for type ElveNo.ACardEffect", entry.RuntimeIndex));
                }
            }
        }

        /// <summary>
        /// Without the constructor, the scratch effect has TargetLimit 0 and null EffectFilters
        /// until the read fills in whatever the stream holds.
        /// </summary>
        public void Skip(byte[] buffer, ref int offset)
        {
            ACardEffect skipped = (ACardEffect)RuntimeHelpers.GetUninitializedObject(typeof(ACardEffect));
            Deserialize(buffer, ref offset, ref skipped);
        }

        public void SetMapping(List<CpgVersioningMapEntry> mapping)
        {
            _versioningMap = mapping;
        }
    }
}
