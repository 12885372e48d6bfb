/*
 * Writes ElveNo.ACardRequirement as a fixed sequence of members: one CardRequirementType, thirteen
 * bools, then six strings, each through the formatter held for its type. Serialize always writes
 * all twenty members in one order. Deserialize reads them back in that same order when no
 * versioning map is set; after SetMapping supplies a map, it reads them in the order the map lists
 * and skips members marked -1. Skip reuses Deserialize on a throwaway instance so the offset moves
 * past one encoded value. The three formatter fields start null, so they must be assigned before
 * any call.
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

  class ACardRequirementFormatter : Ceras.Formatters.IFormatter<ElveNo.ACardRequirement>, IGeneratedFormatter
  {
    /// <summary>
    /// Per-member layout of the data being read. Each entry's RuntimeIndex names the member to fill
    /// (0 to 19, in the order Serialize writes them) or is -1 for stored data to step over. While
    /// this is null, Deserialize takes the fixed-order path.
    /// </summary>
    System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
    Ceras.Formatters.IFormatter<ElveNo.CardRequirementType> _cardRequirementTypeFormatter = default(Ceras.Formatters.IFormatter<ElveNo.CardRequirementType>);
    /// <summary>
    /// One bool formatter reads and writes all thirteen flags, so if two flag calls swap places in
    /// only one path, the values swap silently and nothing fails.
    /// </summary>
    Ceras.Formatters.IFormatter<bool> _boolFormatter = default(Ceras.Formatters.IFormatter<bool>);
    Ceras.Formatters.IFormatter<string> _stringFormatter = default(Ceras.Formatters.IFormatter<string>);

    /// <summary>
    /// Buffer is passed by ref so a formatter may replace the array, and offset advances past each
    /// member written.
    /// </summary>
    public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ACardRequirement value)
    {
      // Reordering or inserting a line here changes the byte layout. Both the fast path in
      // Deserialize and the case numbers in its switch assume this exact order.
      _cardRequirementTypeFormatter.Serialize(ref buffer, ref offset, value.ReqType);
      _boolFormatter.Serialize(ref buffer, ref offset, value.AddToEntityBuffer);
      _boolFormatter.Serialize(ref buffer, ref offset, value.Hidden);
      _boolFormatter.Serialize(ref buffer, ref offset, value.HideIfMet);
      _boolFormatter.Serialize(ref buffer, ref offset, value.HideIfUnmet);
      _boolFormatter.Serialize(ref buffer, ref offset, value.IsCost);
      _boolFormatter.Serialize(ref buffer, ref offset, value.OnlyCheckForExecution);
      _boolFormatter.Serialize(ref buffer, ref offset, value.ShowAsPercentage);
      _boolFormatter.Serialize(ref buffer, ref offset, value.SkipUntargetedEvaluation);
      _boolFormatter.Serialize(ref buffer, ref offset, value.SwapTooltipArguments);
      _boolFormatter.Serialize(ref buffer, ref offset, value.UseAltFormat);
      _boolFormatter.Serialize(ref buffer, ref offset, value.UseBooleanFormat);
      _boolFormatter.Serialize(ref buffer, ref offset, value.UseCustomFormat);
      _boolFormatter.Serialize(ref buffer, ref offset, value.UsePlainFormat);
      _stringFormatter.Serialize(ref buffer, ref offset, value.CustomFormatKey);
      _stringFormatter.Serialize(ref buffer, ref offset, value.EntityBufferFilterCard);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Req);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Target2);
      _stringFormatter.Serialize(ref buffer, ref offset, value.Target);
      _stringFormatter.Serialize(ref buffer, ref offset, value.TooltipHint);
    }

    /// <summary>
    /// Fills the members of value in place from buffer, starting at offset and leaving offset just
    /// past the last byte read. On the map path, members the map does not mention keep the values
    /// they held on entry.
    /// </summary>
    public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ACardRequirement value)
    {
      // No mapping? Sweet! Let's go the fast route!
      if(_versioningMap is null)
      {
        // Same order as Serialize; any difference here shifts every later read onto the wrong
        // bytes.
        _cardRequirementTypeFormatter.Deserialize(buffer, ref offset, ref value.ReqType);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.AddToEntityBuffer);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.Hidden);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.HideIfMet);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.HideIfUnmet);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.IsCost);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.OnlyCheckForExecution);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.ShowAsPercentage);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.SkipUntargetedEvaluation);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.SwapTooltipArguments);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.UseAltFormat);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.UseBooleanFormat);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.UseCustomFormat);
        _boolFormatter.Deserialize(buffer, ref offset, ref value.UsePlainFormat);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.CustomFormatKey);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.EntityBufferFilterCard);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Req);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Target2);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.Target);
        _stringFormatter.Deserialize(buffer, ref offset, ref value.TooltipHint);
        return;
      }


      // Entry i describes the i-th member in the stored data. For RuntimeIndex values 16, -1, 0
      // the loop reads Req, skips one member, then reads ReqType. An empty map reads nothing and
      // leaves offset unchanged, and an index listed twice is read twice, so the later value wins.
      for(int i=0;i<_versioningMap.Count;i++)
      {
        var memberInfo = _versioningMap[i];
        switch(memberInfo.RuntimeIndex)
        {
          // Needs to be skipped?
          case -1:
          // The entry carries its own SkipFormatter, so stored data for a member with no matching
          // field here can be stepped over.
          memberInfo.SkipFormatter.Skip(buffer, ref offset);
          break;
          case 0:
          {
            _cardRequirementTypeFormatter.Deserialize(buffer, ref offset, ref value.ReqType);
          break;
          }
          case 1:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.AddToEntityBuffer);
            break;
          }
          case 2:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.Hidden);
            break;
          }
          case 3:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.HideIfMet);
            break;
          }
          case 4:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.HideIfUnmet);
            break;
          }
          case 5:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.IsCost);
            break;
          }
          case 6:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.OnlyCheckForExecution);
            break;
          }
          case 7:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.ShowAsPercentage);
            break;
          }
          case 8:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.SkipUntargetedEvaluation);
            break;
          }
          case 9:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.SwapTooltipArguments);
            break;
          }
          case 10:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.UseAltFormat);
            break;
          }
          case 11:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.UseBooleanFormat);
            break;
          }
          case 12:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.UseCustomFormat);
            break;
          }
          case 13:
          {
            _boolFormatter.Deserialize(buffer, ref offset, ref value.UsePlainFormat);
            break;
          }
          case 14:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.CustomFormatKey);
            break;
          }
          case 15:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.EntityBufferFilterCard);
            break;
          }
          case 16:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Req);
            break;
          }
          case 17:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Target2);
            break;
          }
          case 18:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.Target);
            break;
          }
          case 19:
          {
            _stringFormatter.Deserialize(buffer, ref offset, ref value.TooltipHint);
            break;
          }

          default:
          // Any index outside -1 to 19 aborts the read, and members filled by earlier entries stay
          // set.
          throw new CerasException($"Unknown field mapping ID {memberInfo.RuntimeIndex} for type ElveNo.ACardRequirement");
        }
      }
    }

    public void Skip(byte[] buffer, ref int offset)
    {
      // Creates an instance without running a constructor, only as a target for Deserialize. Its
      // values are discarded; only the change to offset matters.
      ElveNo.ACardRequirement value = (ElveNo.ACardRequirement)RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ACardRequirement));
      Deserialize(buffer, ref offset, ref value);
    }

    public void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping)
    {
      // Stores the list itself, so later changes to it affect later reads. Passing null returns
      // Deserialize to the fixed-order path.
      _versioningMap = mapping;
    }
  }
}
