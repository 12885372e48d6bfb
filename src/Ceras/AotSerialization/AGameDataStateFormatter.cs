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
	/// Reads and writes an AGameDataState as its three lists in name order: Buffs, FloatState,
	/// StringState.
	/// </summary>
	class AGameDataStateFormatter : IFormatter<AGameDataState>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		private IFormatter<List<global::ElveNo.ABuffState>> _list_ABuffStateFormatter;
		private IFormatter<List<global::ElveNo.AGameDataEntry>> _list_AGameDataEntryFormatter;
		private IFormatter<List<global::ElveNo.AGameDataStringEntry>> _list_AGameDataStringEntryFormatter;

		/// <summary>
		/// Each list is written whole, with its entries, before the next one.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, AGameDataState value) {
			_list_ABuffStateFormatter.Serialize(ref buffer, ref offset, value.Buffs);
			_list_AGameDataEntryFormatter.Serialize(ref buffer, ref offset, value.FloatState);
			_list_AGameDataStringEntryFormatter.Serialize(ref buffer, ref offset, value.StringState);
		}

		/// <summary>
		/// Needs a non-null instance. The stored lists replace the ones the constructor created.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref AGameDataState value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_list_ABuffStateFormatter.Deserialize(buffer, ref offset, ref value.Buffs);
				_list_AGameDataEntryFormatter.Deserialize(buffer, ref offset, ref value.FloatState);
				_list_AGameDataStringEntryFormatter.Deserialize(buffer, ref offset, ref value.StringState);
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
							_list_ABuffStateFormatter.Deserialize(buffer, ref offset, ref value.Buffs);
							break;

						case 1:
							_list_AGameDataEntryFormatter.Deserialize(buffer, ref offset, ref value.FloatState);
							break;

						case 2:
							_list_AGameDataStringEntryFormatter.Deserialize(buffer, ref offset, ref value.StringState);
							break;

						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.AGameDataState");
					}
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			AGameDataState dummy = (AGameDataState)RuntimeHelpers.GetUninitializedObject(typeof(AGameDataState));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
