/*
 * Converts an ElveNo.AArmyStack to and from bytes as TileCoord, DebugStack, HasBeenRemoved,
 * StackID and StuckTurns, in that order. The two bools share _boolFormatter and the two ints share
 * _intFormatter, so byte order alone tells same-typed members apart. Deserialize follows that
 * order unless SetMapping has set a versioning map; in that case it walks the map entry by entry.
 */
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;
using System.Collections.Generic;
using ElveNo;

namespace Ceras.AotSerialization
{
	internal class AArmyStackFormatter : IFormatter<ElveNo.AArmyStack>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
	{
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AArmyStack value)
		{
			// TileCoord comes first, so any change in its encoded size shifts where every later
			// member starts.
			this._aTileCoordFormatter.Serialize(ref buffer, ref offset, value.TileCoord);
			this._boolFormatter.Serialize(ref buffer, ref offset, value.DebugStack);
			this._boolFormatter.Serialize(ref buffer, ref offset, value.HasBeenRemoved);
			this._intFormatter.Serialize(ref buffer, ref offset, value.StackID);
			this._intFormatter.Serialize(ref buffer, ref offset, value.StuckTurns);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AArmyStack value)
		{
			// Not versioned?
			if (_versioningMap == null)
			{
				_aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TileCoord);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.DebugStack);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.HasBeenRemoved);
				_intFormatter.Deserialize(buffer, ref offset, ref value.StackID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.StuckTurns);
				return;
			}

			// Versioned
			for (var i = 0; i < _versioningMap.Count; i++)
			{
				// Example: a map of 0, 4, -1 reads TileCoord and StuckTurns, then skips one stored
				// member. DebugStack, HasBeenRemoved and StackID stay unchanged.
				var map = _versioningMap[i];

				// Skip stored member
				if (map.RuntimeIndex == -1)
				{
					map.SkipFormatter.Skip(buffer, ref offset);
					continue;
				}

				switch (map.RuntimeIndex)
				{
					// Member 'TileCoord' of type ElveNo.ATileCoord
					case 0:
						{
							_aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TileCoord);

							break;
						}

					// Member 'DebugStack' of type bool
					case 1:
						{
							_boolFormatter.Deserialize(buffer, ref offset, ref value.DebugStack);

							break;
						}

					// Member 'HasBeenRemoved' of type bool
					case 2:
						{
							_boolFormatter.Deserialize(buffer, ref offset, ref value.HasBeenRemoved);

							break;
						}

					// Member 'StackID' of type int
					case 3:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.StackID);

							break;
						}

					// Member 'StuckTurns' of type int
					case 4:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.StuckTurns);

							break;
						}

					default:
						// Thrown for any RuntimeIndex other than -1 and 0 to 4. Members read
						// before this point stay set.
						throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.AArmyStack");
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			// The instance is made without a constructor and thrown away. It exists only so the
			// offset advances past one stored stack.
			ElveNo.AArmyStack throwAway = (ElveNo.AArmyStack)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AArmyStack));
			Deserialize(buffer, ref offset, ref throwAway);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}

		private List<CpgVersioningMapEntry> _versioningMap = null;
		private IFormatter<ElveNo.ATileCoord> _aTileCoordFormatter;
		private IFormatter<bool> _boolFormatter;
		private IFormatter<int> _intFormatter;
	}
}
