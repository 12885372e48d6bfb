/*
 * Converts an ElveNo.AArmyGroupTask to and from bytes as six members: TaskType, TargetCoord,
 * AllowSubtasks, the Subtasks list, the Params string list and Tolerance. Each member goes through
 * its own typed sub-formatter. Serialize fixes the order. Deserialize reads that order when there
 * is no versioning map; otherwise it follows the map from SetMapping to read, skip or reject each
 * stored member.
 */
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;
using System.Collections.Generic;
using ElveNo;

namespace Ceras.AotSerialization
{
	internal class AArmyGroupTaskFormatter : IFormatter<ElveNo.AArmyGroupTask>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
	{
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AArmyGroupTask value)
		{
			this._aArmyGroupTaskTypeFormatter.Serialize(ref buffer, ref offset, value.TaskType);
			this._aTileCoordFormatter.Serialize(ref buffer, ref offset, value.TargetCoord);
			this._boolFormatter.Serialize(ref buffer, ref offset, value.AllowSubtasks);
			// Subtasks and Params are whole lists handed to list formatters, so the element counts
			// and items are laid down by those formatters, not here.
			this._list_AArmyGroupSubtaskFormatter.Serialize(ref buffer, ref offset, value.Subtasks);
			this._list_stringFormatter.Serialize(ref buffer, ref offset, value.Params);
			this._intFormatter.Serialize(ref buffer, ref offset, value.Tolerance);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AArmyGroupTask value)
		{
			// Not versioned?
			if (_versioningMap == null)
			{
				_aArmyGroupTaskTypeFormatter.Deserialize(buffer, ref offset, ref value.TaskType);
				_aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TargetCoord);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.AllowSubtasks);
				// Passing value.Subtasks by ref lets the list formatter assign the field, so a
				// list already on value can be swapped for another.
				_list_AArmyGroupSubtaskFormatter.Deserialize(buffer, ref offset, ref value.Subtasks);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.Params);
				_intFormatter.Deserialize(buffer, ref offset, ref value.Tolerance);
				return;
			}

			// Versioned
			for (var i = 0; i < _versioningMap.Count; i++)
			{
				var map = _versioningMap[i];

				// Skip stored member
				if (map.RuntimeIndex == -1)
				{
					// Stored members with no runtime field still have to be consumed. Otherwise
					// the next entry would start reading in the middle of them.
					map.SkipFormatter.Skip(buffer, ref offset);
					continue;
				}

				// Indices 0 to 5 follow the Serialize order, and the map has to use those numbers
				// for this type.
				switch (map.RuntimeIndex)
				{
					// Member 'TaskType' of type ElveNo.AArmyGroupTaskType
					case 0:
						{
							_aArmyGroupTaskTypeFormatter.Deserialize(buffer, ref offset, ref value.TaskType);

							break;
						}

					// Member 'TargetCoord' of type ElveNo.ATileCoord
					case 1:
						{
							_aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TargetCoord);

							break;
						}

					// Member 'AllowSubtasks' of type bool
					case 2:
						{
							_boolFormatter.Deserialize(buffer, ref offset, ref value.AllowSubtasks);

							break;
						}

					// Member 'Subtasks' of type List<AArmyGroupSubtask>
					case 3:
						{
							_list_AArmyGroupSubtaskFormatter.Deserialize(buffer, ref offset, ref value.Subtasks);

							break;
						}

					// Member 'Params' of type List<string>
					case 4:
						{
							_list_stringFormatter.Deserialize(buffer, ref offset, ref value.Params);

							break;
						}

					// Member 'Tolerance' of type int
					case 5:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.Tolerance);

							break;
						}

					default:
						// Thrown for any RuntimeIndex other than -1 and 0 to 5.
						throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.AArmyGroupTask");
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			// No constructor or field initializer runs, so the fields start as zero or null before
			// the read. The instance is dropped afterwards.
			ElveNo.AArmyGroupTask throwAway = (ElveNo.AArmyGroupTask)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AArmyGroupTask));
			Deserialize(buffer, ref offset, ref throwAway);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}

		/// <summary>
		/// When left null, Deserialize takes the plain fixed-order path.
		/// </summary>
		private List<CpgVersioningMapEntry> _versioningMap = null;
		private IFormatter<ElveNo.AArmyGroupTaskType> _aArmyGroupTaskTypeFormatter;
		private IFormatter<ElveNo.ATileCoord> _aTileCoordFormatter;
		private IFormatter<bool> _boolFormatter;
		private IFormatter<List<ElveNo.AArmyGroupSubtask>> _list_AArmyGroupSubtaskFormatter;
		private IFormatter<List<string>> _list_stringFormatter;
		private IFormatter<int> _intFormatter;
	}
}
