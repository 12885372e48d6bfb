/*
 * Converts an ElveNo.AArmyGroupControllerState to and from bytes as three members: the Groups
 * list, NextFreeGroupID and PlayerNum, each handled by a sub-formatter field. Serialize writes
 * them in one fixed order. Deserialize reads that order back unless SetMapping has supplied a
 * versioning map; in that case the map decides the order and which stored members are skipped.
 */
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;
using System.Collections.Generic;
using ElveNo;

namespace Ceras.AotSerialization
{
	internal class AArmyGroupControllerStateFormatter : IFormatter<ElveNo.AArmyGroupControllerState>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
	{
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AArmyGroupControllerState value)
		{
			// This order is the byte layout that the unversioned branch of Deserialize expects, so
			// the two sides must change together.
			this._list_AArmyGroupFormatter.Serialize(ref buffer, ref offset, value.Groups);
			this._intFormatter.Serialize(ref buffer, ref offset, value.NextFreeGroupID);
			this._intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AArmyGroupControllerState value)
		{
			// Not versioned?
			if (_versioningMap == null)
			{
				_list_AArmyGroupFormatter.Deserialize(buffer, ref offset, ref value.Groups);
				_intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeGroupID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
				return;
			}

			// Versioned
			for (var i = 0; i < _versioningMap.Count; i++)
			{
				// Each entry stands for one stored member, in stored order. A runtime member that
				// no entry names is left as it was, because nothing writes to it.
				var map = _versioningMap[i];

				// Skip stored member
				if (map.RuntimeIndex == -1)
				{
					map.SkipFormatter.Skip(buffer, ref offset);
					continue;
				}

				switch (map.RuntimeIndex)
				{
					// Member 'Groups' of type List<AArmyGroup>
					case 0:
						{
							_list_AArmyGroupFormatter.Deserialize(buffer, ref offset, ref value.Groups);

							break;
						}

					// Member 'NextFreeGroupID' of type int
					case 1:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeGroupID);

							break;
						}

					// Member 'PlayerNum' of type int
					case 2:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);

							break;
						}

					default:
						// Any RuntimeIndex other than -1, 0, 1 or 2 stops the read with this
						// exception.
						throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.AArmyGroupControllerState");
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.AArmyGroupControllerState throwAway = (ElveNo.AArmyGroupControllerState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AArmyGroupControllerState));
			Deserialize(buffer, ref offset, ref throwAway);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}

		private List<CpgVersioningMapEntry> _versioningMap = null;
		private IFormatter<List<ElveNo.AArmyGroup>> _list_AArmyGroupFormatter;
		private IFormatter<int> _intFormatter;
	}
}
