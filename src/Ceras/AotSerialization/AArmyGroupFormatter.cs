using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;
using System.Collections.Generic;
using ElveNo;

namespace Ceras.AotSerialization
{
	internal class AArmyGroupFormatter : IFormatter<ElveNo.AArmyGroup>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
	{
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AArmyGroup value)
		{
			// The buffer is passed by ref so a sub-formatter can replace it. The offset ends just
			// after the last member written.
			this._aArmyGroupRoleFormatter.Serialize(ref buffer, ref offset, value.Role);
			this._aArmyGroupTaskFormatter.Serialize(ref buffer, ref offset, value.CurrentTask);
			this._aTileCoordFormatter.Serialize(ref buffer, ref offset, value.HomeCoord);
			// _boolFormatter, and _intFormatter below, each serve several members. Only the field
			// passed decides which member is written, so swapping a pair of lines exchanges their
			// slots without any error.
			this._boolFormatter.Serialize(ref buffer, ref offset, value.DebugFirstTaskUpdate);
			this._boolFormatter.Serialize(ref buffer, ref offset, value.RecheckGroup);
			this._list_AArmyStackFormatter.Serialize(ref buffer, ref offset, value.Stacks);
			this._intFormatter.Serialize(ref buffer, ref offset, value.DelayTurns);
			this._intFormatter.Serialize(ref buffer, ref offset, value.ID);
			this._intFormatter.Serialize(ref buffer, ref offset, value.NumTurnsWaitingForReinforcements);
			this._intFormatter.Serialize(ref buffer, ref offset, value.NumTurnsWaitingFrontReassignment);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AArmyGroup value)
		{
			// Not versioned?
			if (_versioningMap == null)
			{
				// Reads in exactly the order Serialize writes. Every field is passed by ref, so
				// the sub-formatter writes straight into the instance.
				_aArmyGroupRoleFormatter.Deserialize(buffer, ref offset, ref value.Role);
				_aArmyGroupTaskFormatter.Deserialize(buffer, ref offset, ref value.CurrentTask);
				_aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.HomeCoord);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.DebugFirstTaskUpdate);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.RecheckGroup);
				_list_AArmyStackFormatter.Deserialize(buffer, ref offset, ref value.Stacks);
				_intFormatter.Deserialize(buffer, ref offset, ref value.DelayTurns);
				_intFormatter.Deserialize(buffer, ref offset, ref value.ID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.NumTurnsWaitingForReinforcements);
				_intFormatter.Deserialize(buffer, ref offset, ref value.NumTurnsWaitingFrontReassignment);
				return;
			}

			// Versioned
			for (var i = 0; i < _versioningMap.Count; i++)
			{
				var map = _versioningMap[i];

				// Skip stored member
				if (map.RuntimeIndex == -1)
				{
					// The skip formatter still consumes that member's bytes, which keeps the
					// offset aligned for the entries after it.
					map.SkipFormatter.Skip(buffer, ref offset);
					continue;
				}

				// Example: a map of RuntimeIndex 7, -1, 0 reads ID, skips one stored member, then
				// reads Role. The other eight members are left untouched.
				switch (map.RuntimeIndex)
				{
					// Member 'Role' of type ElveNo.AArmyGroupRole
					case 0:
						{
							_aArmyGroupRoleFormatter.Deserialize(buffer, ref offset, ref value.Role);

							break;
						}

					// Member 'CurrentTask' of type ElveNo.AArmyGroupTask
					case 1:
						{
							_aArmyGroupTaskFormatter.Deserialize(buffer, ref offset, ref value.CurrentTask);

							break;
						}

					// Member 'HomeCoord' of type ElveNo.ATileCoord
					case 2:
						{
							_aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.HomeCoord);

							break;
						}

					// Member 'DebugFirstTaskUpdate' of type bool
					case 3:
						{
							_boolFormatter.Deserialize(buffer, ref offset, ref value.DebugFirstTaskUpdate);

							break;
						}

					// Member 'RecheckGroup' of type bool
					case 4:
						{
							_boolFormatter.Deserialize(buffer, ref offset, ref value.RecheckGroup);

							break;
						}

					// Member 'Stacks' of type List<AArmyStack>
					case 5:
						{
							_list_AArmyStackFormatter.Deserialize(buffer, ref offset, ref value.Stacks);

							break;
						}

					// Member 'DelayTurns' of type int
					case 6:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.DelayTurns);

							break;
						}

					// Member 'ID' of type int
					case 7:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.ID);

							break;
						}

					// Member 'NumTurnsWaitingForReinforcements' of type int
					case 8:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.NumTurnsWaitingForReinforcements);

							break;
						}

					// Member 'NumTurnsWaitingFrontReassignment' of type int
					case 9:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.NumTurnsWaitingFrontReassignment);

							break;
						}

					default:
						// Any index outside 0 to 9 throws, ending the read part way with the
						// earlier members already filled.
						throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.AArmyGroup");
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			// GetUninitializedObject makes the instance without running a constructor. Its values
			// are discarded; only the advanced offset matters.
			ElveNo.AArmyGroup throwAway = (ElveNo.AArmyGroup)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AArmyGroup));
			Deserialize(buffer, ref offset, ref throwAway);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}

		/// <summary>
		/// Null selects the unversioned path, while an empty list reads nothing at all.
		/// </summary>
		private List<CpgVersioningMapEntry> _versioningMap = null;
		private IFormatter<ElveNo.AArmyGroupRole> _aArmyGroupRoleFormatter;
		private IFormatter<ElveNo.AArmyGroupTask> _aArmyGroupTaskFormatter;
		private IFormatter<ElveNo.ATileCoord> _aTileCoordFormatter;
		private IFormatter<bool> _boolFormatter;
		private IFormatter<List<ElveNo.AArmyStack>> _list_AArmyStackFormatter;
		private IFormatter<int> _intFormatter;
	}
}
