/*
 * Encodes an ACombatCapture as thirty-one members written one after another, grouped by type
 * rather than by meaning: the current round, tile coordinate, unit data dictionary and a flag,
 * then the round list, eight ints, six floats and twelve strings. Deserialize reads them back in
 * the same order. Once SetMapping has stored a versioning map, it reads in the order the map lists
 * instead, skipping some stored items. Skip decodes into a fresh instance and drops it, so its
 * only effect is moving the offset past one capture.
 */
using System.Collections.Generic;
using Ceras.Formatters;
using Ceras.Helpers;
using Ceras.Exceptions;
using Ceras;
using ElveNo;
namespace Ceras.AotSerialization
{
	internal class ACombatCaptureFormatter : IFormatter<ACombatCapture>, IFormatter, IGeneratedFormatter
	{
		/// <summary>
		/// When null, the stored bytes are assumed to match Serialize's order exactly. When set,
		/// each entry describes one stored item in sequence and names the member (0 to 30) it
		/// feeds, or -1 when the item must be stepped over.
		/// </summary>
		private List<global::Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
		/// <summary>
		/// Each formatter field must hold an instance before Serialize or Deserialize runs. Several
		/// members share one formatter, such as the eight ints on _intFormatter.
		/// </summary>
		private IFormatter<global::ElveNo.ACombatCaptureRound> _aCombatCaptureRoundFormatter;
		private IFormatter<global::ElveNo.ATileCoord> _aTileCoordFormatter;
		private IFormatter<global::ElveNo.SerializableDictionary<string, global::ElveNo.ACombatProxyStaticData>> _serializableDictionary_string_ACombatProxyStaticDataFormatter;
		private IFormatter<bool> _boolFormatter;
		private IFormatter<List<global::ElveNo.ACombatCaptureRound>> _list_ACombatCaptureRoundFormatter;
		private IFormatter<int> _intFormatter;
		private IFormatter<float> _floatFormatter;
		private IFormatter<string> _stringFormatter;

		/// <summary>
		/// Each call appends at offset and advances it. Buffer is passed by ref so a nested
		/// formatter can swap in a larger array, which means callers must read the buffer variable
		/// after this returns rather than keep an earlier reference.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ACombatCapture value)
		{
			_aCombatCaptureRoundFormatter.Serialize(ref buffer, ref offset, value.CurrentRound);
			_aTileCoordFormatter.Serialize(ref buffer, ref offset, value.TileCoord);
			_serializableDictionary_string_ACombatProxyStaticDataFormatter.Serialize(ref buffer, ref offset, value.UnitStaticDataDict);
			_boolFormatter.Serialize(ref buffer, ref offset, value.IncludeAirRounds);
			_list_ACombatCaptureRoundFormatter.Serialize(ref buffer, ref offset, value.Rounds);
			// The int, float and string runs below are each ordered by member name. Their position
			// in this sequence is also each member's index in the versioned switch: AttackerPlayer
			// is 5, WinningPlayer is 12.
			_intFormatter.Serialize(ref buffer, ref offset, value.AttackerPlayer);
			_intFormatter.Serialize(ref buffer, ref offset, value.AttackerPlayerSubtype);
			_intFormatter.Serialize(ref buffer, ref offset, value.DefenderEraIndex);
			_intFormatter.Serialize(ref buffer, ref offset, value.DefenderPlayer);
			_intFormatter.Serialize(ref buffer, ref offset, value.DefenderPlayerSubtype);
			_intFormatter.Serialize(ref buffer, ref offset, value.ID);
			_intFormatter.Serialize(ref buffer, ref offset, value.TurnNumber);
			_intFormatter.Serialize(ref buffer, ref offset, value.WinningPlayer);
			_floatFormatter.Serialize(ref buffer, ref offset, value.FortificationBonus);
			_floatFormatter.Serialize(ref buffer, ref offset, value.RiverCrossingBonus);
			_floatFormatter.Serialize(ref buffer, ref offset, value.TacticsModifierAttacker);
			_floatFormatter.Serialize(ref buffer, ref offset, value.TacticsModifierDefender);
			_floatFormatter.Serialize(ref buffer, ref offset, value.TacticsValueAttacker);
			_floatFormatter.Serialize(ref buffer, ref offset, value.TacticsValueDefender);
			_stringFormatter.Serialize(ref buffer, ref offset, value.AttackerArmyName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.AttackerLeader);
			_stringFormatter.Serialize(ref buffer, ref offset, value.AttackerLeaderDisplayName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.AttackerPlayerName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.BattleContext);
			_stringFormatter.Serialize(ref buffer, ref offset, value.BattleName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.BattleYear);
			_stringFormatter.Serialize(ref buffer, ref offset, value.DefenderArmyName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.DefenderLeader);
			_stringFormatter.Serialize(ref buffer, ref offset, value.DefenderLeaderDisplayName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.DefenderPlayerName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.TerrainType);
		}

		/// <summary>
		/// Fills the fields of the value passed in rather than creating a new one, so the caller
		/// supplies the instance. Offset ends just past the last item read, and if a nested
		/// formatter throws, offset has already moved past whatever was read before it.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref ACombatCapture value)
		{
			// Without a map the thirty-one reads must mirror Serialize call for call; one out of
			// place shifts every later member onto the wrong bytes.
			if (_versioningMap == null)
			{
				_aCombatCaptureRoundFormatter.Deserialize(buffer, ref offset, ref value.CurrentRound);
				_aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TileCoord);
				_serializableDictionary_string_ACombatProxyStaticDataFormatter.Deserialize(buffer, ref offset, ref value.UnitStaticDataDict);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.IncludeAirRounds);
				_list_ACombatCaptureRoundFormatter.Deserialize(buffer, ref offset, ref value.Rounds);
				_intFormatter.Deserialize(buffer, ref offset, ref value.AttackerPlayer);
				_intFormatter.Deserialize(buffer, ref offset, ref value.AttackerPlayerSubtype);
				_intFormatter.Deserialize(buffer, ref offset, ref value.DefenderEraIndex);
				_intFormatter.Deserialize(buffer, ref offset, ref value.DefenderPlayer);
				_intFormatter.Deserialize(buffer, ref offset, ref value.DefenderPlayerSubtype);
				_intFormatter.Deserialize(buffer, ref offset, ref value.ID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.TurnNumber);
				_intFormatter.Deserialize(buffer, ref offset, ref value.WinningPlayer);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.FortificationBonus);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.RiverCrossingBonus);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.TacticsModifierAttacker);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.TacticsModifierDefender);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.TacticsValueAttacker);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.TacticsValueDefender);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.AttackerArmyName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.AttackerLeader);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.AttackerLeaderDisplayName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.AttackerPlayerName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.BattleContext);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.BattleName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.BattleYear);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.DefenderArmyName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.DefenderLeader);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.DefenderLeaderDisplayName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.DefenderPlayerName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.TerrainType);
			}
			else
			{
				// Entries are handled strictly in list order because each one consumes the next
				// stored item. Example: a map of RuntimeIndex 10, -1, 11 reads ID, steps over one
				// item the current type has no member for, then reads TurnNumber, and leaves the
				// other twenty-eight members untouched.
				for (int i = 0; i < _versioningMap.Count; i++)
				{
					global::Ceras.CPG.CpgVersioningMapEntry cpgVersioningMapEntry = _versioningMap[i];
					switch (cpgVersioningMapEntry.RuntimeIndex)
					{
					// -1 marks stored data with no current member. The entry's own SkipFormatter
					// knows that item's encoding, so the offset stays aligned for the entries
					// after it.
					case -1:
						cpgVersioningMapEntry.SkipFormatter.Skip(buffer, ref offset);
						break;
					case 0:
						_aCombatCaptureRoundFormatter.Deserialize(buffer, ref offset, ref value.CurrentRound);
						break;
					case 1:
						_aTileCoordFormatter.Deserialize(buffer, ref offset, ref value.TileCoord);
						break;
					case 2:
						_serializableDictionary_string_ACombatProxyStaticDataFormatter.Deserialize(buffer, ref offset, ref value.UnitStaticDataDict);
						break;
					case 3:
						_boolFormatter.Deserialize(buffer, ref offset, ref value.IncludeAirRounds);
						break;
					case 4:
						_list_ACombatCaptureRoundFormatter.Deserialize(buffer, ref offset, ref value.Rounds);
						break;
					case 5:
						_intFormatter.Deserialize(buffer, ref offset, ref value.AttackerPlayer);
						break;
					case 6:
						_intFormatter.Deserialize(buffer, ref offset, ref value.AttackerPlayerSubtype);
						break;
					case 7:
						_intFormatter.Deserialize(buffer, ref offset, ref value.DefenderEraIndex);
						break;
					case 8:
						_intFormatter.Deserialize(buffer, ref offset, ref value.DefenderPlayer);
						break;
					case 9:
						_intFormatter.Deserialize(buffer, ref offset, ref value.DefenderPlayerSubtype);
						break;
					case 10:
						_intFormatter.Deserialize(buffer, ref offset, ref value.ID);
						break;
					case 11:
						_intFormatter.Deserialize(buffer, ref offset, ref value.TurnNumber);
						break;
					case 12:
						_intFormatter.Deserialize(buffer, ref offset, ref value.WinningPlayer);
						break;
					case 13:
						_floatFormatter.Deserialize(buffer, ref offset, ref value.FortificationBonus);
						break;
					case 14:
						_floatFormatter.Deserialize(buffer, ref offset, ref value.RiverCrossingBonus);
						break;
					case 15:
						_floatFormatter.Deserialize(buffer, ref offset, ref value.TacticsModifierAttacker);
						break;
					case 16:
						_floatFormatter.Deserialize(buffer, ref offset, ref value.TacticsModifierDefender);
						break;
					case 17:
						_floatFormatter.Deserialize(buffer, ref offset, ref value.TacticsValueAttacker);
						break;
					case 18:
						_floatFormatter.Deserialize(buffer, ref offset, ref value.TacticsValueDefender);
						break;
					case 19:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.AttackerArmyName);
						break;
					case 20:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.AttackerLeader);
						break;
					case 21:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.AttackerLeaderDisplayName);
						break;
					case 22:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.AttackerPlayerName);
						break;
					case 23:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.BattleContext);
						break;
					case 24:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.BattleName);
						break;
					case 25:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.BattleYear);
						break;
					case 26:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.DefenderArmyName);
						break;
					case 27:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.DefenderLeader);
						break;
					case 28:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.DefenderLeaderDisplayName);
						break;
					case 29:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.DefenderPlayerName);
						break;
					case 30:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.TerrainType);
						break;
					// Reached only if an entry names an index outside -1 to 30. The read stops
					// here, with offset left wherever the previous entries advanced it.
					default:
						throw new CerasException(string.Format("Unknown field mapping ID {0} for type {1}", cpgVersioningMapEntry.RuntimeIndex, "ElveNo.ACombatCapture"));
					}
				}
			}
		}

		/// <summary>
		/// The scratch instance is built with its parameterless constructor and then discarded.
		/// Going through Deserialize means skipping obeys the current versioning map as well.
		/// </summary>
		public void Skip(byte[] buffer, ref int offset)
		{
			ACombatCapture value = new ACombatCapture();
			Deserialize(buffer, ref offset, ref value);
		}

		/// <summary>
		/// The map is stored by reference and applies to every later Deserialize and Skip on this
		/// formatter. Passing null restores plain fixed-order reading.
		/// </summary>
		public void SetMapping(List<global::Ceras.CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}
}
