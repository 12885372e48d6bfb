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
	/// Reads and writes an ABuffState as eleven fields: the effect list, the four turn counters, the
	/// three floats and the three strings, each group in name order.
	/// </summary>
	class ABuffStateFormatter : IFormatter<ABuffState>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		private IFormatter<List<global::ElveNo.BuffEffectEntry>> _list_BuffEffectEntryFormatter;
		private IFormatter<int> _intFormatter;
		private IFormatter<float> _floatFormatter;
		private IFormatter<string> _stringFormatter;

		/// <summary>
		/// Duration, ExpirationTurn, LastAppliedDecayTurn and OriginTurn share the int formatter; swapping
		/// two of them would load without error but exchange the turns.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ABuffState value) {
			_list_BuffEffectEntryFormatter.Serialize(ref buffer, ref offset, value.Effects);
			_intFormatter.Serialize(ref buffer, ref offset, value.Duration);
			_intFormatter.Serialize(ref buffer, ref offset, value.ExpirationTurn);
			_intFormatter.Serialize(ref buffer, ref offset, value.LastAppliedDecayTurn);
			_intFormatter.Serialize(ref buffer, ref offset, value.OriginTurn);
			_floatFormatter.Serialize(ref buffer, ref offset, value.Decay);
			_floatFormatter.Serialize(ref buffer, ref offset, value.DecayLimit);
			_floatFormatter.Serialize(ref buffer, ref offset, value.StrengthModifier);
			_stringFormatter.Serialize(ref buffer, ref offset, value.DisplayName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.ID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.IconName);
		}

		/// <summary>
		/// Needs a non-null instance. In the versioned path, a field absent from the stored data keeps
		/// its prior value.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref ABuffState value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_list_BuffEffectEntryFormatter.Deserialize(buffer, ref offset, ref value.Effects);
				_intFormatter.Deserialize(buffer, ref offset, ref value.Duration);
				_intFormatter.Deserialize(buffer, ref offset, ref value.ExpirationTurn);
				_intFormatter.Deserialize(buffer, ref offset, ref value.LastAppliedDecayTurn);
				_intFormatter.Deserialize(buffer, ref offset, ref value.OriginTurn);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.Decay);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.DecayLimit);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.StrengthModifier);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.DisplayName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.IconName);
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
							_list_BuffEffectEntryFormatter.Deserialize(buffer, ref offset, ref value.Effects);
							break;

						case 1:
							_intFormatter.Deserialize(buffer, ref offset, ref value.Duration);
							break;

						case 2:
							_intFormatter.Deserialize(buffer, ref offset, ref value.ExpirationTurn);
							break;

						case 3:
							_intFormatter.Deserialize(buffer, ref offset, ref value.LastAppliedDecayTurn);
							break;

						case 4:
							_intFormatter.Deserialize(buffer, ref offset, ref value.OriginTurn);
							break;

						case 5:
							_floatFormatter.Deserialize(buffer, ref offset, ref value.Decay);
							break;

						case 6:
							_floatFormatter.Deserialize(buffer, ref offset, ref value.DecayLimit);
							break;

						case 7:
							_floatFormatter.Deserialize(buffer, ref offset, ref value.StrengthModifier);
							break;

						case 8:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.DisplayName);
							break;

						case 9:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.ID);
							break;

						case 10:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.IconName);
							break;

						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.ABuffState");
					}
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			ABuffState dummy = (ABuffState)RuntimeHelpers.GetUninitializedObject(typeof(ABuffState));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
