/*
 * Writes ElveNo.AFilterEntry as its Filter followed by its FilterParam string. It reads the value
 * back either in that fixed order or, once SetMapping supplies a map, in the order the map lists,
 * stepping over members marked -1. Skip runs Deserialize into a default instance only to advance
 * the offset.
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

  class AFilterEntryFormatter : Ceras.Formatters.IFormatter<ElveNo.AFilterEntry>, IGeneratedFormatter
  {
    System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
    Ceras.Formatters.IFormatter<ElveNo.CardEffectFilter> _cardEffectFilterFormatter = default(Ceras.Formatters.IFormatter<ElveNo.CardEffectFilter>);
    Ceras.Formatters.IFormatter<string> _stringFormatter = default(Ceras.Formatters.IFormatter<string>);

    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AFilterEntry value)
    {
      // Deserialize's fast path and map indexes 0 and 1 both rely on Filter coming before
      // FilterParam.
      _cardEffectFilterFormatter.Serialize(ref buffer, ref offset, value.Filter);
      _stringFormatter.Serialize(ref buffer, ref offset, value.FilterParam);
    }

    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AFilterEntry value)
    {
      // No mapping? Sweet! Let's go the fast route!
      if(_versioningMap is null)
      {
        _cardEffectFilterFormatter.Deserialize(buffer, ref offset, ref value.Filter);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.FilterParam);
        return;
      }


      // For RuntimeIndex values 1, 0 the stored data holds FilterParam first, then Filter. An
      // empty map reads no bytes.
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
            _cardEffectFilterFormatter.Deserialize(buffer, ref offset, ref value.Filter);
            break;
          }
          case 1:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.FilterParam);
            break;
          }

          default:
          // Any index other than -1, 0 or 1 aborts the read after earlier entries have already
          // been applied.
          throw new CerasException($"Unknown field mapping ID {memberInfo.RuntimeIndex} for type ElveNo.AFilterEntry");
        }
      }
    }

    public void Skip(byte[] buffer, ref int offset)
    {
      ElveNo.AFilterEntry value = default;
      Deserialize(buffer, ref offset, ref value);
    }

    public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      _versioningMap = mapping;
    }
  }
  
}
