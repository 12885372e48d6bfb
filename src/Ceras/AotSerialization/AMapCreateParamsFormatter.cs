/*
 * Converts an AMapCreateParams to and from bytes as twelve values: two flags, lists of biome
 * parameters, game settings and player setups, the height, seed and width integers, and four
 * strings. The list formatters are typed by element, so each list's items are the ABiomeDataParam,
 * AGameSetting and APlayerSetupState types. Deserialize reads the twelve values in write order
 * when no versioning map is set. With a map, it fills or skips fields entry by entry, and Skip
 * drives Deserialize to consume one stored value.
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
	class AMapCreateParamsFormatter : IFormatter<AMapCreateParams>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		/// <summary>
		/// Each field serves every member of its type: _intFormatter handles Height, Seed and
		/// Width, _stringFormatter the four strings, and _boolFormatter both flags. Nothing here
		/// assigns any of the six, so all must be set before use.
		/// </summary>
		IFormatter<System.Boolean> _boolFormatter;
		IFormatter<List<ABiomeDataParam>> _list_ABiomeDataParamFormatter;
		IFormatter<List<AGameSetting>> _list_AGameSettingFormatter;
		IFormatter<List<APlayerSetupState>> _list_APlayerSetupStateFormatter;
		IFormatter<System.Int32> _intFormatter;
		IFormatter<System.String> _stringFormatter;

		public void Serialize(ref byte[] buffer, ref int offset, AMapCreateParams value) {
			_boolFormatter.Serialize(ref buffer, ref offset, value.TestMode);
			_boolFormatter.Serialize(ref buffer, ref offset, value.UseHotseatSave);
			_list_ABiomeDataParamFormatter.Serialize(ref buffer, ref offset, value.BiomeParams);
			_list_AGameSettingFormatter.Serialize(ref buffer, ref offset, value.GameSettings);
			_list_APlayerSetupStateFormatter.Serialize(ref buffer, ref offset, value.PlayerSetup);
			// Height comes before Width, with Seed between them; the fast path and cases 5 to 7
			// read them back in the same order.
			_intFormatter.Serialize(ref buffer, ref offset, value.Height);
			_intFormatter.Serialize(ref buffer, ref offset, value.Seed);
			_intFormatter.Serialize(ref buffer, ref offset, value.Width);
			_stringFormatter.Serialize(ref buffer, ref offset, value.AdvancedStart);
			_stringFormatter.Serialize(ref buffer, ref offset, value.BiomeSetID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.CreationBuildVer);
			_stringFormatter.Serialize(ref buffer, ref offset, value.SizeID);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref AMapCreateParams value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_boolFormatter.Deserialize(buffer, ref offset, ref value.TestMode);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.UseHotseatSave);
				// The list fields are read by ref, so the list formatter may leave a different
				// list instance in the field than the one it held.
				_list_ABiomeDataParamFormatter.Deserialize(buffer, ref offset, ref value.BiomeParams);
				_list_AGameSettingFormatter.Deserialize(buffer, ref offset, ref value.GameSettings);
				_list_APlayerSetupStateFormatter.Deserialize(buffer, ref offset, ref value.PlayerSetup);
				_intFormatter.Deserialize(buffer, ref offset, ref value.Height);
				_intFormatter.Deserialize(buffer, ref offset, ref value.Seed);
				_intFormatter.Deserialize(buffer, ref offset, ref value.Width);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.AdvancedStart);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.BiomeSetID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.CreationBuildVer);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.SizeID);
			}
			else { // We have versioning!
				// Example: a map with RuntimeIndex values 7, 5, -1 reads Width, then Height, then
				// skips one stored value; the other nine fields keep their prior contents.
				for (int i = 0; i < _versioningMap.Count; i++) {
					// Use a switch instead of delegates, so method calls can be inlined by the JIT  
					var versionEntry = _versioningMap[i];
					switch (versionEntry.RuntimeIndex) {
						case -1: // Type no longer exists -> Skip the data.
							versionEntry.SkipFormatter.Skip(buffer, ref offset);
							break;

						case 0:
							_boolFormatter.Deserialize(buffer, ref offset, ref value.TestMode);
							break;

						case 1:
							_boolFormatter.Deserialize(buffer, ref offset, ref value.UseHotseatSave);
							break;

						case 2:
							_list_ABiomeDataParamFormatter.Deserialize(buffer, ref offset, ref value.BiomeParams);
							break;

						case 3:
							_list_AGameSettingFormatter.Deserialize(buffer, ref offset, ref value.GameSettings);
							break;

						case 4:
							_list_APlayerSetupStateFormatter.Deserialize(buffer, ref offset, ref value.PlayerSetup);
							break;

						case 5:
							_intFormatter.Deserialize(buffer, ref offset, ref value.Height);
							break;

						case 6:
							_intFormatter.Deserialize(buffer, ref offset, ref value.Seed);
							break;

						case 7:
							_intFormatter.Deserialize(buffer, ref offset, ref value.Width);
							break;

						case 8:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.AdvancedStart);
							break;

						case 9:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.BiomeSetID);
							break;

						case 10:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.CreationBuildVer);
							break;

						case 11:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.SizeID);
							break;

						// Any index above 11 or below -1 ends the read with a CerasException that
						// names the type.
						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.AMapCreateParams");
					}
				}

 			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			// GetUninitializedObject gives Skip a target without running any AMapCreateParams
			// constructor, and the object is discarded once its fields have been read.
			AMapCreateParams dummy = (AMapCreateParams)RuntimeHelpers.GetUninitializedObject(typeof(AMapCreateParams));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
