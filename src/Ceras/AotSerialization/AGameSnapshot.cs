/*
 * Binary formatters for ElveNo.ACard, ATagDict, AGameSnapshot, AHierarchicalDebugDataNode_Message,
 * AGameSnapshot_TurnSnapshot and AGameSnapshot_Event. Each one writes and reads the object's
 * fields one after another through per-type formatters held in fields. Serialize writes the fields
 * in a fixed order and moves the shared offset forward. With no versioning map, Deserialize reads
 * them back in that same order. Once SetMapping supplies a map, Deserialize instead walks the
 * map's entries in stored order, sends each RuntimeIndex to the matching field, and skips values
 * whose member no longer exists; Skip reuses Deserialize on a throwaway instance so a whole object
 * can be stepped over.
 */
using Ceras;
using Ceras.Resolvers;
using Ceras.Formatters;
using Ceras.Helpers;
using Ceras.Exceptions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ElveNo;

namespace Ceras.AotSerialization 
{
  /// <summary>
  /// Reads and writes the 25 members of ElveNo.ACard. The case numbers in Deserialize are the
  /// positions of those members in Serialize, so index 0 is LinkCardSource and index 24 is Subtype.
  /// </summary>
  internal class ACardFormatter : Ceras.Formatters.IFormatter<ElveNo.ACard>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
  {
    /// <summary>
    /// Null until SetMapping passes a list. While it is null, Deserialize expects the buffer to
    /// hold exactly the member sequence that Serialize writes. The list is stored by reference, so
    /// later changes made to it by its owner affect the next Deserialize.
    /// </summary>
    List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;

    /// <summary>
    /// These formatter fields are only read in this class. Each must hold a formatter before the
    /// first Serialize, Deserialize or Skip call, because a null one throws NullReferenceException
    /// when it is reached. This one handles the same type as the class itself and is used for
    /// LinkCardSource.
    /// </summary>
    Ceras.Formatters.IFormatter<ElveNo.ACard> _aCardFormatter;
    Ceras.Formatters.IFormatter<ElveNo.ATagDict> _aTagDictFormatter;
    Ceras.Formatters.IFormatter<ElveNo.CardEffectExecutionType> _cardEffectExecutionTypeFormatter;
    /// <summary>
    /// One formatter instance serves every bool member. Each call produces or consumes exactly one
    /// value and moves offset past it, so the number of calls must match between writing and
    /// reading.
    /// </summary>
    Ceras.Formatters.IFormatter<bool> _boolFormatter;
    Ceras.Formatters.IFormatter<List<ElveNo.ACardChoice>> _list_ACardChoiceFormatter;
    Ceras.Formatters.IFormatter<List<ElveNo.ACardRequirement>> _list_ACardRequirementFormatter;
    Ceras.Formatters.IFormatter<List<string>> _list_stringFormatter;
    Ceras.Formatters.IFormatter<int> _intFormatter;
    Ceras.Formatters.IFormatter<string> _stringFormatter;

    /// <summary>
    /// Appends each member in turn. Buffer is passed by ref so a member formatter can replace it
    /// with a larger array, and offset ends just after Subtype. This order is the wire layout:
    /// reordering, inserting or removing a line must be matched at the same spot in the no-map
    /// branch of Deserialize, and it also shifts the case numbers in the mapped branch.
    /// </summary>
    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ACard value)
    {
      // LinkCardSource is itself an ACard, so it is handed to the ACard formatter before any of
      // this card's own data is written.
      _aCardFormatter.Serialize(ref buffer, ref offset, value.LinkCardSource);
      _aTagDictFormatter.Serialize(ref buffer, ref offset, value.CardTags);
      _cardEffectExecutionTypeFormatter.Serialize(ref buffer, ref offset, value.ExecutionType);
      _boolFormatter.Serialize(ref buffer, ref offset, value.AllowDuplicates);
      _boolFormatter.Serialize(ref buffer, ref offset, value.AutoExecute);
      _boolFormatter.Serialize(ref buffer, ref offset, value.BurnAfterReading);
      _boolFormatter.Serialize(ref buffer, ref offset, value.PlayLimitTrackerPerPlayer);
      _boolFormatter.Serialize(ref buffer, ref offset, value.RefreshUseCountEachTurn);
      _boolFormatter.Serialize(ref buffer, ref offset, value.UseActionPoint);
      _list_ACardChoiceFormatter.Serialize(ref buffer, ref offset, value.Choices);
      _list_ACardRequirementFormatter.Serialize(ref buffer, ref offset, value.Prereqs);
      _list_stringFormatter.Serialize(ref buffer, ref offset, value.LinkedCards);
      _intFormatter.Serialize(ref buffer, ref offset, value.Count);
      _intFormatter.Serialize(ref buffer, ref offset, value.Duration);
      _intFormatter.Serialize(ref buffer, ref offset, value.InstanceID);
      _intFormatter.Serialize(ref buffer, ref offset, value.Layer);
      _intFormatter.Serialize(ref buffer, ref offset, value.PlayLimit);
      _intFormatter.Serialize(ref buffer, ref offset, value.RefreshUseCountValue);
      _intFormatter.Serialize(ref buffer, ref offset, value.UseCount);
      _stringFormatter.Serialize(ref buffer, ref offset, value.CardSpriteName);
      _stringFormatter.Serialize(ref buffer, ref offset, value.FrameSpriteName);
      _stringFormatter.Serialize(ref buffer, ref offset, value.ID);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Import);
      _stringFormatter.Serialize(ref buffer, ref offset, value.PlayLimitTracker);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Subtype);
    }

    /// <summary>
    /// Fills the members of an existing value in place. Each member is passed by ref so its
    /// formatter can assign or replace it, and members the data does not cover keep whatever they
    /// held before the call.
    /// </summary>
    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ACard value)
    {
      // With no map, the buffer must match the current Serialize layout member for member. Any
      // mismatch misaligns offset for every later read in this object and beyond it.
      if (_versioningMap is null)
      {
        _aCardFormatter.Deserialize(buffer, ref offset, ref value.LinkCardSource);
        _aTagDictFormatter.Deserialize(buffer, ref offset, ref value.CardTags);
        _cardEffectExecutionTypeFormatter.Deserialize(buffer, ref offset, ref value.ExecutionType);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.AllowDuplicates);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.AutoExecute);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.BurnAfterReading);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.PlayLimitTrackerPerPlayer);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.RefreshUseCountEachTurn);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.UseActionPoint);
        _list_ACardChoiceFormatter.Deserialize(buffer, ref offset, ref value.Choices);
        _list_ACardRequirementFormatter.Deserialize(buffer, ref offset, ref value.Prereqs);
        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.LinkedCards);
        _intFormatter.Deserialize(buffer, ref offset, ref value.Count);
        _intFormatter.Deserialize(buffer, ref offset, ref value.Duration);
        _intFormatter.Deserialize(buffer, ref offset, ref value.InstanceID);
        _intFormatter.Deserialize(buffer, ref offset, ref value.Layer);
        _intFormatter.Deserialize(buffer, ref offset, ref value.PlayLimit);
        _intFormatter.Deserialize(buffer, ref offset, ref value.RefreshUseCountValue);
        _intFormatter.Deserialize(buffer, ref offset, ref value.UseCount);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.CardSpriteName);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.FrameSpriteName);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Import);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.PlayLimitTracker);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Subtype);
        // Without this return, the loop below would dereference the null map.
        return;
      }
      // Each entry describes one value in the order it appears in the buffer, so entries are
      // handled front to back. Example: entries with RuntimeIndex 21, -1 and 12 read ID, skip one
      // value, then read Count, leaving the other 23 members unchanged. An empty list reads
      // nothing and leaves offset where it was, and a repeated index reads twice with the second
      // value winning.
      for (int i = 0; i < _versioningMap.Count; i++)
      {
        var map = _versioningMap[i];
        switch (map.RuntimeIndex)
        {
        case -1: // -1: We gave the member a name in the old version, but we don't have it in the current version, so we just need to skip over the values...
          // The skipped value only moves offset forward; nothing from it is stored in value.
          map.SkipFormatter.Skip(buffer, ref offset);
          break;
        case 0:
          {
            _aCardFormatter.Deserialize(buffer, ref offset, ref value.LinkCardSource);
            break;
          }
        case 1:
          {
            _aTagDictFormatter.Deserialize(buffer, ref offset, ref value.CardTags);
            break;
          }
        case 2:
          {
            _cardEffectExecutionTypeFormatter.Deserialize(buffer, ref offset, ref value.ExecutionType);
            break;
          }
        case 3:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.AllowDuplicates);
            break;
          }
        case 4:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.AutoExecute);
            break;
          }
        case 5:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.BurnAfterReading);
            break;
          }
        case 6:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.PlayLimitTrackerPerPlayer);
            break;
          }
        case 7:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.RefreshUseCountEachTurn);
            break;
          }
        case 8:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.UseActionPoint);
            break;
          }
        case 9:
          {
            _list_ACardChoiceFormatter.Deserialize(buffer, ref offset, ref value.Choices);
            break;
          }
        case 10:
          {
            _list_ACardRequirementFormatter.Deserialize(buffer, ref offset, ref value.Prereqs);
            break;
          }
        case 11:
          {
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.LinkedCards);
            break;
          }
        case 12:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.Count);
            break;
          }
        case 13:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.Duration);
            break;
          }
        case 14:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.InstanceID);
            break;
          }
        case 15:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.Layer);
            break;
          }
        case 16:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.PlayLimit);
            break;
          }
        case 17:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.RefreshUseCountValue);
            break;
          }
        case 18:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.UseCount);
            break;
          }
        case 19:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.CardSpriteName);
            break;
          }
        case 20:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.FrameSpriteName);
            break;
          }
        case 21:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
            break;
          }
        case 22:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Import);
            break;
          }
        case 23:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.PlayLimitTracker);
            break;
          }
        case 24:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Subtype);
            break;
          }
        // Any index above 24 or below -1 stops reading with CerasException. Members already read
        // from earlier entries stay assigned on value.
        default: throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.ACard");
        }
      }
    }

    /// <summary>
    /// Steps offset past one serialized card by deserializing into an instance from
    /// RuntimeHelpers.GetUninitializedObject. That call runs no constructor, so every member starts
    /// at its default (null, 0 or false), and the result is thrown away. Skip follows the same map
    /// as Deserialize, so the map must describe the data being skipped.
    /// </summary>
    public void Skip(byte[] buffer, ref int offset)
    {
      ElveNo.ACard value = (ElveNo.ACard)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ACard));
      Deserialize(buffer, ref offset, ref value);
    }

    /// <summary>
    /// Switches Deserialize between the fixed layout (null) and the mapped loop. Serialize ignores
    /// the map and always writes the current layout.
    /// </summary>
    public void SetMapping(List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      _versioningMap = mapping;
    }
  }

  /// <summary>
  /// Same scheme as ACardFormatter, but with a single member, Tags, at index 0.
  /// </summary>
  internal class ATagDictFormatter : Ceras.Formatters.IFormatter<ElveNo.ATagDict>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
  {
    List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;

    Ceras.Formatters.IFormatter<List<string>> _list_stringFormatter;

    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ATagDict value)
    {
      _list_stringFormatter.Serialize(ref buffer, ref offset, value.Tags);
    }

    /// <summary>
    /// With a map, only 0 and -1 are valid indices. A map that lists index 0 twice reads two string
    /// lists and keeps the second one in Tags.
    /// </summary>
    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ATagDict value)
    {
      if (_versioningMap is null)
      {
        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Tags);
        return;
      }
      for (int i = 0; i < _versioningMap.Count; i++)
      {
        var map = _versioningMap[i];
        switch (map.RuntimeIndex)
        {
        case -1: // -1: We gave the member a name in the old version, but we don't have it in the current version, so we just need to skip over the values...
          map.SkipFormatter.Skip(buffer, ref offset);
          break;
        case 0:
          {
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Tags);
            break;
          }
        default: throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.ATagDict");
        }
      }
    }

    /// <summary>
    /// A throwaway ATagDict absorbs the skipped Tags list so offset ends after it.
    /// </summary>
    public void Skip(byte[] buffer, ref int offset)
    {
      ElveNo.ATagDict value = (ElveNo.ATagDict)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ATagDict));
      Deserialize(buffer, ref offset, ref value);
    }

    public void SetMapping(List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      _versioningMap = mapping;
    }
  }

  /// <summary>
  /// Handles the top-level snapshot: three list members first, then MapSizeX, MapSizeY and Version,
  /// then GameID, numbered 0 to 6 in that order.
  /// </summary>
  internal class AGameSnapshotFormatter : Ceras.Formatters.IFormatter<ElveNo.AGameSnapshot>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
  {
    List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;

    Ceras.Formatters.IFormatter<List<ElveNo.AGameSnapshot_BasePlayerInfo>> _list_AGameSnapshot_BasePlayerInfoFormatter;
    Ceras.Formatters.IFormatter<List<ElveNo.AGameSnapshot_TurnSnapshot>> _list_AGameSnapshot_TurnSnapshotFormatter;
    /// <summary>
    /// A list of lists: each inner list is a separate sequence of debug nodes, and this single
    /// formatter handles both levels.
    /// </summary>
    Ceras.Formatters.IFormatter<List<List<ElveNo.AHierarchicalDebugDataNode>>> _list_List_AHierarchicalDebugDataNodeFormatter;
    Ceras.Formatters.IFormatter<int> _intFormatter;
    Ceras.Formatters.IFormatter<string> _stringFormatter;

    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AGameSnapshot value)
    {
      _list_AGameSnapshot_BasePlayerInfoFormatter.Serialize(ref buffer, ref offset, value.BasePlayerInfos);
      _list_AGameSnapshot_TurnSnapshotFormatter.Serialize(ref buffer, ref offset, value.TurnSnapshots);
      _list_List_AHierarchicalDebugDataNodeFormatter.Serialize(ref buffer, ref offset, value.EnhancedPlayerLogs);
      _intFormatter.Serialize(ref buffer, ref offset, value.MapSizeX);
      _intFormatter.Serialize(ref buffer, ref offset, value.MapSizeY);
      // Version is an ordinary int member here. It plays no part in choosing between the mapped
      // and unmapped paths, which depends only on _versioningMap.
      _intFormatter.Serialize(ref buffer, ref offset, value.Version);
      _stringFormatter.Serialize(ref buffer, ref offset, value.GameID);
    }

    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AGameSnapshot value)
    {
      // Example of misalignment: if data lacked EnhancedPlayerLogs, this branch would hand the
      // bytes written for MapSizeX to the list-of-lists formatter, and every later member would be
      // read from the wrong position.
      if (_versioningMap is null)
      {
        _list_AGameSnapshot_BasePlayerInfoFormatter.Deserialize(buffer, ref offset, ref value.BasePlayerInfos);
        _list_AGameSnapshot_TurnSnapshotFormatter.Deserialize(buffer, ref offset, ref value.TurnSnapshots);
        _list_List_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.EnhancedPlayerLogs);
        _intFormatter.Deserialize(buffer, ref offset, ref value.MapSizeX);
        _intFormatter.Deserialize(buffer, ref offset, ref value.MapSizeY);
        _intFormatter.Deserialize(buffer, ref offset, ref value.Version);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.GameID);
        return;
      }
      for (int i = 0; i < _versioningMap.Count; i++)
      {
        var map = _versioningMap[i];
        switch (map.RuntimeIndex)
        {
        case -1: // -1: We gave the member a name in the old version, but we don't have it in the current version, so we just need to skip over the values...
          map.SkipFormatter.Skip(buffer, ref offset);
          break;
        case 0:
          {
            _list_AGameSnapshot_BasePlayerInfoFormatter.Deserialize(buffer, ref offset, ref value.BasePlayerInfos);
            break;
          }
        case 1:
          {
            _list_AGameSnapshot_TurnSnapshotFormatter.Deserialize(buffer, ref offset, ref value.TurnSnapshots);
            break;
          }
        case 2:
          {
            _list_List_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.EnhancedPlayerLogs);
            break;
          }
        case 3:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.MapSizeX);
            break;
          }
        case 4:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.MapSizeY);
            break;
          }
        case 5:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.Version);
            break;
          }
        case 6:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.GameID);
            break;
          }
        default: throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.AGameSnapshot");
        }
      }
    }

    /// <summary>
    /// BasePlayerInfos, TurnSnapshots and EnhancedPlayerLogs start as null on the uninitialized
    /// instance, so their formatters receive null as the starting value during a skip.
    /// </summary>
    public void Skip(byte[] buffer, ref int offset)
    {
      ElveNo.AGameSnapshot value = (ElveNo.AGameSnapshot)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AGameSnapshot));
      Deserialize(buffer, ref offset, ref value);
    }

    public void SetMapping(List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      _versioningMap = mapping;
    }
  }


  /// <summary>
  /// Handles one message node of the debug tree. Children is written before Message, so the bytes
  /// for Message follow whatever the list formatter emits for the subtree.
  /// </summary>
  internal class AHierarchicalDebugDataNode_MessageFormatter : Ceras.Formatters.IFormatter<ElveNo.AHierarchicalDebugDataNode_Message>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
  {
    List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;

    /// <summary>
    /// Elements are typed as AHierarchicalDebugDataNode rather than the message type this class
    /// handles, so the list formatter decides how each child is written.
    /// </summary>
    Ceras.Formatters.IFormatter<List<ElveNo.AHierarchicalDebugDataNode>> _list_AHierarchicalDebugDataNodeFormatter;
    Ceras.Formatters.IFormatter<string> _stringFormatter;

    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AHierarchicalDebugDataNode_Message value)
    {
      _list_AHierarchicalDebugDataNodeFormatter.Serialize(ref buffer, ref offset, value.Children);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Message);
    }

    /// <summary>
    /// With a map, case 0 is Children and case 1 is Message. A map holding only index 1 sets
    /// Message and leaves Children as it was.
    /// </summary>
    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AHierarchicalDebugDataNode_Message value)
    {
      if (_versioningMap is null)
      {
        _list_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Children);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Message);
        return;
      }
      for (int i = 0; i < _versioningMap.Count; i++)
      {
        var map = _versioningMap[i];
        switch (map.RuntimeIndex)
        {
        case -1: // -1: We gave the member a name in the old version, but we don't have it in the current version, so we just need to skip over the values...
          map.SkipFormatter.Skip(buffer, ref offset);
          break;
        case 0:
          {
            _list_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Children);
            break;
          }
        case 1:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Message);
            break;
          }
        default: throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.AHierarchicalDebugDataNode_Message");
        }
      }
    }

    public void Skip(byte[] buffer, ref int offset)
    {
      ElveNo.AHierarchicalDebugDataNode_Message value = (ElveNo.AHierarchicalDebugDataNode_Message)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AHierarchicalDebugDataNode_Message));
      Deserialize(buffer, ref offset, ref value);
    }

    public void SetMapping(List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      _versioningMap = mapping;
    }
  }

  /// <summary>
  /// Handles one turn: per-player info keyed by int, the turn's global events, four int counters
  /// and the Age text, numbered 0 to 6 in write order.
  /// </summary>
  internal class AGameSnapshot_TurnSnapshotFormatter : Ceras.Formatters.IFormatter<ElveNo.AGameSnapshot_TurnSnapshot>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
  {
    List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;

    /// <summary>
    /// Dictionary of AGameSnapshot_PerTurnPlayerInfo keyed by int. How the keys and values are
    /// encoded is left entirely to this formatter.
    /// </summary>
    Ceras.Formatters.IFormatter<ElveNo.AGameSnapshot_SerializableDictionary<int, ElveNo.AGameSnapshot_PerTurnPlayerInfo>> _aGameSnapshot_SerializableDictionary_int_AGameSnapshot_PerTurnPlayerInfoFormatter;
    Ceras.Formatters.IFormatter<List<ElveNo.AGameSnapshot_Event>> _list_AGameSnapshot_EventFormatter;
    Ceras.Formatters.IFormatter<int> _intFormatter;
    Ceras.Formatters.IFormatter<string> _stringFormatter;

    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AGameSnapshot_TurnSnapshot value)
    {
      _aGameSnapshot_SerializableDictionary_int_AGameSnapshot_PerTurnPlayerInfoFormatter.Serialize(ref buffer, ref offset, value.PlayerInfos);
      _list_AGameSnapshot_EventFormatter.Serialize(ref buffer, ref offset, value.GlobalEvents);
      _intFormatter.Serialize(ref buffer, ref offset, value.AgeNumber);
      _intFormatter.Serialize(ref buffer, ref offset, value.BarbCamps);
      _intFormatter.Serialize(ref buffer, ref offset, value.MinorNations);
      _intFormatter.Serialize(ref buffer, ref offset, value.TurnNumber);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Age);
    }

    /// <summary>
    /// Example: a map with RuntimeIndex 5 and then 2 reads TurnNumber before AgeNumber, because map
    /// order follows the buffer, not the case numbering.
    /// </summary>
    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AGameSnapshot_TurnSnapshot value)
    {
      if (_versioningMap is null)
      {
        _aGameSnapshot_SerializableDictionary_int_AGameSnapshot_PerTurnPlayerInfoFormatter.Deserialize(buffer, ref offset, ref value.PlayerInfos);
        _list_AGameSnapshot_EventFormatter.Deserialize(buffer, ref offset, ref value.GlobalEvents);
        _intFormatter.Deserialize(buffer, ref offset, ref value.AgeNumber);
        _intFormatter.Deserialize(buffer, ref offset, ref value.BarbCamps);
        _intFormatter.Deserialize(buffer, ref offset, ref value.MinorNations);
        _intFormatter.Deserialize(buffer, ref offset, ref value.TurnNumber);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Age);
        return;
      }
      for (int i = 0; i < _versioningMap.Count; i++)
      {
        var map = _versioningMap[i];
        switch (map.RuntimeIndex)
        {
        case -1: // -1: We gave the member a name in the old version, but we don't have it in the current version, so we just need to skip over the values...
          map.SkipFormatter.Skip(buffer, ref offset);
          break;
        case 0:
          {
            _aGameSnapshot_SerializableDictionary_int_AGameSnapshot_PerTurnPlayerInfoFormatter.Deserialize(buffer, ref offset, ref value.PlayerInfos);
            break;
          }
        case 1:
          {
            _list_AGameSnapshot_EventFormatter.Deserialize(buffer, ref offset, ref value.GlobalEvents);
            break;
          }
        case 2:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.AgeNumber);
            break;
          }
        case 3:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.BarbCamps);
            break;
          }
        case 4:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.MinorNations);
            break;
          }
        case 5:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.TurnNumber);
            break;
          }
        case 6:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Age);
            break;
          }
        default: throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.AGameSnapshot_TurnSnapshot");
        }
      }
    }

    /// <summary>
    /// Uses the current map like Deserialize, so an old-layout turn can be skipped as long as the
    /// map matches it.
    /// </summary>
    public void Skip(byte[] buffer, ref int offset)
    {
      ElveNo.AGameSnapshot_TurnSnapshot value = (ElveNo.AGameSnapshot_TurnSnapshot)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AGameSnapshot_TurnSnapshot));
      Deserialize(buffer, ref offset, ref value);
    }

    public void SetMapping(List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      _versioningMap = mapping;
    }
  }

  /// <summary>
  /// Two strings: Data at index 0 and EventType at index 1.
  /// </summary>
  internal class AGameSnapshot_EventFormatter : Ceras.Formatters.IFormatter<ElveNo.AGameSnapshot_Event>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
  {
    List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;

    Ceras.Formatters.IFormatter<string> _stringFormatter;

    /// <summary>
    /// Data is written before EventType, so a reader must consume Data even when it only needs the
    /// event type.
    /// </summary>
    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AGameSnapshot_Event value)
    {
      _stringFormatter.Serialize(ref buffer, ref offset, value.Data);
      _stringFormatter.Serialize(ref buffer, ref offset, value.EventType);
    }

    /// <summary>
    /// A -1 entry skips one value through that entry's own SkipFormatter, which can be for any
    /// type, not just string.
    /// </summary>
    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AGameSnapshot_Event value)
    {
      if (_versioningMap is null)
      {
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Data);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.EventType);
        return;
      }
      for (int i = 0; i < _versioningMap.Count; i++)
      {
        var map = _versioningMap[i];
        switch (map.RuntimeIndex)
        {
        case -1: // -1: We gave the member a name in the old version, but we don't have it in the current version, so we just need to skip over the values...
          map.SkipFormatter.Skip(buffer, ref offset);
          break;
        case 0:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Data);
            break;
          }
        case 1:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.EventType);
            break;
          }
        default: throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.AGameSnapshot_Event");
        }
      }
    }

    /// <summary>
    /// Offset ends after both strings; the throwaway event is discarded.
    /// </summary>
    public void Skip(byte[] buffer, ref int offset)
    {
      ElveNo.AGameSnapshot_Event value = (ElveNo.AGameSnapshot_Event)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AGameSnapshot_Event));
      Deserialize(buffer, ref offset, ref value);
    }

    /// <summary>
    /// Passing null returns Deserialize to the fixed Data-then-EventType order.
    /// </summary>
    public void SetMapping(List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      _versioningMap = mapping;
    }
  }

}
