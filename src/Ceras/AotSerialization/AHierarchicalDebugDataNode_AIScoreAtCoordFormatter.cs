/*
 * Writes ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord as Coord, Children, Score and Message in
 * that order, each through the formatter held for its type. It reads the value back either in that
 * order or, after SetMapping, in the order a versioning map lists. Children goes through a
 * formatter for List<AHierarchicalDebugDataNode>, so the nested nodes are read and written by that
 * formatter, not here. Skip fills an instance made without a constructor and keeps only the moved
 * offset.
 */
using Ceras;
using Ceras.Formatters;
using Ceras.Helpers;
using Ceras.Resolvers;
using Ceras.Exceptions;
using System.Runtime.CompilerServices;

namespace Ceras.AotSerialization
{
  #pragma warning disable // Disable all warnings

  class AHierarchicalDebugDataNode_AIScoreAtCoordFormatter : Ceras.Formatters.IFormatter<ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord>, IGeneratedFormatter
  {
    /// <summary>
    /// Null means the stored data is in exactly the order Serialize writes. Otherwise entry
    /// RuntimeIndex values 0 to 3 pick Coord, Children, Score or Message, and -1 marks stored data
    /// to skip.
    /// </summary>
    System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
    Ceras.Formatters.IFormatter<ElveNo.ATileCoord> _aTileCoordFormatter = default(Ceras.Formatters.IFormatter<ElveNo.ATileCoord>);
    Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.AHierarchicalDebugDataNode>> _list_AHierarchicalDebugDataNodeFormatter = default(Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.AHierarchicalDebugDataNode>>);
    Ceras.Formatters.IFormatter<float> _floatFormatter = default(Ceras.Formatters.IFormatter<float>);
    Ceras.Formatters.IFormatter<string> _stringFormatter = default(Ceras.Formatters.IFormatter<string>);

    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord value)
    {
      _aTileCoordFormatter.Serialize(ref buffer, ref offset, value.Coord);
      _list_AHierarchicalDebugDataNodeFormatter.Serialize(ref buffer, ref offset, value.Children);
      _floatFormatter.Serialize(ref buffer, ref offset, value.Score);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Message);
    }

    /// <summary>
    /// Fills value in place. With a map, members the map leaves out keep their values from before
    /// the call.
    /// </summary>
    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord value)
    {
      // No mapping? Sweet! Let's go the fast route!
      if(_versioningMap is null)
      {
        _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.Coord);
        _list_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Children);
        _floatFormatter.Deserialize(buffer, ref offset, ref value.Score);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Message);
        return;
      }


      // Entry i describes the i-th stored member. RuntimeIndex values 2, -1, 3 read Score, skip
      // one member, then read Message, leaving Coord and Children untouched.
      for(int i=0;i<_versioningMap.Count;i++)
      {
        var memberInfo = _versioningMap[i];
        switch(memberInfo.RuntimeIndex)
        {
          // Needs to be skipped?
          case -1:
          memberInfo.SkipFormatter.Skip(buffer, ref offset);
          break;
          case 0:
          {
            _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.Coord);
            break;
          }
          case 1:
          {
            _list_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Children);
            break;
          }
          case 2:
          {
            _floatFormatter.Deserialize(buffer, ref offset, ref value.Score);
            break;
          }
          case 3:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Message);
            break;
          }

          default:
          // Indexes outside -1 to 3 throw; entries before the bad one have already been applied.
          throw new CerasException($"Unknown field mapping ID {memberInfo.RuntimeIndex} for type ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord");
        }
      }
    }

    public void Skip(byte[] buffer, ref int offset)
    {
      // Instance built without a constructor, used only so Deserialize has fields to write into;
      // it is dropped afterwards.
      ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord value = (ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AHierarchicalDebugDataNode_AIScoreAtCoord));
      Deserialize(buffer, ref offset, ref value);
    }

    public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      _versioningMap = mapping;
    }
  }
}
