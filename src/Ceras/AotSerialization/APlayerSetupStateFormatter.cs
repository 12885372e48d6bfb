/*
 * Reads and writes an APlayerSetupState as seventeen values in a fixed order: the player type, two
 * flags, a list of startup bonus strings, two integers, ten strings and finally an unsigned 64-bit
 * PlatformID. One string formatter carries all ten string fields, so only their position in the
 * data tells them apart. Without a versioning map, Deserialize follows that order. Otherwise, each
 * map entry's RuntimeIndex names which field receives the next stored value, or is -1 to skip it.
 * Skip reads one value into a discarded object.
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
	class APlayerSetupStateFormatter : IFormatter<APlayerSetupState>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		/// <summary>
		/// Nothing in this class assigns these six inner formatters, so each must be set before
		/// use, or the first field that goes through an unset one fails.
		/// </summary>
		IFormatter<APlayerType> _aPlayerTypeFormatter;
		IFormatter<System.Boolean> _boolFormatter;
		IFormatter<List<System.String>> _list_stringFormatter;
		IFormatter<System.Int32> _intFormatter;
		IFormatter<System.String> _stringFormatter;
		IFormatter<System.UInt64> _ulongFormatter;

		/// <summary>
		/// The write order here is the layout. The fast path reads in the same order, and case
		/// numbers 0 to 16 count these lines top to bottom, so inserting a field anywhere but the
		/// end shifts every later case number.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, APlayerSetupState value) {
			_aPlayerTypeFormatter.Serialize(ref buffer, ref offset, value.PlayerType);
			_boolFormatter.Serialize(ref buffer, ref offset, value.IsCustomNation);
			_boolFormatter.Serialize(ref buffer, ref offset, value.IsSplinterNation);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.StartupBonuses);
			_intFormatter.Serialize(ref buffer, ref offset, value.AIDifficulty);
			_intFormatter.Serialize(ref buffer, ref offset, value.ColorProfileIndex);
			_stringFormatter.Serialize(ref buffer, ref offset, value.CityNameCollection);
			_stringFormatter.Serialize(ref buffer, ref offset, value.ConfigID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Flag);
			_stringFormatter.Serialize(ref buffer, ref offset, value.NationName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Personality);
			_stringFormatter.Serialize(ref buffer, ref offset, value.PlayerName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.PublicSaveInfoURL);
			_stringFormatter.Serialize(ref buffer, ref offset, value.PublicSaveURL);
			_stringFormatter.Serialize(ref buffer, ref offset, value.SplinterPlayerName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.TownNameCollection);
			// PlatformID is the last value written, so it is the last read on the fast path and
			// maps to case 16.
			_ulongFormatter.Serialize(ref buffer, ref offset, value.PlatformID);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref APlayerSetupState value) {
			// With no map, exactly seventeen reads run and offset ends just after PlatformID.
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_aPlayerTypeFormatter.Deserialize(buffer, ref offset, ref value.PlayerType);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.IsCustomNation);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.IsSplinterNation);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.StartupBonuses);
				_intFormatter.Deserialize(buffer, ref offset, ref value.AIDifficulty);
				_intFormatter.Deserialize(buffer, ref offset, ref value.ColorProfileIndex);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.CityNameCollection);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.ConfigID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Flag);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.NationName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Personality);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.PlayerName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.PublicSaveInfoURL);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.PublicSaveURL);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.SplinterPlayerName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.TownNameCollection);
				_ulongFormatter.Deserialize(buffer, ref offset, ref value.PlatformID);
			}
			else { // We have versioning!
				// Example: a map with RuntimeIndex values 11, 9, 16 reads PlayerName, then
				// NationName, then PlatformID, while ConfigID, Flag and the remaining fields keep
				// the values they had. With an empty map, nothing is read and offset does not
				// move.
				for (int i = 0; i < _versioningMap.Count; i++) {
					// Use a switch instead of delegates, so method calls can be inlined by the JIT  
					var versionEntry = _versioningMap[i];
					switch (versionEntry.RuntimeIndex) {
						case -1: // Type no longer exists -> Skip the data.
							versionEntry.SkipFormatter.Skip(buffer, ref offset);
							break;

						case 0:
							_aPlayerTypeFormatter.Deserialize(buffer, ref offset, ref value.PlayerType);
							break;

						case 1:
							_boolFormatter.Deserialize(buffer, ref offset, ref value.IsCustomNation);
							break;

						case 2:
							_boolFormatter.Deserialize(buffer, ref offset, ref value.IsSplinterNation);
							break;

						// StartupBonuses is read by ref, so the list formatter may put a different
						// list in the field than the one it held.
						case 3:
							_list_stringFormatter.Deserialize(buffer, ref offset, ref value.StartupBonuses);
							break;

						case 4:
							_intFormatter.Deserialize(buffer, ref offset, ref value.AIDifficulty);
							break;

						case 5:
							_intFormatter.Deserialize(buffer, ref offset, ref value.ColorProfileIndex);
							break;

						case 6:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.CityNameCollection);
							break;

						case 7:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.ConfigID);
							break;

						case 8:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Flag);
							break;

						case 9:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.NationName);
							break;

						case 10:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.Personality);
							break;

						case 11:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.PlayerName);
							break;

						case 12:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.PublicSaveInfoURL);
							break;

						case 13:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.PublicSaveURL);
							break;

						case 14:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.SplinterPlayerName);
							break;

						case 15:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.TownNameCollection);
							break;

						case 16:
							_ulongFormatter.Deserialize(buffer, ref offset, ref value.PlatformID);
							break;

						// Indices above 16 or below -1 throw, stopping the read before later bytes
						// are taken into the wrong field.
						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.APlayerSetupState");
					}
				}

 			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			// GetUninitializedObject supplies a target without running an APlayerSetupState
			// constructor. After Deserialize fills it, the object is dropped and only the advanced
			// offset matters.
			APlayerSetupState dummy = (APlayerSetupState)RuntimeHelpers.GetUninitializedObject(typeof(APlayerSetupState));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			// The list is stored as the same reference, not copied, and passing null returns
			// Deserialize to the fast path.
			_versioningMap = mapping;
		}
	}
}
