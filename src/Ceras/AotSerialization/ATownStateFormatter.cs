/*
 * Converts an ElveNo.ATownState to and from bytes as its single string member, EntityID, through
 * _stringFormatter. An optional versioning map from SetMapping controls how stored members are
 * read or skipped.
 */
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;
using System.Collections.Generic;
using ElveNo;

namespace Ceras.AotSerialization
{
	internal class ATownStateFormatter : IFormatter<ElveNo.ATownState>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
	{
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ATownState value)
		{
			this._stringFormatter.Serialize(ref buffer, ref offset, value.EntityID);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ATownState value)
		{
			// Not versioned?
			if (_versioningMap == null)
			{
				_stringFormatter.Deserialize(buffer, ref offset, ref value.EntityID);
				return;
			}

			// Versioned
			for (var i = 0; i < _versioningMap.Count; i++)
			{
				// A map can list more stored members than EntityID. Each -1 entry is skipped, so
				// EntityID is still read from its stored position.
				var map = _versioningMap[i];

				// Skip stored member
				if (map.RuntimeIndex == -1)
				{
					map.SkipFormatter.Skip(buffer, ref offset);
					continue;
				}

				switch (map.RuntimeIndex)
				{
					// Member 'EntityID' of type string
					case 0:
						{
							_stringFormatter.Deserialize(buffer, ref offset, ref value.EntityID);

							break;
						}

					default:
						// Any RuntimeIndex other than -1 and 0 throws here.
						throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.ATownState");
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			// Built without a constructor and then discarded. Only the advanced offset is kept.
			ElveNo.ATownState throwAway = (ElveNo.ATownState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ATownState));
			Deserialize(buffer, ref offset, ref throwAway);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}

		private List<CpgVersioningMapEntry> _versioningMap = null;
		private IFormatter<string> _stringFormatter;
	}
}
