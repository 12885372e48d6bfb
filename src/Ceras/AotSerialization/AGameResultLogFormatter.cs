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
	/// Reads and writes an AGameResultLog as its entry list, MaxLogSize, NextEventID and GameID, in
	/// that order.
	/// </summary>
	class AGameResultLogFormatter : IFormatter<AGameResultLog>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		IFormatter<List<AGameResultLogEntry>> _list_AGameResultLogEntryFormatter;
		IFormatter<System.Int32> _intFormatter;
		IFormatter<System.String> _stringFormatter;

		/// <summary>
		/// Each entry in LogEntries is written by the list formatter in turn. MaxLogSize is stored
		/// as-is and is not checked against the list length here.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, AGameResultLog value) {
			_list_AGameResultLogEntryFormatter.Serialize(ref buffer, ref offset, value.LogEntries);
			_intFormatter.Serialize(ref buffer, ref offset, value.MaxLogSize);
			_intFormatter.Serialize(ref buffer, ref offset, value.NextEventID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.GameID);
		}

		/// <summary>
		/// Fills an existing non-null instance. With a mapping, fields that are absent from the
		/// stored data keep their current values.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref AGameResultLog value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_list_AGameResultLogEntryFormatter.Deserialize(buffer, ref offset, ref value.LogEntries);
				_intFormatter.Deserialize(buffer, ref offset, ref value.MaxLogSize);
				_intFormatter.Deserialize(buffer, ref offset, ref value.NextEventID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.GameID);
			}
			else { // We have versioning!
				// Entries must run in stored order. Each case advances the offset by one stored
				// field, and case -1 still consumes the bytes of a field that no longer exists.
				for (int i = 0; i < _versioningMap.Count; i++) {
					// Use a switch instead of delegates, so method calls can be inlined by the JIT  
					var versionEntry = _versioningMap[i];
					switch (versionEntry.RuntimeIndex) {
						case -1: // Type no longer exists -> Skip the data.
							versionEntry.SkipFormatter.Skip(buffer, ref offset);
							break;

						case 0:
							_list_AGameResultLogEntryFormatter.Deserialize(buffer, ref offset, ref value.LogEntries);
							break;

						case 1:
							_intFormatter.Deserialize(buffer, ref offset, ref value.MaxLogSize);
							break;

						case 2:
							_intFormatter.Deserialize(buffer, ref offset, ref value.NextEventID);
							break;

						case 3:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.GameID);
							break;

						// Only indexes 0..3 name fields of AGameResultLog. Any other index makes
						// the rest of the buffer unreadable, so loading throws.
						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.AGameResultLog");
					}
				}

 			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			AGameResultLog dummy = (AGameResultLog)RuntimeHelpers.GetUninitializedObject(typeof(AGameResultLog));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
