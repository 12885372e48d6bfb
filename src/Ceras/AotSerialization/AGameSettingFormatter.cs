/*
 * Serializes an AGameSetting as four strings in order (card ID, deck ID, setting ID and setting
 * value), all through one string formatter. It reads them back either in that order or as directed
 * by a versioning map set through SetMapping. Skip consumes one stored setting by deserializing it
 * into a discarded instance.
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
	class AGameSettingFormatter : IFormatter<AGameSetting>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		IFormatter<System.String> _stringFormatter;

		public void Serialize(ref byte[] buffer, ref int offset, AGameSetting value) {
			_stringFormatter.Serialize(ref buffer, ref offset, value.CardID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.DeckID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.SettingID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.SettingValue);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref AGameSetting value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_stringFormatter.Deserialize(buffer, ref offset, ref value.CardID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.DeckID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.SettingID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.SettingValue);
			}
			else { // We have versioning!
				for (int i = 0; i < _versioningMap.Count; i++) {
					// Use a switch instead of delegates, so method calls can be inlined by the JIT  
					var versionEntry = _versioningMap[i];
					// Each entry's RuntimeIndex names the field to fill, 0 to 3 in write order.
					// For example, indices 3, 0 fill SettingValue and then CardID, leaving DeckID
					// and SettingID untouched.
					switch (versionEntry.RuntimeIndex) {
						case -1: // Type no longer exists -> Skip the data.
							versionEntry.SkipFormatter.Skip(buffer, ref offset);
							break;

						case 0:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.CardID);
							break;

						case 1:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.DeckID);
							break;

						case 2:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.SettingID);
							break;

						case 3:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.SettingValue);
							break;

						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.AGameSetting");
					}
				}

 			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			// Here the throwaway instance is built with new rather than left uninitialized, so a
			// parameterless AGameSetting constructor runs first; the values read over it are
			// discarded.
			AGameSetting dummy = new AGameSetting();
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
