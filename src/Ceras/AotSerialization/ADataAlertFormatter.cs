/*
 * Converts an ElveNo.ADataAlert to and from bytes as six members: the AlertsTriggered bool list,
 * the Thresholds float list, HighestFrac and MaxVal as floats, then DataKey and MessageKey as
 * strings. Serialize writes that fixed order. Deserialize reads it back when no versioning map is
 * set; otherwise it follows the map from SetMapping, reading, skipping or rejecting each stored
 * member in turn.
 */
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;
using System.Collections.Generic;
using ElveNo;

namespace Ceras.AotSerialization
{
	internal class ADataAlertFormatter : IFormatter<ElveNo.ADataAlert>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
	{
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ADataAlert value)
		{
			this._list_boolFormatter.Serialize(ref buffer, ref offset, value.AlertsTriggered);
			this._list_floatFormatter.Serialize(ref buffer, ref offset, value.Thresholds);
			// HighestFrac and MaxVal share _floatFormatter, and DataKey and MessageKey share
			// _stringFormatter. Swapping either pair's lines exchanges their values without any
			// error.
			this._floatFormatter.Serialize(ref buffer, ref offset, value.HighestFrac);
			this._floatFormatter.Serialize(ref buffer, ref offset, value.MaxVal);
			this._stringFormatter.Serialize(ref buffer, ref offset, value.DataKey);
			this._stringFormatter.Serialize(ref buffer, ref offset, value.MessageKey);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ADataAlert value)
		{
			// Not versioned?
			if (_versioningMap == null)
			{
				// Must match the Serialize order exactly. The lists come first, so any change in
				// how they are read shifts the offset for every member after them.
				_list_boolFormatter.Deserialize(buffer, ref offset, ref value.AlertsTriggered);
				_list_floatFormatter.Deserialize(buffer, ref offset, ref value.Thresholds);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.HighestFrac);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.MaxVal);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.DataKey);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.MessageKey);
				return;
			}

			// Versioned
			for (var i = 0; i < _versioningMap.Count; i++)
			{
				// Example: a map of 4, 5, -1 reads DataKey and MessageKey, then skips one stored
				// member. Both lists and both floats are left as they were.
				var map = _versioningMap[i];

				// Skip stored member
				if (map.RuntimeIndex == -1)
				{
					map.SkipFormatter.Skip(buffer, ref offset);
					continue;
				}

				switch (map.RuntimeIndex)
				{
					// Member 'AlertsTriggered' of type List<bool>
					case 0:
						{
							_list_boolFormatter.Deserialize(buffer, ref offset, ref value.AlertsTriggered);

							break;
						}

					// Member 'Thresholds' of type List<float>
					case 1:
						{
							_list_floatFormatter.Deserialize(buffer, ref offset, ref value.Thresholds);

							break;
						}

					// Member 'HighestFrac' of type float
					case 2:
						{
							_floatFormatter.Deserialize(buffer, ref offset, ref value.HighestFrac);

							break;
						}

					// Member 'MaxVal' of type float
					case 3:
						{
							_floatFormatter.Deserialize(buffer, ref offset, ref value.MaxVal);

							break;
						}

					// Member 'DataKey' of type string
					case 4:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.DataKey);

							break;
						}

					// Member 'MessageKey' of type string
					case 5:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.MessageKey);

							break;
						}

					default:
						// Thrown for any RuntimeIndex other than -1 and 0 to 5.
						throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.ADataAlert");
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			// Built with GetUninitializedObject, so no constructor runs. The result is dropped,
			// and only the offset changes.
			ElveNo.ADataAlert throwAway = (ElveNo.ADataAlert)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ADataAlert));
			Deserialize(buffer, ref offset, ref throwAway);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}

		private List<CpgVersioningMapEntry> _versioningMap = null;
		private IFormatter<List<bool>> _list_boolFormatter;
		private IFormatter<List<float>> _list_floatFormatter;
		private IFormatter<float> _floatFormatter;
		private IFormatter<string> _stringFormatter;
	}
}
