/*
 * Converts an ElveNo.ATileCoord to and from bytes as two shorts, X then Y, both through the one
 * _shortFormatter. An optional versioning map from SetMapping controls the read order and
 * skipping.
 */
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;
using System.Collections.Generic;
using ElveNo;

namespace Ceras.AotSerialization
{
	internal class ATileCoordFormatter : IFormatter<ElveNo.ATileCoord>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
	{
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ATileCoord value)
		{
			// Only this order tells X from Y, and Deserialize reads them in the same order.
			this._shortFormatter.Serialize(ref buffer, ref offset, value.X);
			this._shortFormatter.Serialize(ref buffer, ref offset, value.Y);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ATileCoord value)
		{
			// Not versioned?
			if (_versioningMap == null)
			{
				_shortFormatter.Deserialize(buffer, ref offset, ref value.X);
				_shortFormatter.Deserialize(buffer, ref offset, ref value.Y);
				return;
			}

			// Versioned
			for (var i = 0; i < _versioningMap.Count; i++)
			{
				var map = _versioningMap[i];

				// Skip stored member
				if (map.RuntimeIndex == -1)
				{
					map.SkipFormatter.Skip(buffer, ref offset);
					continue;
				}

				// Example: a map of 1, -1, 0 reads Y, skips one stored member, then reads X.
				switch (map.RuntimeIndex)
				{
					// Member 'X' of type short
					case 0:
						{
							_shortFormatter.Deserialize(buffer, ref offset, ref value.X);

							break;
						}

					// Member 'Y' of type short
					case 1:
						{
							_shortFormatter.Deserialize(buffer, ref offset, ref value.Y);

							break;
						}

					default:
						throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.ATileCoord");
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			// Unlike the other formatters in this document, Skip starts from default instead of
			// GetUninitializedObject. The value read is discarded either way.
			ElveNo.ATileCoord throwAway = default;
			Deserialize(buffer, ref offset, ref throwAway);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}

		/// <summary>
		/// Null means X and Y are read directly in fixed order.
		/// </summary>
		private List<CpgVersioningMapEntry> _versioningMap = null;
		private IFormatter<short> _shortFormatter;
	}
}
