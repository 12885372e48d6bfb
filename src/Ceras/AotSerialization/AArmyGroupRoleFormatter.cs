/*
 * Converts an ElveNo.AArmyGroupRole to and from bytes as RoleType, BehaviorType, FrontID and
 * MergePriority, written in that order by sub-formatters. Deserialize mirrors that order when no
 * versioning map is set. With a map from SetMapping, it reads members in stored order, skips
 * stored members the runtime type lacks, and throws on an unknown index.
 */
using Ceras.CPG;
using Ceras.Exceptions;
using Ceras.Formatters;
using ElveNo;
using System.Collections.Generic;
using ElveNo;

namespace Ceras.AotSerialization
{
	internal class AArmyGroupRoleFormatter : IFormatter<ElveNo.AArmyGroupRole>, Ceras.Formatters.IFormatter, Ceras.Formatters.IGeneratedFormatter
	{
		public void Serialize(ref byte[] buffer, ref int offset, ElveNo.AArmyGroupRole value)
		{
			this._aArmyGroupRoleTypeFormatter.Serialize(ref buffer, ref offset, value.RoleType);
			this._behaviorTypeFormatter.Serialize(ref buffer, ref offset, value.BehaviorType);
			// FrontID and MergePriority share _intFormatter, so only their position in the stream
			// tells them apart.
			this._intFormatter.Serialize(ref buffer, ref offset, value.FrontID);
			this._intFormatter.Serialize(ref buffer, ref offset, value.MergePriority);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ElveNo.AArmyGroupRole value)
		{
			// Not versioned?
			if (_versioningMap == null)
			{
				_aArmyGroupRoleTypeFormatter.Deserialize(buffer, ref offset, ref value.RoleType);
				_behaviorTypeFormatter.Deserialize(buffer, ref offset, ref value.BehaviorType);
				_intFormatter.Deserialize(buffer, ref offset, ref value.FrontID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.MergePriority);
				return;
			}

			// Versioned
			for (var i = 0; i < _versioningMap.Count; i++)
			{
				// Entries are consumed strictly in list order, which has to match the order the
				// members were stored in. Otherwise the bytes are read by the wrong formatter.
				var map = _versioningMap[i];

				// Skip stored member
				if (map.RuntimeIndex == -1)
				{
					map.SkipFormatter.Skip(buffer, ref offset);
					continue;
				}

				switch (map.RuntimeIndex)
				{
					// Member 'RoleType' of type ElveNo.AArmyGroupRoleType
					case 0:
						{
							_aArmyGroupRoleTypeFormatter.Deserialize(buffer, ref offset, ref value.RoleType);

							break;
						}

					// Member 'BehaviorType' of type ElveNo.BehaviorType
					case 1:
						{
							_behaviorTypeFormatter.Deserialize(buffer, ref offset, ref value.BehaviorType);

							break;
						}

					// Member 'FrontID' of type int
					case 2:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.FrontID);

							break;
						}

					// Member 'MergePriority' of type int
					case 3:
						{
							_intFormatter.Deserialize(buffer, ref offset, ref value.MergePriority);

							break;
						}

					default:
						// Reached for any RuntimeIndex other than -1 and 0 to 3. By then, earlier
						// members have already been written into value.
						throw new CerasException($"Unknown field mapping ID {map.RuntimeIndex} for type ElveNo.AArmyGroupRole");
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			// The throwaway instance is built without a constructor and dropped after the read.
			// Skip only moves the offset.
			ElveNo.AArmyGroupRole throwAway = (ElveNo.AArmyGroupRole)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AArmyGroupRole));
			Deserialize(buffer, ref offset, ref throwAway);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}

		private List<CpgVersioningMapEntry> _versioningMap = null;
		private IFormatter<ElveNo.AArmyGroupRoleType> _aArmyGroupRoleTypeFormatter;
		private IFormatter<ElveNo.BehaviorType> _behaviorTypeFormatter;
		private IFormatter<int> _intFormatter;
	}
}
