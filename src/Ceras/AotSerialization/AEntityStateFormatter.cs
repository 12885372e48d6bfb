using System;
using System.Collections.Generic;
using Ceras;
using Ceras.Formatters;
using Ceras.Helpers;
using Ceras.Resolvers;
using Ceras.Exceptions;
using Ceras.Memory;
using Ceras.CPG;
using System.Runtime.CompilerServices;
using ElveNo;
using ArraySerializationHelper = Ceras.Helpers.GeneratorArraySerializationHelper;

namespace Ceras.AotSerialization {
	/// <summary>
	/// Reads and writes an AEntityState, the saved form of one map entity, as fifteen fields ordered
	/// by type and then by name: the two decks, game data, tile state, faction, IsRemoved, the road
	/// coordinates, the tags, three ints and four strings.
	/// </summary>
	class AEntityStateFormatter : IFormatter<AEntityState>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		private IFormatter<global::ElveNo.ADeck> _aDeckFormatter;
		private IFormatter<global::ElveNo.AGameDataState> _aGameDataStateFormatter;
		private IFormatter<global::ElveNo.ATileState> _aTileStateFormatter;
		private IFormatter<global::ElveNo.EntityFaction> _entityFactionFormatter;
		private IFormatter<bool> _boolFormatter;
		private IFormatter<HashSet<int>> _hashSet_intFormatter;
		private IFormatter<List<string>> _list_stringFormatter;
		private IFormatter<int> _intFormatter;
		private IFormatter<string> _stringFormatter;

		/// <summary>
		/// Attachments and CombatDeck go through the deck reference formatter, so a deck shared with the
		/// managed deck list is written once and read back as the same object.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, AEntityState value) {
			_aDeckFormatter.Serialize(ref buffer, ref offset, value.Attachments);
			_aDeckFormatter.Serialize(ref buffer, ref offset, value.CombatDeck);
			_aGameDataStateFormatter.Serialize(ref buffer, ref offset, value.GameDataState);
			_aTileStateFormatter.Serialize(ref buffer, ref offset, value.TileState);
			_entityFactionFormatter.Serialize(ref buffer, ref offset, value.Faction);
			_boolFormatter.Serialize(ref buffer, ref offset, value.IsRemoved);
			_hashSet_intFormatter.Serialize(ref buffer, ref offset, value.TrackedRoadCoords);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.Tags);
			_intFormatter.Serialize(ref buffer, ref offset, value.InstanceID);
			_intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
			_intFormatter.Serialize(ref buffer, ref offset, value.UnitLayer);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Location);
			_stringFormatter.Serialize(ref buffer, ref offset, value.OriginCoord);
			_stringFormatter.Serialize(ref buffer, ref offset, value.PrefabName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.TypeID);
		}

		/// <summary>
		/// Needs a non-null instance. InstanceID, PlayerNum and UnitLayer share the int formatter, and the
		/// four strings share the string formatter, so only their position keeps them apart.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref AEntityState value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_aDeckFormatter.Deserialize(buffer, ref offset, ref value.Attachments);
				_aDeckFormatter.Deserialize(buffer, ref offset, ref value.CombatDeck);
				_aGameDataStateFormatter.Deserialize(buffer, ref offset, ref value.GameDataState);
				_aTileStateFormatter.Deserialize(buffer, ref offset, ref value.TileState);
				_entityFactionFormatter.Deserialize(buffer, ref offset, ref value.Faction);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.IsRemoved);
				_hashSet_intFormatter.Deserialize(buffer, ref offset, ref value.TrackedRoadCoords);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.Tags);
				_intFormatter.Deserialize(buffer, ref offset, ref value.InstanceID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
				_intFormatter.Deserialize(buffer, ref offset, ref value.UnitLayer);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Location);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.OriginCoord);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.PrefabName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.TypeID);
			}
			else { // We have versioning!
				for (int i = 0; i < _versioningMap.Count; i++) {
					// Use a switch instead of delegates, so method calls can be inlined by the JIT
					var versionEntry = _versioningMap[i];
					switch (versionEntry.RuntimeIndex) {
						case -1: // Type no longer exists -> Skip the data.
							versionEntry.SkipFormatter.Skip(buffer, ref offset);
							break;

						case 0:
							_aDeckFormatter.Deserialize(buffer, ref offset, ref value.Attachments);
							break;

						case 1:
							_aDeckFormatter.Deserialize(buffer, ref offset, ref value.CombatDeck);
							break;

						case 2:
							_aGameDataStateFormatter.Deserialize(buffer, ref offset, ref value.GameDataState);
							break;

						case 3:
							_aTileStateFormatter.Deserialize(buffer, ref offset, ref value.TileState);
							break;

						case 4:
							_entityFactionFormatter.Deserialize(buffer, ref offset, ref value.Faction);
							break;

						case 5:
							_boolFormatter.Deserialize(buffer, ref offset, ref value.IsRemoved);
							break;

						case 6:
							_hashSet_intFormatter.Deserialize(buffer, ref offset, ref value.TrackedRoadCoords);
							break;

						case 7:
							_list_stringFormatter.Deserialize(buffer, ref offset, ref value.Tags);
							break;

						case 8:
							_intFormatter.Deserialize(buffer, ref offset, ref value.InstanceID);
							break;

						case 9:
							_intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
							break;

						case 10:
							_intFormatter.Deserialize(buffer, ref offset, ref value.UnitLayer);
							break;

						case 11:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Location);
							break;

						case 12:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.OriginCoord);
							break;

						case 13:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.PrefabName);
							break;

						case 14:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.TypeID);
							break;

						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.AEntityState");
					}
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			AEntityState dummy = (AEntityState)RuntimeHelpers.GetUninitializedObject(typeof(AEntityState));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
