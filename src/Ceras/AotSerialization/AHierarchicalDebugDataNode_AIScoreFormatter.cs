/*
 * Writes ElveNo.AHierarchicalDebugDataNode_AIScore as Children, Score and Message. It reads them
 * back in that order unless SetMapping has supplied a versioning map; then the map decides the
 * read order and which stored members are skipped. The layout matches the AIScoreAtCoord formatter
 * without the leading Coord.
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

  class AHierarchicalDebugDataNode_AIScoreFormatter : Ceras.Formatters.IFormatter<ElveNo.AHierarchicalDebugDataNode_AIScore>, IGeneratedFormatter
  {
    /// <summary>
    /// Null until SetMapping is given a list; while null, Deserialize assumes exactly the order
    /// Serialize writes.
    /// </summary>
    System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
    Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.AHierarchicalDebugDataNode>> _list_AHierarchicalDebugDataNodeFormatter = default(Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.AHierarchicalDebugDataNode>>);
    Ceras.Formatters.IFormatter<float> _floatFormatter = default(Ceras.Formatters.IFormatter<float>);
    Ceras.Formatters.IFormatter<string> _stringFormatter = default(Ceras.Formatters.IFormatter<string>);

    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AHierarchicalDebugDataNode_AIScore value)
    {
      // Deserialize's fast path and map indexes 0, 1 and 2 depend on this order.
      _list_AHierarchicalDebugDataNodeFormatter.Serialize(ref buffer, ref offset, value.Children);
      _floatFormatter.Serialize(ref buffer, ref offset, value.Score);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Message);
    }

    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AHierarchicalDebugDataNode_AIScore value)
    {
      // No mapping? Sweet! Let's go the fast route!
      if(_versioningMap is null)
      {
        _list_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Children);
        _floatFormatter.Deserialize(buffer, ref offset, ref value.Score);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Message);
        return;
      }


      // RuntimeIndex 0, 1 and 2 select Children, Score and Message. A map of 1, 0 reads Score
      // before Children because that is their order in the stored data, and Message is then left
      // as it was.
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
            _list_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Children);
            break;
          }
          case 1:
          {
            _floatFormatter.Deserialize(buffer, ref offset, ref value.Score);
            break;
          }
          case 2:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Message);
            break;
          }

          default:
          // Any other index throws after earlier entries have already been applied.
          throw new CerasException($"Unknown field mapping ID {memberInfo.RuntimeIndex} for type ElveNo.AHierarchicalDebugDataNode_AIScore");
        }
      }
    }

    public void Skip(byte[] buffer, ref int offset)
    {
      // Uninitialized instance used only as a target, so Deserialize moves offset past one value.
      ElveNo.AHierarchicalDebugDataNode_AIScore value = (ElveNo.AHierarchicalDebugDataNode_AIScore)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AHierarchicalDebugDataNode_AIScore));
      Deserialize(buffer, ref offset, ref value);
    }

    public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      _versioningMap = mapping;
    }
  }
}
