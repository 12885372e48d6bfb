/*
 * Writes an AGameResultLogEntry as nine values in a fixed order: its entry type, five integers
 * (event ID, player number, target player, turn, visible players) and three payload strings.
 * Deserialize mirrors that order when no versioning map is set. With a map, it reads or skips one
 * stored value per entry, chosen by the entry's RuntimeIndex. The shared int and string formatters
 * each serve several fields, and SetMapping is the only method that changes which path Deserialize
 * takes.
 */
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
	class AGameResultLogEntryFormatter : IFormatter<AGameResultLogEntry>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		IFormatter<ResultLogEntryType> _resultLogEntryTypeFormatter;
		IFormatter<System.Int32> _intFormatter;
		IFormatter<System.String> _stringFormatter;

		/// <summary>
		/// The order here defines the layout. The fast-path reads below and the case numbers in the
		/// versioned loop both count fields in this order, so a field added or moved here must be
		/// added or moved in both places too.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, AGameResultLogEntry value) {
			_resultLogEntryTypeFormatter.Serialize(ref buffer, ref offset, value.EntryType);
			_intFormatter.Serialize(ref buffer, ref offset, value.EventID);
			_intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
			_intFormatter.Serialize(ref buffer, ref offset, value.TargetPlayer);
			_intFormatter.Serialize(ref buffer, ref offset, value.Turn);
			_intFormatter.Serialize(ref buffer, ref offset, value.VisiblePlayers);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Payload1);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Payload2);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Payload3);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref AGameResultLogEntry value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_resultLogEntryTypeFormatter.Deserialize(buffer, ref offset, ref value.EntryType);
				_intFormatter.Deserialize(buffer, ref offset, ref value.EventID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
				_intFormatter.Deserialize(buffer, ref offset, ref value.TargetPlayer);
				_intFormatter.Deserialize(buffer, ref offset, ref value.Turn);
				_intFormatter.Deserialize(buffer, ref offset, ref value.VisiblePlayers);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Payload1);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Payload2);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Payload3);
			}
			else { // We have versioning!
				// Example: a map whose RuntimeIndex values are 0, -1, 2 reads EntryType, skips one
				// stored value with that entry's SkipFormatter, then reads PlayerNum; EventID,
				// TargetPlayer and the rest stay as they were.
				for (int i = 0; i < _versioningMap.Count; i++) {
					// Use a switch instead of delegates, so method calls can be inlined by the JIT  
					var versionEntry = _versioningMap[i];
					switch (versionEntry.RuntimeIndex) {
						case -1: // Type no longer exists -> Skip the data.
							versionEntry.SkipFormatter.Skip(buffer, ref offset);
							break;

						case 0:
							_resultLogEntryTypeFormatter.Deserialize(buffer, ref offset, ref value.EntryType);
							break;

						case 1:
							_intFormatter.Deserialize(buffer, ref offset, ref value.EventID);
							break;

						case 2:
							_intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
							break;

						case 3:
							_intFormatter.Deserialize(buffer, ref offset, ref value.TargetPlayer);
							break;

						case 4:
							_intFormatter.Deserialize(buffer, ref offset, ref value.Turn);
							break;

						case 5:
							_intFormatter.Deserialize(buffer, ref offset, ref value.VisiblePlayers);
							break;

						case 6:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Payload1);
							break;

						case 7:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Payload2);
							break;

						case 8:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Payload3);
							break;

						// An index outside -1 to 8 stops deserialization with an exception naming
						// the type, so the following bytes are not read into the wrong field.
						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.AGameResultLogEntry");
					}
				}

 			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			// Skip costs as much as a normal Deserialize, because it reads every mapped field into
			// this discarded object.
			AGameResultLogEntry dummy = (AGameResultLogEntry)RuntimeHelpers.GetUninitializedObject(typeof(AGameResultLogEntry));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
