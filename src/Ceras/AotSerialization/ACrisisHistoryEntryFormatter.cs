/*
 * Turns an ACrisisHistoryEntry into bytes and back as five values in a fixed order: entry type,
 * turn count, charge delta, crisis name and source. Both string fields share one string formatter.
 * When SetMapping has stored a list, Deserialize walks that list instead of the fixed order,
 * reading the field each entry names or skipping data that no field takes. Skip runs a full
 * Deserialize into a throwaway object, so only offset advances.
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
	class ACrisisHistoryEntryFormatter : IFormatter<ACrisisHistoryEntry>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		/// <summary>
		/// Nothing in this class assigns these formatter fields, so each must be set before
		/// Serialize, Deserialize or Skip runs, or the first call through it fails.
		/// </summary>
		IFormatter<ACrisisHistoryEntryType> _aCrisisHistoryEntryTypeFormatter;
		IFormatter<System.Int32> _intFormatter;
		IFormatter<System.Single> _floatFormatter;
		IFormatter<System.String> _stringFormatter;

		/// <summary>
		/// The buffer is passed by reference so an inner formatter may hand back a different array,
		/// and offset ends just past the last written value.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ACrisisHistoryEntry value) {
			_aCrisisHistoryEntryTypeFormatter.Serialize(ref buffer, ref offset, value.EntryType);
			_intFormatter.Serialize(ref buffer, ref offset, value.TurnCount);
			_floatFormatter.Serialize(ref buffer, ref offset, value.ChargeDelta);
			_stringFormatter.Serialize(ref buffer, ref offset, value.CrisisName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Source);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ACrisisHistoryEntry value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_aCrisisHistoryEntryTypeFormatter.Deserialize(buffer, ref offset, ref value.EntryType);
				_intFormatter.Deserialize(buffer, ref offset, ref value.TurnCount);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.ChargeDelta);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.CrisisName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Source);
			}
			else { // We have versioning!
				// Entries are processed in the order the data was written. Fields that no entry
				// names keep whatever value they held on entry, and an empty list reads nothing.
				for (int i = 0; i < _versioningMap.Count; i++) {
					// Use a switch instead of delegates, so method calls can be inlined by the JIT  
					var versionEntry = _versioningMap[i];
					switch (versionEntry.RuntimeIndex) {
						case -1: // Type no longer exists -> Skip the data.
							versionEntry.SkipFormatter.Skip(buffer, ref offset);
							break;

						case 0:
							_aCrisisHistoryEntryTypeFormatter.Deserialize(buffer, ref offset, ref value.EntryType);
							break;

						case 1:
							_intFormatter.Deserialize(buffer, ref offset, ref value.TurnCount);
							break;

						case 2:
							_floatFormatter.Deserialize(buffer, ref offset, ref value.ChargeDelta);
							break;

						case 3:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.CrisisName);
							break;

						case 4:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Source);
							break;

						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.ACrisisHistoryEntry");
					}
				}

 			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			ACrisisHistoryEntry dummy = (ACrisisHistoryEntry)RuntimeHelpers.GetUninitializedObject(typeof(ACrisisHistoryEntry));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
