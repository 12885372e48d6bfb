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
	/// Reads and writes an ADeck as its four flags, its three card zones and its two strings:
	/// DebugDeck, MaintainOrderWhenShuffled, PerPlayer, ReshuffleWhenEmpty, Current, Definition,
	/// History, CardBackSpriteName, DeckName.
	/// </summary>
	class ADeckFormatter : IFormatter<ADeck>, IGeneratedFormatter {
		List<CpgVersioningMapEntry> _versioningMap;

		private IFormatter<bool> _boolFormatter;
		private IFormatter<List<global::ElveNo.ACard>> _list_ACardFormatter;
		private IFormatter<string> _stringFormatter;

		/// <summary>
		/// The zones go through the card reference formatter, so a card that sits in two zones is
		/// written once and comes back as one shared object.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ADeck value) {
			_boolFormatter.Serialize(ref buffer, ref offset, value.DebugDeck);
			_boolFormatter.Serialize(ref buffer, ref offset, value.MaintainOrderWhenShuffled);
			_boolFormatter.Serialize(ref buffer, ref offset, value.PerPlayer);
			_boolFormatter.Serialize(ref buffer, ref offset, value.ReshuffleWhenEmpty);
			_list_ACardFormatter.Serialize(ref buffer, ref offset, value.Current);
			_list_ACardFormatter.Serialize(ref buffer, ref offset, value.Definition);
			_list_ACardFormatter.Serialize(ref buffer, ref offset, value.History);
			_stringFormatter.Serialize(ref buffer, ref offset, value.CardBackSpriteName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.DeckName);
		}

		/// <summary>
		/// Needs a non-null instance. The four flags share the bool formatter, the three zones the card
		/// list formatter and the two strings the string formatter, so only their position keeps them
		/// apart.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref ADeck value) {
			if (_versioningMap == null) { // Fast-path: No versioning, just deserialize everything without checks.
				_boolFormatter.Deserialize(buffer, ref offset, ref value.DebugDeck);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.MaintainOrderWhenShuffled);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.PerPlayer);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.ReshuffleWhenEmpty);
				_list_ACardFormatter.Deserialize(buffer, ref offset, ref value.Current);
				_list_ACardFormatter.Deserialize(buffer, ref offset, ref value.Definition);
				_list_ACardFormatter.Deserialize(buffer, ref offset, ref value.History);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.CardBackSpriteName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.DeckName);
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
							_boolFormatter.Deserialize(buffer, ref offset, ref value.DebugDeck);
							break;

						case 1:
							_boolFormatter.Deserialize(buffer, ref offset, ref value.MaintainOrderWhenShuffled);
							break;

						case 2:
							_boolFormatter.Deserialize(buffer, ref offset, ref value.PerPlayer);
							break;

						case 3:
							_boolFormatter.Deserialize(buffer, ref offset, ref value.ReshuffleWhenEmpty);
							break;

						case 4:
							_list_ACardFormatter.Deserialize(buffer, ref offset, ref value.Current);
							break;

						case 5:
							_list_ACardFormatter.Deserialize(buffer, ref offset, ref value.Definition);
							break;

						case 6:
							_list_ACardFormatter.Deserialize(buffer, ref offset, ref value.History);
							break;

						case 7:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.CardBackSpriteName);
							break;

						case 8:
							_stringFormatter.Deserialize(buffer, ref offset, ref value.DeckName);
							break;

						default:
							throw new CerasException($"Unknown field mapping ID {versionEntry.RuntimeIndex} for type ElveNo.ADeck");
					}
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset) {
			ADeck dummy = (ADeck)RuntimeHelpers.GetUninitializedObject(typeof(ADeck));
			this.Deserialize(buffer, ref offset, ref dummy);
		}

		public void SetMapping(List<CpgVersioningMapEntry> mapping) {
			_versioningMap = mapping;
		}
	}
}
