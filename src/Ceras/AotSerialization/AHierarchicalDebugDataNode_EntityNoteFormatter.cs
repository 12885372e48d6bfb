/*
 * Writes ElveNo.AHierarchicalDebugDataNode_EntityNote as nine members through five formatters:
 * EntityCoord, Children, EntityID, PlayerID, the floats HealthFrac, HealthyPower and UnitPower,
 * then EntityType and Message. Deserialize reads the same nine back in that order when no
 * versioning map is set. Otherwise it follows the map set by SetMapping, filling members by
 * RuntimeIndex 0 to 8 and skipping entries marked -1. Skip runs Deserialize on a default instance
 * only to advance the offset.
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

  class AHierarchicalDebugDataNode_EntityNoteFormatter : Ceras.Formatters.IFormatter<ElveNo.AHierarchicalDebugDataNode_EntityNote>, IGeneratedFormatter
  {
    System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
    Ceras.Formatters.IFormatter<ElveNo.ATileCoord> _aTileCoordFormatter = default(Ceras.Formatters.IFormatter<ElveNo.ATileCoord>);
    Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.AHierarchicalDebugDataNode>> _list_AHierarchicalDebugDataNodeFormatter = default(Ceras.Formatters.IFormatter<System.Collections.Generic.List<ElveNo.AHierarchicalDebugDataNode>>);
    /// <summary>
    /// Serves both EntityID and PlayerID. If those two calls swap places in one path but not the
    /// other, the two ids are silently exchanged rather than raising an error.
    /// </summary>
    Ceras.Formatters.IFormatter<int> _intFormatter = default(Ceras.Formatters.IFormatter<int>);
    /// <summary>
    /// One float formatter likewise handles all three float members, so a misordering swaps their
    /// values without failing.
    /// </summary>
    Ceras.Formatters.IFormatter<float> _floatFormatter = default(Ceras.Formatters.IFormatter<float>);
    Ceras.Formatters.IFormatter<string> _stringFormatter = default(Ceras.Formatters.IFormatter<string>);

    /// <summary>
    /// Offset advances past each member in turn; the ref buffer lets a member formatter replace the
    /// array.
    /// </summary>
    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AHierarchicalDebugDataNode_EntityNote value)
    {
      _aTileCoordFormatter.Serialize(ref buffer, ref offset, value.EntityCoord);
      _list_AHierarchicalDebugDataNodeFormatter.Serialize(ref buffer, ref offset, value.Children);
      _intFormatter.Serialize(ref buffer, ref offset, value.EntityID);
      _intFormatter.Serialize(ref buffer, ref offset, value.PlayerID);
      _floatFormatter.Serialize(ref buffer, ref offset, value.HealthFrac);
      _floatFormatter.Serialize(ref buffer, ref offset, value.HealthyPower);
      _floatFormatter.Serialize(ref buffer, ref offset, value.UnitPower);
      _stringFormatter.Serialize(ref buffer, ref offset, value.EntityType);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Message);
    }

    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AHierarchicalDebugDataNode_EntityNote value)
    {
      // No mapping? Sweet! Let's go the fast route!
      if(_versioningMap is null)
      {
        // Must match Serialize member for member, or every later read lands on the wrong bytes.
        _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.EntityCoord);
        _list_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Children);
        _intFormatter.Deserialize(buffer, ref offset, ref value.EntityID);
        _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerID);
        _floatFormatter.Deserialize(buffer, ref offset, ref value.HealthFrac);
        _floatFormatter.Deserialize(buffer, ref offset, ref value.HealthyPower);
        _floatFormatter.Deserialize(buffer, ref offset, ref value.UnitPower);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.EntityType);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Message);
        return;
      }


      // With RuntimeIndex values 3, 2, -1 the loop reads PlayerID, then EntityID, then skips one
      // stored member; the other members keep their prior values. An empty map consumes no bytes.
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
            _aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.EntityCoord);
            break;
          }
          case 1:
          {
            _list_AHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Children);
            break;
          }
          case 2:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.EntityID);
            break;
          }
          case 3:
          {
            _intFormatter.Deserialize(buffer, ref offset, ref value.PlayerID);
            break;
          }
          case 4:
          {
            _floatFormatter.Deserialize(buffer, ref offset, ref value.HealthFrac);
            break;
          }
          case 5:
          {
            _floatFormatter.Deserialize(buffer, ref offset, ref value.HealthyPower);
            break;
          }
          case 6:
          {
            _floatFormatter.Deserialize(buffer, ref offset, ref value.UnitPower);
            break;
          }
          case 7:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.EntityType);
            break;
          }
          case 8:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Message);
            break;
          }

          default:
          // Indexes outside -1 to 8 throw, and members already filled by earlier entries stay
          // written.
          throw new CerasException($"Unknown field mapping ID {memberInfo.RuntimeIndex} for type ElveNo.AHierarchicalDebugDataNode_EntityNote");
        }
      }
    }

    public void Skip(byte[] buffer, ref int offset)
    {
      // Value starts as default(ElveNo.AHierarchicalDebugDataNode_EntityNote) and is thrown away
      // after Deserialize; only the new offset is kept.
      ElveNo.AHierarchicalDebugDataNode_EntityNote value = default;
      Deserialize(buffer, ref offset, ref value);
    }

    public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      _versioningMap = mapping;
    }
  }
}
