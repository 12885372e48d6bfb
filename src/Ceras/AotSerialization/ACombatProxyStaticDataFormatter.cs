/*
 * Converts an ElveNo.ACombatProxyStaticData to and from bytes as two lists, Buffs then Modifiers,
 * each written and read by its own list formatter. Deserialize reads in that order when no
 * versioning map is set. With a map from SetMapping, it reads each stored member in stored order,
 * skips those with RuntimeIndex -1, and throws on any other unknown index.
 */
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;
using System.Collections.Generic;
using ElveNo;

namespace Ceras.AotSerialization
{
	internal class ACombatProxyStaticDataFormatter : IFormatter<ElveNo.ACombatProxyStaticData>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
	{
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.ACombatProxyStaticData value)
		{
			// Buffs must come before Modifiers to match the unversioned read. Each list's own
			// layout is left to its list formatter.
			this._list_ABuffProxyFormatter.Serialize(ref buffer, ref offset, value.Buffs);
			this._list_ACombatModifierProxyFormatter.Serialize(ref buffer, ref offset, value.Modifiers);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.ACombatProxyStaticData value)
		{
			// Not versioned?
			if (_versioningMap == null)
			{
				_list_ABuffProxyFormatter.Deserialize(buffer, ref offset, ref value.Buffs);
				_list_ACombatModifierProxyFormatter.Deserialize(buffer, ref offset, ref value.Modifiers);
				return;
			}

			// Versioned
			for (var i = 0; i < _versioningMap.Count; i++)
			{
				var map = _versioningMap[i];

				// Skip stored member
				if (map.RuntimeIndex == -1)
				{
					// Skipping still moves the offset over that member's bytes, so the next entry
					// starts at the right place.
					map.SkipFormatter.Skip(buffer, ref offset);
					continue;
				}

				switch (map.RuntimeIndex)
				{
					// Member 'Buffs' of type List<ABuffProxy>
					case 0:
						{
							_list_ABuffProxyFormatter.Deserialize(buffer, ref offset, ref value.Buffs);

							break;
						}

					// Member 'Modifiers' of type List<ACombatModifierProxy>
					case 1:
						{
							_list_ACombatModifierProxyFormatter.Deserialize(buffer, ref offset, ref value.Modifiers);

							break;
						}

					default:
						throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.ACombatProxyStaticData");
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.ACombatProxyStaticData throwAway = (ElveNo.ACombatProxyStaticData)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ACombatProxyStaticData));
			// Reads one value into a constructor-less throwaway instance only to advance the
			// offset.
			Deserialize(buffer, ref offset, ref throwAway);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}

		private List<CpgVersioningMapEntry> _versioningMap = null;
		private IFormatter<List<ElveNo.ABuffProxy>> _list_ABuffProxyFormatter;
		private IFormatter<List<ElveNo.ACombatModifierProxy>> _list_ACombatModifierProxyFormatter;
	}
}
