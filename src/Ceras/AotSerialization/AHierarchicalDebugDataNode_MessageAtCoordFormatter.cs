/*
 * Writes ElveNo.AHierarchicalDebugDataNode_MessageAtCoord as Coord, Children and Message. It reads
 * the value back in that same order or, after SetMapping, in the order a versioning map gives.
 * Members the map marks -1 are stepped over with that entry's own SkipFormatter. Skip reuses
 * Deserialize on a default instance so a whole value can be passed over.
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

  class AHierarchicalDebugDataNode_MessageAtCoordFormatter : Ceras.Formatters.IFormatter<ElveNo.AHierarchicalDebugDataNode_MessageAtCoord>, IGeneratedFormatter
  {
    System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
    Ceras.Formatters.IFormatter<ElveNo.ATileCoord> _aTileCoordFormatter = default(Ceras.Formatters.IFormatter<ElveNo.ATileCoord>);
    Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.AHierarchicalDebugDataNode>> _list_AHierarchicalDebugDataNodeFormatter = default(Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.AHierarchicalDebugDataNode>>);
    Ceras.Formatters.IFormatter<string> _stringFormatter = default(Ceras.Formatters.IFormatter<string>);

    /// <summary>
    /// Deserialize's fast path and map indexes 0, 1 and 2 rely on this order.
    /// </summary>
    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AHierarchicalDebugDataNode_MessageAtCoord value)
    {
      _aTileCoordFormatter.Serialize(ref buffer, ref offset, value.Coord);
      _list_AHierarchicalDebugDataNodeFormatter.Serialize(ref buffer, ref offset, value.Children);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Message);
    }

    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AHierarchicalDebugDataNode_MessageAtCoord value)
    {
      // No mapping? Sweet! Let's go the fast route!
      if(_versioningMap is null)
      {
        _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.Coord);
        _list_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Children);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Message);
        return;
      }


      // A map of 2, 0 reads Message then Coord and never touches Children; an empty map consumes
      // nothing.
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
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Message);
            break;
          }

          default:
          // Any index outside -1 to 2 throws after earlier entries have already been applied.
          throw new CerasException($"Unknown field mapping ID {memberInfo.RuntimeIndex} for type ElveNo.AHierarchicalDebugDataNode_MessageAtCoord");
        }
      }
    }

    public void Skip(byte[] buffer, ref int offset)
    {
      ElveNo.AHierarchicalDebugDataNode_MessageAtCoord value = default;
      Deserialize(buffer, ref offset, ref value);
    }

    public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      // Keeps the list itself, not a copy; null restores the fixed-order path.
      _versioningMap = mapping;
    }
  }
}
