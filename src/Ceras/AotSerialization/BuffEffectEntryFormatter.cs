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
	/// Reads and writes a BuffEffectEntry as ModifierType, DisplayAsPercentage, Modifier and Key.
	/// </summary>
	class BuffEffectEntryFormatter : IFormatter<BuffEffectEntry>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		private IFormatter<global::ElveNo.GameDataModifierType> _gameDataModifierTypeFormatter;
		private IFormatter<bool> _boolFormatter;
		private IFormatter<float> _floatFormatter;
		private IFormatter<string> _stringFormatter;

		/// <summary>
		/// One field per formatter, so the order only has to match the reading side.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, BuffEffectEntry value) {
			_gameDataModifierTypeFormatter.Serialize(ref buffer, ref offset, value.ModifierType);
			_boolFormatter.Serialize(ref buffer, ref offset, value.DisplayAsPercentage);
			_floatFormatter.Serialize(ref buffer, ref offset, value.Modifier);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Key);
		}

		/// <summary>
		/// Needs a non-null instance, which the parameterless constructor provides.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref BuffEffectEntry value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_gameDataModifierTypeFormatter.Deserialize(buffer, ref offset, ref value.ModifierType);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.DisplayAsPercentage);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.Modifier);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Key);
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
							_gameDataModifierTypeFormatter.Deserialize(buffer, ref offset, ref value.ModifierType);
							break;

						case 1:
							_boolFormatter.Deserialize(buffer, ref offset, ref value.DisplayAsPercentage);
							break;

						case 2:
							_floatFormatter.Deserialize(buffer, ref offset, ref value.Modifier);
							break;

						case 3:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Key);
							break;

						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.BuffEffectEntry");
					}
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			BuffEffectEntry dummy = (BuffEffectEntry)RuntimeHelpers.GetUninitializedObject(typeof(BuffEffectEntry));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
