/*
 * Reads and writes an ABiomeDataParam as its float Value followed by its string ID, through two
 * inner formatters that must be set before any call. Deserialize either reads that fixed order
 * directly or, once SetMapping has stored a non-null list, follows that list entry by entry. Skip
 * reuses Deserialize to step past one stored value.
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
	class ABiomeDataParamFormatter : IFormatter<ABiomeDataParam>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		IFormatter<System.Single> _floatFormatter;
		IFormatter<System.String> _stringFormatter;

		/// <summary>
		/// Value is written before ID, and the fast path of Deserialize reads them in the same
		/// order, so swapping these two lines would misread data written before the change.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ABiomeDataParam value) {
			_floatFormatter.Serialize(ref buffer, ref offset, value.Value);
			_stringFormatter.Serialize(ref buffer, ref offset, value.ID);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ABiomeDataParam value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_floatFormatter.Deserialize(buffer, ref offset, ref value.Value);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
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
							_floatFormatter.Deserialize(buffer, ref offset, ref value.Value);
							break;

						// Case numbers follow the write order in Serialize: 0 is Value, 1 is ID.
						case 1:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
							break;

						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.ABiomeDataParam");
					}
				}

 			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			// Deserialize needs an instance to write into, and GetUninitializedObject gives one
			// without running a constructor; the object is thrown away, so only offset moves
			// forward.
			ABiomeDataParam dummy = (ABiomeDataParam)RuntimeHelpers.GetUninitializedObject(typeof(ABiomeDataParam));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
