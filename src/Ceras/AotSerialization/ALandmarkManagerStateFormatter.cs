/*
 * Saves and restores an ALandmarkManagerState as four lists: placed landmark keys as integers,
 * then active expedition keys, active expedition values and placed landmark values as strings.
 * Keys and values travel as separate lists; this formatter writes and reads them in turn and does
 * not check that their lengths match. Deserialize uses the fixed order unless SetMapping has
 * stored a map, in which case each map entry picks the list to read or skips stored data.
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
	class ALandmarkManagerStateFormatter : IFormatter<ALandmarkManagerState>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		IFormatter<List<System.Int32>> _list_intFormatter;
		IFormatter<List<System.String>> _list_stringFormatter;

		/// <summary>
		/// PlacedLandmarkValues is written last, after both expedition lists rather than next to
		/// PlacedLandmarkKeys; the read order and case 3 below depend on this position.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ALandmarkManagerState value) {
			_list_intFormatter.Serialize(ref buffer, ref offset, value.PlacedLandmarkKeys);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.ActiveExpeditionKeys);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.ActiveExpeditionValues);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.PlacedLandmarkValues);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ALandmarkManagerState value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				// Each list field is passed by ref, so the list formatter can replace it with the
				// list it reads.
				_list_intFormatter.Deserialize(buffer, ref offset, ref value.PlacedLandmarkKeys);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActiveExpeditionKeys);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActiveExpeditionValues);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.PlacedLandmarkValues);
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
							_list_intFormatter.Deserialize(buffer, ref offset, ref value.PlacedLandmarkKeys);
							break;

						case 1:
							_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActiveExpeditionKeys);
							break;

						case 2:
							_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActiveExpeditionValues);
							break;

						case 3:
							_list_stringFormatter.Deserialize(buffer, ref offset, ref value.PlacedLandmarkValues);
							break;

						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.ALandmarkManagerState");
					}
				}

 			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			// This new ALandmarkManagerState serves only as a target for the lists read while
			// skipping, and is dropped afterwards.
			ALandmarkManagerState dummy = new ALandmarkManagerState();
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
