/*
 * Encodes an AWorldState as twenty-two members written back to back: seven single nested states,
 * the IsAutoSave flag, eleven lists, the current player index and two strings, each handed to its
 * own nested formatter. Deserialize reads them in that same order when no versioning map is set.
 * Otherwise it walks the map SetMapping stored, filling the member each entry names or skipping
 * its bytes. Skip runs Deserialize on an instance built without constructors and throws the result
 * away, leaving only the advanced offset.
 */
using System.Collections.Generic;
using Ceras.Formatters;
using Ceras.Helpers;
using Ceras.Exceptions;
using Ceras;
using ElveNo;
namespace Ceras.AotSerialization
{
	internal class AWorldStateFormatter : IFormatter<AWorldState>, IFormatter, IGeneratedFormatter
	{
		/// <summary>
		/// Null keeps the fixed order of Serialize. Otherwise the map holds one entry per stored
		/// item, in stored order, naming a member index from 0 to 21 or -1 to skip.
		/// </summary>
		private List<global::Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
		private IFormatter<global::ElveNo.ACombatManagerState> _aCombatManagerStateFormatter;
		/// <summary>
		/// Handles a single AEntityState, used only for SharedAttachments; the Entities list goes
		/// through _list_AEntityStateFormatter instead.
		/// </summary>
		private IFormatter<global::ElveNo.AEntityState> _aEntityStateFormatter;
		private IFormatter<global::ElveNo.AGameSnapshot> _aGameSnapshotFormatter;
		private IFormatter<global::ElveNo.AGameState> _aGameStateFormatter;
		private IFormatter<global::ElveNo.ALandmarkManagerState> _aLandmarkManagerStateFormatter;
		private IFormatter<global::ElveNo.AMapCreateParams> _aMapCreateParamsFormatter;
		private IFormatter<global::ElveNo.ANetworkManagerState> _aNetworkManagerStateFormatter;
		private IFormatter<bool> _boolFormatter;
		private IFormatter<List<global::ElveNo.ACityState>> _list_ACityStateFormatter;
		private IFormatter<List<global::ElveNo.ACulturePower>> _list_ACulturePowerFormatter;
		private IFormatter<List<global::ElveNo.ADeck>> _list_ADeckFormatter;
		private IFormatter<List<global::ElveNo.AEntityState>> _list_AEntityStateFormatter;
		/// <summary>
		/// Shared by AlertStates and PendingAlertStates, which are written one after the other with
		/// identical encoding.
		/// </summary>
		private IFormatter<List<global::ElveNo.AGameAlertState>> _list_AGameAlertStateFormatter;
		private IFormatter<List<global::ElveNo.AGoodsInfoLoader>> _list_AGoodsInfoLoaderFormatter;
		private IFormatter<List<global::ElveNo.ALocationState>> _list_ALocationStateFormatter;
		private IFormatter<List<global::ElveNo.ALooseMeshState>> _list_ALooseMeshStateFormatter;
		private IFormatter<List<global::ElveNo.APlayerState>> _list_APlayerStateFormatter;
		private IFormatter<List<global::ElveNo.ATownState>> _list_ATownStateFormatter;
		private IFormatter<int> _intFormatter;
		private IFormatter<string> _stringFormatter;

		/// <summary>
		/// Writes at offset and advances it past each member. Buffer is passed by ref so nested
		/// formatters may replace it with a larger array, and a caller still holding the old array
		/// afterwards would miss the later bytes.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, AWorldState value)
		{
			_aCombatManagerStateFormatter.Serialize(ref buffer, ref offset, value.CombatManagerState);
			_aEntityStateFormatter.Serialize(ref buffer, ref offset, value.SharedAttachments);
			_aGameSnapshotFormatter.Serialize(ref buffer, ref offset, value.DebugSnapshots);
			_aGameStateFormatter.Serialize(ref buffer, ref offset, value.GameState);
			_aLandmarkManagerStateFormatter.Serialize(ref buffer, ref offset, value.LandmarkManagerState);
			_aMapCreateParamsFormatter.Serialize(ref buffer, ref offset, value.MapParams);
			_aNetworkManagerStateFormatter.Serialize(ref buffer, ref offset, value.NetworkManagerState);
			// Call order here is the byte layout and sets each member's versioned index: counting
			// from 0, IsAutoSave is 7, CityStates is 8 and UserTitle is 21.
			_boolFormatter.Serialize(ref buffer, ref offset, value.IsAutoSave);
			_list_ACityStateFormatter.Serialize(ref buffer, ref offset, value.CityStates);
			_list_ACulturePowerFormatter.Serialize(ref buffer, ref offset, value.CulturePowers);
			_list_ADeckFormatter.Serialize(ref buffer, ref offset, value.ManagedDecks);
			_list_AEntityStateFormatter.Serialize(ref buffer, ref offset, value.Entities);
			_list_AGameAlertStateFormatter.Serialize(ref buffer, ref offset, value.AlertStates);
			// Both alert lists use the same formatter, so only their position tells them apart
			// when reading. Swapping these two lines swaps which list receives which data.
			_list_AGameAlertStateFormatter.Serialize(ref buffer, ref offset, value.PendingAlertStates);
			_list_AGoodsInfoLoaderFormatter.Serialize(ref buffer, ref offset, value.GoodsInfoStates);
			_list_ALocationStateFormatter.Serialize(ref buffer, ref offset, value.Locations);
			_list_ALooseMeshStateFormatter.Serialize(ref buffer, ref offset, value.LooseMeshes);
			_list_APlayerStateFormatter.Serialize(ref buffer, ref offset, value.PlayerStates);
			_list_ATownStateFormatter.Serialize(ref buffer, ref offset, value.TownStates);
			_intFormatter.Serialize(ref buffer, ref offset, value.CurrentPlayer);
			_stringFormatter.Serialize(ref buffer, ref offset, value.CurrentLightingProfileName);
			_stringFormatter.Serialize(ref buffer, ref offset, value.UserTitle);
		}

		/// <summary>
		/// Assigns into the fields of the value passed by ref and never creates the instance
		/// itself, so the caller has to supply one, as Skip does.
		/// </summary>
		public void Deserialize(byte[] buffer, ref int offset, ref AWorldState value)
		{
			// The twenty-two reads below must match Serialize line for line; moving one shifts
			// every later member onto another member's bytes.
			if (_versioningMap == null)
			{
				_aCombatManagerStateFormatter.Deserialize(buffer, ref offset, ref value.CombatManagerState);
				_aEntityStateFormatter.Deserialize(buffer, ref offset, ref value.SharedAttachments);
				_aGameSnapshotFormatter.Deserialize(buffer, ref offset, ref value.DebugSnapshots);
				_aGameStateFormatter.Deserialize(buffer, ref offset, ref value.GameState);
				_aLandmarkManagerStateFormatter.Deserialize(buffer, ref offset, ref value.LandmarkManagerState);
				_aMapCreateParamsFormatter.Deserialize(buffer, ref offset, ref value.MapParams);
				_aNetworkManagerStateFormatter.Deserialize(buffer, ref offset, ref value.NetworkManagerState);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.IsAutoSave);
				_list_ACityStateFormatter.Deserialize(buffer, ref offset, ref value.CityStates);
				_list_ACulturePowerFormatter.Deserialize(buffer, ref offset, ref value.CulturePowers);
				_list_ADeckFormatter.Deserialize(buffer, ref offset, ref value.ManagedDecks);
				_list_AEntityStateFormatter.Deserialize(buffer, ref offset, ref value.Entities);
				_list_AGameAlertStateFormatter.Deserialize(buffer, ref offset, ref value.AlertStates);
				_list_AGameAlertStateFormatter.Deserialize(buffer, ref offset, ref value.PendingAlertStates);
				_list_AGoodsInfoLoaderFormatter.Deserialize(buffer, ref offset, ref value.GoodsInfoStates);
				_list_ALocationStateFormatter.Deserialize(buffer, ref offset, ref value.Locations);
				_list_ALooseMeshStateFormatter.Deserialize(buffer, ref offset, ref value.LooseMeshes);
				_list_APlayerStateFormatter.Deserialize(buffer, ref offset, ref value.PlayerStates);
				_list_ATownStateFormatter.Deserialize(buffer, ref offset, ref value.TownStates);
				_intFormatter.Deserialize(buffer, ref offset, ref value.CurrentPlayer);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.CurrentLightingProfileName);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.UserTitle);
			}
			else
			{
				// Each entry consumes the next stored item, so the list order is the stored order.
				// Example: a map of 0, 3, -1, 19 fills CombatManagerState and GameState, steps
				// over one item, reads CurrentPlayer and leaves the other nineteen members as they
				// were.
				for (int i = 0; i < _versioningMap.Count; i++)
				{
					global::Ceras.CPG.CpgVersioningMapEntry cpgVersioningMapEntry = _versioningMap[i];
					switch (cpgVersioningMapEntry.RuntimeIndex)
					{
					// The entry carries its own SkipFormatter for data that matches no current
					// member, which keeps the offset aligned for the entries that follow.
					case -1:
						cpgVersioningMapEntry.SkipFormatter.Skip(buffer, ref offset);
						break;
					case 0:
						_aCombatManagerStateFormatter.Deserialize(buffer, ref offset, ref value.CombatManagerState);
						break;
					case 1:
						_aEntityStateFormatter.Deserialize(buffer, ref offset, ref value.SharedAttachments);
						break;
					case 2:
						_aGameSnapshotFormatter.Deserialize(buffer, ref offset, ref value.DebugSnapshots);
						break;
					case 3:
						_aGameStateFormatter.Deserialize(buffer, ref offset, ref value.GameState);
						break;
					case 4:
						_aLandmarkManagerStateFormatter.Deserialize(buffer, ref offset, ref value.LandmarkManagerState);
						break;
					case 5:
						_aMapCreateParamsFormatter.Deserialize(buffer, ref offset, ref value.MapParams);
						break;
					case 6:
						_aNetworkManagerStateFormatter.Deserialize(buffer, ref offset, ref value.NetworkManagerState);
						break;
					case 7:
						_boolFormatter.Deserialize(buffer, ref offset, ref value.IsAutoSave);
						break;
					case 8:
						_list_ACityStateFormatter.Deserialize(buffer, ref offset, ref value.CityStates);
						break;
					case 9:
						_list_ACulturePowerFormatter.Deserialize(buffer, ref offset, ref value.CulturePowers);
						break;
					case 10:
						_list_ADeckFormatter.Deserialize(buffer, ref offset, ref value.ManagedDecks);
						break;
					case 11:
						_list_AEntityStateFormatter.Deserialize(buffer, ref offset, ref value.Entities);
						break;
					case 12:
						_list_AGameAlertStateFormatter.Deserialize(buffer, ref offset, ref value.AlertStates);
						break;
					case 13:
						_list_AGameAlertStateFormatter.Deserialize(buffer, ref offset, ref value.PendingAlertStates);
						break;
					case 14:
						_list_AGoodsInfoLoaderFormatter.Deserialize(buffer, ref offset, ref value.GoodsInfoStates);
						break;
					case 15:
						_list_ALocationStateFormatter.Deserialize(buffer, ref offset, ref value.Locations);
						break;
					case 16:
						_list_ALooseMeshStateFormatter.Deserialize(buffer, ref offset, ref value.LooseMeshes);
						break;
					case 17:
						_list_APlayerStateFormatter.Deserialize(buffer, ref offset, ref value.PlayerStates);
						break;
					case 18:
						_list_ATownStateFormatter.Deserialize(buffer, ref offset, ref value.TownStates);
						break;
					case 19:
						_intFormatter.Deserialize(buffer, ref offset, ref value.CurrentPlayer);
						break;
					case 20:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.CurrentLightingProfileName);
						break;
					case 21:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.UserTitle);
						break;
					// Any index outside -1 to 21 ends the read with a CerasException naming the
					// index and type. Offset keeps whatever the earlier entries consumed.
					default:
						throw new CerasException(string.Format("Unknown field mapping ID {0} for type {1}", cpgVersioningMapEntry.RuntimeIndex, "ElveNo.AWorldState"));
					}
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			// GetUninitializedObject runs no constructor or field initializer, so the scratch
			// instance starts with default fields. Because Deserialize still follows the map,
			// skipping honours versioning too.
			AWorldState value = (AWorldState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(AWorldState));
			Deserialize(buffer, ref offset, ref value);
		}

		/// <summary>
		/// Stores the list by reference, which affects every later Deserialize and Skip on this
		/// formatter. Passing null returns to fixed-order reading.
		/// </summary>
		public void SetMapping(List<global::Ceras.CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}
}
