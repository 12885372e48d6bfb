/*
 * Converts an ElveNo.AArmyGroupSubtask to and from bytes as two ints, SubtaskStackCoordHash then
 * SubtaskTargetCoordHash, both through the one _intFormatter. Deserialize reads them in that order
 * unless SetMapping has set a versioning map, which then dictates the order and the skipping.
 */
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;
using System.Collections.Generic;
using ElveNo;

namespace Ceras.AotSerialization
{
	internal class AArmyGroupSubtaskFormatter : IFormatter<ElveNo.AArmyGroupSubtask>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
	{
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AArmyGroupSubtask value)
		{
			// Because one formatter handles both members, only this order separates them. Swapping
			// one line here or in Deserialize silently exchanges the two values.
			this._intFormatter.Serialize(ref buffer, ref offset, value.SubtaskStackCoordHash);
			this._intFormatter.Serialize(ref buffer, ref offset, value.SubtaskTargetCoordHash);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AArmyGroupSubtask value)
		{
			// Not versioned?
			if (_versioningMap == null)
			{
				_intFormatter.Deserialize(buffer, ref offset, ref value.SubtaskStackCoordHash);
				_intFormatter.Deserialize(buffer, ref offset, ref value.SubtaskTargetCoordHash);
				return;
			}

			// Versioned
			for (var i = 0; i < _versioningMap.Count; i++)
			{
				var map = _versioningMap[i];

				// Skip stored member
				if (map.RuntimeIndex == -1)
				{
					// Example: a map of -1, 1 skips one stored member and then reads
					// SubtaskTargetCoordHash, leaving SubtaskStackCoordHash as it was.
					map.SkipFormatter.Skip(buffer, ref offset);
					continue;
				}

				switch (map.RuntimeIndex)
				{
					// Member 'SubtaskStackCoordHash' of type int
					case 0:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.SubtaskStackCoordHash);

							break;
						}

					// Member 'SubtaskTargetCoordHash' of type int
					case 1:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.SubtaskTargetCoordHash);

							break;
						}

					default:
						throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.AArmyGroupSubtask");
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			ElveNo.AArmyGroupSubtask throwAway = (ElveNo.AArmyGroupSubtask)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AArmyGroupSubtask));
			// The offset is moved past one stored subtask by reading the whole value into a
			// discarded instance.
			Deserialize(buffer, ref offset, ref throwAway);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}

		private List<CpgVersioningMapEntry> _versioningMap = null;
		private IFormatter<int> _intFormatter;
	}
}
