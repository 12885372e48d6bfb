/*
 * Reads and writes the four members of AEntityNameTableState through one formatter per member,
 * writing them in the fixed order TableType, UsageCounts, Names, ID. Deserialize reads that same
 * order when no versioning map is set. When a map is set, it follows the map entry by entry, so
 * data stored with a different member layout can still be read. Skip reuses Deserialize on a
 * throwaway instance, only to move the offset past one value. None of the four member formatters
 * are assigned in this class, so they must be set before Serialize or Deserialize runs.
 */
namespace Ceras.AotSerialization
{
  using Ceras;
  using Ceras.Exceptions;
  using Ceras.Formatters;
  using Ceras.Formatters.AotGenerator;
  using Ceras.Resolvers;
  using Ceras.Helpers;
  using System;
  using System.Linq.Expressions;
  using System.Runtime.CompilerServices;
  using System.Collections.Generic;
  using Ceras.CPG;

  internal class AEntityNameTableStateFormatter : IFormatter<ElveNo.AEntityNameTableState>, IGeneratedFormatter
  {
    /// <summary>
    /// Null means the buffer holds the members in the current order. Otherwise each entry describes
    /// one stored member, in the order the members appear in the buffer.
    /// </summary>
    private System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
    private IFormatter<ElveNo.NameTableType> _nameTableTypeFormatter;
    private IFormatter<System.Collections.Generic.List<System.Int32>> _list_intFormatter;
    private IFormatter<System.Collections.Generic.List<System.String>> _list_stringFormatter;
    private IFormatter<System.String> _stringFormatter;
    /// <summary>
    /// This order must match both the unversioned read path and the runtime indices 0 to 3 used in
    /// Deserialize.
    /// </summary>
    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AEntityNameTableState value)
    {
        _nameTableTypeFormatter.Serialize(ref buffer, ref offset, value.TableType);
        _list_intFormatter.Serialize(ref buffer, ref offset, value.UsageCounts);
        _list_stringFormatter.Serialize(ref buffer, ref offset, value.Names);
        _stringFormatter.Serialize(ref buffer, ref offset, value.ID);
    }
    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AEntityNameTableState value)
    {
        if(_versioningMap == null)
        {
            _nameTableTypeFormatter.Deserialize(buffer, ref offset, ref value.TableType);
            _list_intFormatter.Deserialize(buffer, ref offset, ref value.UsageCounts);
            _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Names);
            _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
        }
        else
        {
            // For example, entries with RuntimeIndex 3, -1, 0 read ID, skip a member the type no
            // longer has, then read TableType, leaving UsageCounts and Names untouched.
            for (int i = 0; i < _versioningMap.Count; i++)
            {
                var entry = _versioningMap[i];
                switch(entry.RuntimeIndex)
                {
                    case -1:
                        {
                            entry.SkipFormatter.Skip(buffer, ref offset);
                            break;
                        }
                    
                    case 0:
                    {
                        _nameTableTypeFormatter.Deserialize(buffer, ref offset, ref value.TableType);
                        break;
                    }
                    case 1:
                    {
                        _list_intFormatter.Deserialize(buffer, ref offset, ref value.UsageCounts);
                        break;
                    }
                    case 2:
                    {
                        _list_stringFormatter.Deserialize(buffer, ref offset, ref value.Names);
                        break;
                    }
                    case 3:
                    {
                        _stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
                        break;
                    }
                    // Any index above 3 or below -1 fails the whole read instead of misaligning
                    // the offset.
                    default: throw new CerasException($"Unknown field mapping ID {entry.RuntimeIndex} for type {"ElveNo.AEntityNameTableState"}");
                }
            }
        }
    }
    public void Skip(byte[] buffer, ref int offset)
    {
        // GetUninitializedObject builds the instance without running a constructor. The values
        // read into it are discarded, and only the advanced offset matters.
        ElveNo.AEntityNameTableState workaround = (ElveNo.AEntityNameTableState)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AEntityNameTableState));
        ((IFormatter<ElveNo.AEntityNameTableState>)this).Deserialize(buffer, ref offset, ref workaround);
    }
    /// <summary>
    /// Passing null switches Deserialize back to the fixed-order path.
    /// </summary>
    public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
        this._versioningMap = mapping;
    }
  }
} // Ceras.AotSerialization
