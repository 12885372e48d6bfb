using System.Collections.Generic;
using Ceras.Formatters;
using Ceras.Helpers;
using Ceras.Exceptions;
using Ceras;
using ElveNo;
namespace Ceras.AotSerialization
{
	/// <summary>
	/// Reads and writes the combat manager state as two fields in a fixed order: the stored combats
	/// first, then the next combat ID.
	/// </summary>
	internal class ACombatManagerStateFormatter : IFormatter<ACombatManagerState>, IFormatter, IGeneratedFormatter
	{
		private List<global::Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
		private IFormatter<List<global::ElveNo.ACombatCapture>> _list_ACombatCaptureFormatter;
		private IFormatter<int> _intFormatter;

		/// <summary>
		/// The field order must stay the same as in both branches of Deserialize, or saves written
		/// with one order cannot be read with the other.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ACombatManagerState value)
		{
			_list_ACombatCaptureFormatter.Serialize(ref buffer, ref offset, value.StoredCombats);
			_intFormatter.Serialize(ref buffer, ref offset, value.NextCombatID);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ACombatManagerState value)
		{
			if (_versioningMap == null)
			{
				_list_ACombatCaptureFormatter.Deserialize(buffer, ref offset, ref value.StoredCombats);
				_intFormatter.Deserialize(buffer, ref offset, ref value.NextCombatID);
			}
			else
			{
				// Each map entry consumes one stored field. An index of -1 skips the field's
				// bytes, 0 fills StoredCombats and 1 fills NextCombatID.
				for (int i = 0; i < _versioningMap.Count; i++)
				{
					global::Ceras.CPG.CpgVersioningMapEntry cpgVersioningMapEntry = _versioningMap[i];
					switch (cpgVersioningMapEntry.RuntimeIndex)
					{
					case -1:
						cpgVersioningMapEntry.SkipFormatter.Skip(buffer, ref offset);
						break;
					case 0:
						_list_ACombatCaptureFormatter.Deserialize(buffer, ref offset, ref value.StoredCombats);
						break;
					case 1:
						_intFormatter.Deserialize(buffer, ref offset, ref value.NextCombatID);
						break;
					// Any other index means the map was built for a different layout, so reading
					// stops with an error.
					default:
						throw new CerasException(string.Format("Unknown field mapping ID {0} for type {1}", cpgVersioningMapEntry.RuntimeIndex, "ElveNo.ACombatManagerState"));
					}
				}
			}
		}

		/// <summary>
		/// Reads one stored value into a temporary value and throws it away, so the offset moves
		/// past exactly the bytes of one stored value.
		/// </summary>
		public void Skip(byte[] buffer, ref int offset)
		{
			ACombatManagerState value = (ACombatManagerState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ACombatManagerState));
			Deserialize(buffer, ref offset, ref value);
		}

		public void SetMapping(List<global::Ceras.CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}
}
