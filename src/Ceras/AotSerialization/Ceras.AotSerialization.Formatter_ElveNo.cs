/*
 * Reads and writes nine ElveNo data types to and from a byte array, with one formatter class per
 * type. Each class hands every member to a member formatter held in a field. Serialize always
 * writes the members in one fixed order. Deserialize reads them back in that same order when no
 * versioning map is set; otherwise it reads them in the order the map lists, skipping stored
 * members the current type lacks. SetMapping must therefore run before Deserialize whenever the
 * stored data used another member layout. Skip moves the offset past one stored value by reading
 * it into a throwaway instance.
 */
namespace Ceras.AotSerialization
{
	using Ceras;
	using Ceras.Exceptions;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Formatter for ATerrainChunkRegenData. Every class below repeats its shape: one field per
	/// member type, a fixed write order, and a map-driven read path.
	/// </summary>
	internal class ATerrainChunkRegenDataFormatter : Formatters.IFormatter<ElveNo.ATerrainChunkRegenData>, Formatters.IGeneratedFormatter
	{
		/// <summary>
		/// Null means the stored bytes follow the current member layout and are read straight
		/// through. Otherwise each entry stands for one stored member, in the order it was written.
		/// Its RuntimeIndex names which member of the current type receives it, or is -1 when none
		/// does. This field is set only by SetMapping.
		/// </summary>
		private System.Collections.Generic.List<CPG.CpgVersioningMapEntry> _versioningMap;
		/// <summary>
		/// Member formatters are never assigned in this class, so they have to be set from outside
		/// before Serialize or Deserialize runs; otherwise the calls dereference null. One bool
		/// formatter serves both bool members.
		/// </summary>
		private Formatters.IFormatter<System.Boolean> _boolFormatter;
		private Formatters.IFormatter<System.Int32> _intFormatter;
		private Formatters.IFormatter<System.Single> _floatFormatter;
		/// <summary>
		/// Writes the four members back to back, and each member formatter advances offset past
		/// what it wrote. The buffer is passed by ref because a member formatter may replace the
		/// array. This order defines indices 0 to 3 used by Deserialize, so reordering or inserting
		/// a member here must be matched in both read paths.
		/// </summary>
		public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.ATerrainChunkRegenData value)
		{
			_boolFormatter.Serialize(ref buffer, ref offset, value.AreAlphasSet);
			_boolFormatter.Serialize(ref buffer, ref offset, value.AreHeightsSet);
			_intFormatter.Serialize(ref buffer, ref offset, value.ChunkIndex);
			_floatFormatter.Serialize(ref buffer, ref offset, value.LastRegenTime);
		}
		/// <summary>
		/// Fills the fields of value in place. Members are passed by ref, so each member formatter
		/// writes straight into its field. Members the map does not name keep whatever value they
		/// already had.
		/// </summary>
		public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.ATerrainChunkRegenData value)
		{
			// With no map, the bytes are taken to follow the current Serialize order exactly, with
			// nothing to skip.
			if(_versioningMap == null)
			{
				_boolFormatter.Deserialize(buffer, ref offset, ref value.AreAlphasSet);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.AreHeightsSet);
				_intFormatter.Deserialize(buffer, ref offset, ref value.ChunkIndex);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.LastRegenTime);
				return;
			}
			// Walks the stored members in stored order. Example: a map with RuntimeIndex values
			// -1, 2, 0 first skips a stored member using that entry's SkipFormatter, then reads
			// ChunkIndex, then AreAlphasSet. AreHeightsSet and LastRegenTime are left untouched.
			for(var i = 0; i < _versioningMap.Count; i++ )
			{
				var info = _versioningMap[i];
				switch(info.RuntimeIndex)
				{
					case -1: // member doesnt exist at runtime!
						info.SkipFormatter.Skip(buffer, ref offset);
						// Here continue and break both move on to the next entry, because nothing
						// follows the switch in the loop body.
						continue;
					case 0:
					{
						_boolFormatter.Deserialize(buffer, ref offset, ref value.AreAlphasSet);
						break;
					}
					case 1:
					{
						_boolFormatter.Deserialize(buffer, ref offset, ref value.AreHeightsSet);
						break;
					}
					case 2:
					{
						_intFormatter.Deserialize(buffer, ref offset, ref value.ChunkIndex);
						break;
					}
					case 3:
					{
						_floatFormatter.Deserialize(buffer, ref offset, ref value.LastRegenTime);
						break;
					}
					// An index outside -1 to 3, such as 4, means the map and this formatter
					// disagree on the members. Reading then stops with a CerasException naming the
					// type, and offset stays where the previous member ended.
					default:
						throw new CerasException("Unknown field mapping ID " + info.RuntimeIndex + " for type ElveNo.ATerrainChunkRegenData");
				}
			}
		}
		/// <summary>
		/// Moves offset past one stored value without keeping it. An instance is created without
		/// running any constructor, so Deserialize has fields to write into, and the instance is
		/// then dropped. Because this goes through Deserialize, a map that has been set is honoured
		/// here too.
		/// </summary>
		public void Skip(System.Byte[] buffer, ref System.Int32 offset)
		{
			var dummy = (ElveNo.ATerrainChunkRegenData)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ATerrainChunkRegenData));
			Deserialize(buffer, ref offset, ref dummy);
		}
		/// <summary>
		/// Stores the list reference itself, not a copy. The map applies to every later Deserialize
		/// and Skip call on this instance, and passing null returns to the straight-through read.
		/// </summary>
		public void SetMapping(System.Collections.Generic.List<CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}

	/// <summary>
	/// Formatter for ARoadTrackerEntry. Its three int members all go through one int formatter, so
	/// only the map index tells AnchorHash1, AnchorHash2 and Dir apart.
	/// </summary>
	internal class ARoadTrackerEntryFormatter : Formatters.IFormatter<ElveNo.ARoadTrackerEntry>, Formatters.IGeneratedFormatter
	{
		private System.Collections.Generic.List<CPG.CpgVersioningMapEntry> _versioningMap;
		private Formatters.IFormatter<System.Int32> _intFormatter;
		/// <summary>
		/// The order AnchorHash1, AnchorHash2, Dir fixes indices 0, 1 and 2.
		/// </summary>
		public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.ARoadTrackerEntry value)
		{
			_intFormatter.Serialize(ref buffer, ref offset, value.AnchorHash1);
			_intFormatter.Serialize(ref buffer, ref offset, value.AnchorHash2);
			_intFormatter.Serialize(ref buffer, ref offset, value.Dir);
		}
		public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.ARoadTrackerEntry value)
		{
			if(_versioningMap == null)
			{
				_intFormatter.Deserialize(buffer, ref offset, ref value.AnchorHash1);
				_intFormatter.Deserialize(buffer, ref offset, ref value.AnchorHash2);
				_intFormatter.Deserialize(buffer, ref offset, ref value.Dir);
				return;
			}
			for(var i = 0; i < _versioningMap.Count; i++ )
			{
				var info = _versioningMap[i];
				// Since all three members share one formatter, swapping two map entries would swap
				// the stored values between fields rather than fail.
				switch(info.RuntimeIndex)
				{
					case -1: // member doesnt exist at runtime!
						info.SkipFormatter.Skip(buffer, ref offset);
						continue;
					case 0:
					{
						_intFormatter.Deserialize(buffer, ref offset, ref value.AnchorHash1);
						break;
					}
					case 1:
					{
						_intFormatter.Deserialize(buffer, ref offset, ref value.AnchorHash2);
						break;
					}
					case 2:
					{
						_intFormatter.Deserialize(buffer, ref offset, ref value.Dir);
						break;
					}
					// An index of 3 or above, or below -1, throws.
					default:
						throw new CerasException("Unknown field mapping ID " + info.RuntimeIndex + " for type ElveNo.ARoadTrackerEntry");
				}
			}
		}
		public void Skip(System.Byte[] buffer, ref System.Int32 offset)
		{
			ElveNo.ARoadTrackerEntry dummy = (ElveNo.ARoadTrackerEntry)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ARoadTrackerEntry));
			Deserialize(buffer, ref offset, ref dummy);
		}
		public void SetMapping(System.Collections.Generic.List<CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}

	/// <summary>
	/// Formatter for ADecorRemovalZoneState. Its four float members PosX, PosY, PosZ and Radius are
	/// written and read through one float formatter as indices 0 to 3.
	/// </summary>
	internal class ADecorRemovalZoneStateFormatter : Formatters.IFormatter<ElveNo.ADecorRemovalZoneState>, Formatters.IGeneratedFormatter
	{
		private System.Collections.Generic.List<CPG.CpgVersioningMapEntry> _versioningMap;
		private Formatters.IFormatter<System.Single> _floatFormatter;
		public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.ADecorRemovalZoneState value)
		{
			_floatFormatter.Serialize(ref buffer, ref offset, value.PosX);
			_floatFormatter.Serialize(ref buffer, ref offset, value.PosY);
			_floatFormatter.Serialize(ref buffer, ref offset, value.PosZ);
			_floatFormatter.Serialize(ref buffer, ref offset, value.Radius);
		}
		public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.ADecorRemovalZoneState value)
		{
			if(_versioningMap == null)
			{
				_floatFormatter.Deserialize(buffer, ref offset, ref value.PosX);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.PosY);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.PosZ);
				_floatFormatter.Deserialize(buffer, ref offset, ref value.Radius);
				return;
			}
			for(var i = 0; i < _versioningMap.Count; i++ )
			{
				var info = _versioningMap[i];
				// Example: a map of 0, 1, 2 with no fourth entry reads the three position values
				// and leaves Radius as it was in value, since members absent from the map are
				// never touched.
				switch(info.RuntimeIndex)
				{
					case -1: // member doesnt exist at runtime!
						info.SkipFormatter.Skip(buffer, ref offset);
						continue;
					case 0:
					{
						_floatFormatter.Deserialize(buffer, ref offset, ref value.PosX);
						break;
					}
					case 1:
					{
						_floatFormatter.Deserialize(buffer, ref offset, ref value.PosY);
						break;
					}
					case 2:
					{
						_floatFormatter.Deserialize(buffer, ref offset, ref value.PosZ);
						break;
					}
					case 3:
					{
						_floatFormatter.Deserialize(buffer, ref offset, ref value.Radius);
						break;
					}
					default:
						throw new CerasException("Unknown field mapping ID " + info.RuntimeIndex + " for type ElveNo.ADecorRemovalZoneState");
				}
			}
		}
		public void Skip(System.Byte[] buffer, ref System.Int32 offset)
		{
			ElveNo.ADecorRemovalZoneState dummy = (ElveNo.ADecorRemovalZoneState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ADecorRemovalZoneState));
			Deserialize(buffer, ref offset, ref dummy);
		}
		public void SetMapping(System.Collections.Generic.List<CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}

	/// <summary>
	/// Formatter for ALooseMeshState, which has three float array members and a string.
	/// </summary>
	internal class ALooseMeshStateFormatter : Formatters.IFormatter<ElveNo.ALooseMeshState>, Formatters.IGeneratedFormatter
	{
		private System.Collections.Generic.List<CPG.CpgVersioningMapEntry> _versioningMap;
		/// <summary>
		/// One array formatter handles Position, Rotation and Scale. Each array's length is
		/// whatever that formatter writes and reads; this class places no bound on it.
		/// </summary>
		private Formatters.IFormatter<System.Single[]> _single_Array1Formatter;
		private Formatters.IFormatter<System.String> _stringFormatter;
		/// <summary>
		/// Writes Position, Rotation, Scale, then PrefabPath, which gives indices 0 to 3.
		/// </summary>
		public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.ALooseMeshState value)
		{
			_single_Array1Formatter.Serialize(ref buffer, ref offset, value.Position);
			_single_Array1Formatter.Serialize(ref buffer, ref offset, value.Rotation);
			_single_Array1Formatter.Serialize(ref buffer, ref offset, value.Scale);
			_stringFormatter.Serialize(ref buffer, ref offset, value.PrefabPath);
		}
		public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.ALooseMeshState value)
		{
			if(_versioningMap == null)
			{
				// The existing array and string fields are passed by ref, so the member formatter
				// may replace the reference held in each field.
				_single_Array1Formatter.Deserialize(buffer, ref offset, ref value.Position);
				_single_Array1Formatter.Deserialize(buffer, ref offset, ref value.Rotation);
				_single_Array1Formatter.Deserialize(buffer, ref offset, ref value.Scale);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.PrefabPath);
				return;
			}
			for(var i = 0; i < _versioningMap.Count; i++ )
			{
				var info = _versioningMap[i];
				switch(info.RuntimeIndex)
				{
					case -1: // member doesnt exist at runtime!
						info.SkipFormatter.Skip(buffer, ref offset);
						continue;
					case 0:
					{
						_single_Array1Formatter.Deserialize(buffer, ref offset, ref value.Position);
						break;
					}
					case 1:
					{
						_single_Array1Formatter.Deserialize(buffer, ref offset, ref value.Rotation);
						break;
					}
					case 2:
					{
						_single_Array1Formatter.Deserialize(buffer, ref offset, ref value.Scale);
						break;
					}
					case 3:
					{
						_stringFormatter.Deserialize(buffer, ref offset, ref value.PrefabPath);
						break;
					}
					default:
						throw new CerasException("Unknown field mapping ID " + info.RuntimeIndex + " for type ElveNo.ALooseMeshState");
				}
			}
		}
		public void Skip(System.Byte[] buffer, ref System.Int32 offset)
		{
			ElveNo.ALooseMeshState dummy = (ElveNo.ALooseMeshState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ALooseMeshState));
			Deserialize(buffer, ref offset, ref dummy);
		}
		public void SetMapping(System.Collections.Generic.List<CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}

	/// <summary>
	/// Formatter for APlayerState, the widest type here. Its 28 members are handled by 16 member
	/// formatters, several of them shared.
	/// </summary>
	internal class APlayerStateFormatter : Formatters.IFormatter<ElveNo.APlayerState>, Formatters.IGeneratedFormatter
	{
		private System.Collections.Generic.List<CPG.CpgVersioningMapEntry> _versioningMap;
		/// <summary>
		/// The nested state formatters and the player type formatter each cover one value. Each
		/// list formatter covers a whole list, and the string list formatter is shared by eight
		/// members.
		/// </summary>
		private Formatters.IFormatter<ElveNo.AArmyGroupControllerState> _aArmyGroupControllerStateFormatter;
		private Formatters.IFormatter<ElveNo.AGameDataState> _aGameDataStateFormatter;
		private Formatters.IFormatter<ElveNo.APlayerAIState> _aPlayerAIStateFormatter;
		private Formatters.IFormatter<ElveNo.APlayerSetupState> _aPlayerSetupStateFormatter;
		private Formatters.IFormatter<ElveNo.APlayerType> _aPlayerTypeFormatter;
		private Formatters.IFormatter<System.Boolean> _boolFormatter;
		private Formatters.IFormatter<System.Collections.Generic.List<ElveNo.ADataAlert>> _list_ADataAlertFormatter;
		private Formatters.IFormatter<System.Collections.Generic.List<ElveNo.ADecisionHistory>> _list_ADecisionHistoryFormatter;
		private Formatters.IFormatter<System.Collections.Generic.List<ElveNo.ADeck>> _list_ADeckFormatter;
		private Formatters.IFormatter<System.Collections.Generic.List<ElveNo.AHierarchicalDebugCollection>> _list_AHierarchicalDebugCollectionFormatter;
		private Formatters.IFormatter<System.Collections.Generic.List<ElveNo.APendingEventInfo>> _list_APendingEventInfoFormatter;
		private Formatters.IFormatter<System.Collections.Generic.List<System.Int32>> _list_intFormatter;
		private Formatters.IFormatter<System.Collections.Generic.List<System.String>> _list_stringFormatter;
		private Formatters.IFormatter<System.Int32> _intFormatter;
		/// <summary>
		/// AIRand, a System.Random, goes through its own formatter like any other member, at
		/// position 24.
		/// </summary>
		private Formatters.IFormatter<System.Random> _randomFormatter;
		private Formatters.IFormatter<System.String> _stringFormatter;
		/// <summary>
		/// Writes the 28 members grouped by member type: nested states, bools, lists, ints, the
		/// Random, then strings. The position of each call is its map index, from 0 for
		/// GroupController to 27 for PlayerName. Adding a member anywhere but the end means
		/// renumbering the cases in Deserialize.
		/// </summary>
		public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.APlayerState value)
		{
			_aArmyGroupControllerStateFormatter.Serialize(ref buffer, ref offset, value.GroupController);
			_aGameDataStateFormatter.Serialize(ref buffer, ref offset, value.GameData);
			_aPlayerAIStateFormatter.Serialize(ref buffer, ref offset, value.AIState);
			_aPlayerSetupStateFormatter.Serialize(ref buffer, ref offset, value.SetupState);
			_aPlayerTypeFormatter.Serialize(ref buffer, ref offset, value.PlayerType);
			_boolFormatter.Serialize(ref buffer, ref offset, value.IsEliminated);
			_boolFormatter.Serialize(ref buffer, ref offset, value.ReadyForCommands);
			_list_ADataAlertFormatter.Serialize(ref buffer, ref offset, value.DataAlerts);
			_list_ADecisionHistoryFormatter.Serialize(ref buffer, ref offset, value.DecisionHistoryList);
			_list_ADeckFormatter.Serialize(ref buffer, ref offset, value.Decks);
			_list_AHierarchicalDebugCollectionFormatter.Serialize(ref buffer, ref offset, value.PreviousTurnDebugs);
			_list_APendingEventInfoFormatter.Serialize(ref buffer, ref offset, value.PendingEvents);
			_list_intFormatter.Serialize(ref buffer, ref offset, value.SpecAges);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.ActionCards);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.HelpTopicHistory);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.MovementTypeOverrides);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.PendingEventKeys);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.PlayerMessages);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.SpecNames);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.Unlocks);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.UpkeepKeys);
			_intFormatter.Serialize(ref buffer, ref offset, value.AutoReportTurn);
			_intFormatter.Serialize(ref buffer, ref offset, value.NextFreeTransportRegionID);
			_intFormatter.Serialize(ref buffer, ref offset, value.PlayerNum);
			_randomFormatter.Serialize(ref buffer, ref offset, value.AIRand);
			_stringFormatter.Serialize(ref buffer, ref offset, value.CurrentTech);
			_stringFormatter.Serialize(ref buffer, ref offset, value.PlatformID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.PlayerName);
		}
		public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.APlayerState value)
		{
			// Without a map, all 28 members are read in exactly the written order. One missing or
			// extra call here would shift every later member onto the wrong bytes.
			if(_versioningMap == null)
			{
				_aArmyGroupControllerStateFormatter.Deserialize(buffer, ref offset, ref value.GroupController);
				_aGameDataStateFormatter.Deserialize(buffer, ref offset, ref value.GameData);
				_aPlayerAIStateFormatter.Deserialize(buffer, ref offset, ref value.AIState);
				_aPlayerSetupStateFormatter.Deserialize(buffer, ref offset, ref value.SetupState);
				_aPlayerTypeFormatter.Deserialize(buffer, ref offset, ref value.PlayerType);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.IsEliminated);
				_boolFormatter.Deserialize(buffer, ref offset, ref value.ReadyForCommands);
				_list_ADataAlertFormatter.Deserialize(buffer, ref offset, ref value.DataAlerts);
				_list_ADecisionHistoryFormatter.Deserialize(buffer, ref offset, ref value.DecisionHistoryList);
				_list_ADeckFormatter.Deserialize(buffer, ref offset, ref value.Decks);
				_list_AHierarchicalDebugCollectionFormatter.Deserialize(buffer, ref offset, ref value.PreviousTurnDebugs);
				_list_APendingEventInfoFormatter.Deserialize(buffer, ref offset, ref value.PendingEvents);
				_list_intFormatter.Deserialize(buffer, ref offset, ref value.SpecAges);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActionCards);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.HelpTopicHistory);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.MovementTypeOverrides);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.PendingEventKeys);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.PlayerMessages);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.SpecNames);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.Unlocks);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.UpkeepKeys);
				_intFormatter.Deserialize(buffer, ref offset, ref value.AutoReportTurn);
				_intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeTransportRegionID);
				_intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
				_randomFormatter.Deserialize(buffer, ref offset, ref value.AIRand);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.CurrentTech);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.PlatformID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.PlayerName);
				return;
			}
			// Example: a map of 0, 1, -1, 2 reads GroupController and GameData, skips the third
			// stored value with that entry's SkipFormatter, and puts the fourth into AIState.
			for(var i = 0; i < _versioningMap.Count; i++ )
			{
				var info = _versioningMap[i];
				switch(info.RuntimeIndex)
				{
					case -1: // member doesnt exist at runtime!
						info.SkipFormatter.Skip(buffer, ref offset);
						continue;
					case 0:
					{
						_aArmyGroupControllerStateFormatter.Deserialize(buffer, ref offset, ref value.GroupController);
						break;
					}
					case 1:
					{
						_aGameDataStateFormatter.Deserialize(buffer, ref offset, ref value.GameData);
						break;
					}
					case 2:
					{
						_aPlayerAIStateFormatter.Deserialize(buffer, ref offset, ref value.AIState);
						break;
					}
					case 3:
					{
						_aPlayerSetupStateFormatter.Deserialize(buffer, ref offset, ref value.SetupState);
						break;
					}
					case 4:
					{
						_aPlayerTypeFormatter.Deserialize(buffer, ref offset, ref value.PlayerType);
						break;
					}
					case 5:
					{
						_boolFormatter.Deserialize(buffer, ref offset, ref value.IsEliminated);
						break;
					}
					case 6:
					{
						_boolFormatter.Deserialize(buffer, ref offset, ref value.ReadyForCommands);
						break;
					}
					case 7:
					{
						_list_ADataAlertFormatter.Deserialize(buffer, ref offset, ref value.DataAlerts);
						break;
					}
					case 8:
					{
						_list_ADecisionHistoryFormatter.Deserialize(buffer, ref offset, ref value.DecisionHistoryList);
						break;
					}
					case 9:
					{
						_list_ADeckFormatter.Deserialize(buffer, ref offset, ref value.Decks);
						break;
					}
					case 10:
					{
						_list_AHierarchicalDebugCollectionFormatter.Deserialize(buffer, ref offset, ref value.PreviousTurnDebugs);
						break;
					}
					case 11:
					{
						_list_APendingEventInfoFormatter.Deserialize(buffer, ref offset, ref value.PendingEvents);
						break;
					}
					case 12:
					{
						_list_intFormatter.Deserialize(buffer, ref offset, ref value.SpecAges);
						break;
					}
					case 13:
					{
						_list_stringFormatter.Deserialize(buffer, ref offset, ref value.ActionCards);
						break;
					}
					case 14:
					{
						_list_stringFormatter.Deserialize(buffer, ref offset, ref value.HelpTopicHistory);
						break;
					}
					case 15:
					{
						_list_stringFormatter.Deserialize(buffer, ref offset, ref value.MovementTypeOverrides);
						break;
					}
					case 16:
					{
						_list_stringFormatter.Deserialize(buffer, ref offset, ref value.PendingEventKeys);
						break;
					}
					case 17:
					{
						_list_stringFormatter.Deserialize(buffer, ref offset, ref value.PlayerMessages);
						break;
					}
					case 18:
					{
						_list_stringFormatter.Deserialize(buffer, ref offset, ref value.SpecNames);
						break;
					}
					case 19:
					{
						_list_stringFormatter.Deserialize(buffer, ref offset, ref value.Unlocks);
						break;
					}
					case 20:
					{
						_list_stringFormatter.Deserialize(buffer, ref offset, ref value.UpkeepKeys);
						break;
					}
					case 21:
					{
						_intFormatter.Deserialize(buffer, ref offset, ref value.AutoReportTurn);
						break;
					}
					case 22:
					{
						_intFormatter.Deserialize(buffer, ref offset, ref value.NextFreeTransportRegionID);
						break;
					}
					case 23:
					{
						_intFormatter.Deserialize(buffer, ref offset, ref value.PlayerNum);
						break;
					}
					case 24:
					{
						// Index 24 is AIRand, the only member read through the Random formatter.
						_randomFormatter.Deserialize(buffer, ref offset, ref value.AIRand);
						break;
					}
					case 25:
					{
						_stringFormatter.Deserialize(buffer, ref offset, ref value.CurrentTech);
						break;
					}
					case 26:
					{
						_stringFormatter.Deserialize(buffer, ref offset, ref value.PlatformID);
						break;
					}
					case 27:
					{
						_stringFormatter.Deserialize(buffer, ref offset, ref value.PlayerName);
						break;
					}
					// Any index from 28 up, or below -1, throws with the type name.
					default:
						throw new CerasException("Unknown field mapping ID " + info.RuntimeIndex + " for type ElveNo.APlayerState");
				}
			}
		}
		/// <summary>
		/// Skipping a player state reads all of its nested lists and states into a dropped
		/// instance, so it costs as much as a full read.
		/// </summary>
		public void Skip(System.Byte[] buffer, ref System.Int32 offset)
		{
			var dummy = (ElveNo.APlayerState)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.APlayerState));
			Deserialize(buffer, ref offset, ref dummy);
		}
		public void SetMapping(System.Collections.Generic.List<CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}

	/// <summary>
	/// Formatter for APendingEventInfo, with TurnNumber as index 0 and CardName as index 1.
	/// </summary>
	internal class APendingEventInfoFormatter : Formatters.IFormatter<ElveNo.APendingEventInfo>, Formatters.IGeneratedFormatter
	{
		private System.Collections.Generic.List<CPG.CpgVersioningMapEntry> _versioningMap;
		private Formatters.IFormatter<System.Int32> _intFormatter;
		private Formatters.IFormatter<System.String> _stringFormatter;
		public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.APendingEventInfo value)
		{
			_intFormatter.Serialize(ref buffer, ref offset, value.TurnNumber);
			_stringFormatter.Serialize(ref buffer, ref offset, value.CardName);
		}
		public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.APendingEventInfo value)
		{
			if(_versioningMap == null)
			{
				_intFormatter.Deserialize(buffer, ref offset, ref value.TurnNumber);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.CardName);
				return;
			}
			// With a map, a stored layout holding only CardName (a map of just 1) leaves
			// TurnNumber untouched.
			for(var i = 0; i < _versioningMap.Count; i++ )
			{
				var info = _versioningMap[i];
				switch(info.RuntimeIndex)
				{
					case -1: // member doesnt exist at runtime!
						info.SkipFormatter.Skip(buffer, ref offset);
						continue;
					case 0:
					{
						_intFormatter.Deserialize(buffer, ref offset, ref value.TurnNumber);
						break;
					}
					case 1:
					{
						_stringFormatter.Deserialize(buffer, ref offset, ref value.CardName);
						break;
					}
					default:
						throw new CerasException("Unknown field mapping ID " + info.RuntimeIndex + " for type ElveNo.APendingEventInfo");
				}
			}
		}
		public void Skip(System.Byte[] buffer, ref System.Int32 offset)
		{
			ElveNo.APendingEventInfo dummy = (ElveNo.APendingEventInfo)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.APendingEventInfo));
			Deserialize(buffer, ref offset, ref dummy);
		}
		public void SetMapping(System.Collections.Generic.List<CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}

	/// <summary>
	/// Formatter for AHierarchicalDebugCollection, whose only member Root is handed to the node
	/// formatter. Any nesting below Root is that formatter's work.
	/// </summary>
	internal class AHierarchicalDebugCollectionFormatter : Formatters.IFormatter<ElveNo.AHierarchicalDebugCollection>, Formatters.IGeneratedFormatter
	{
		private System.Collections.Generic.List<CPG.CpgVersioningMapEntry> _versioningMap;
		private Formatters.IFormatter<ElveNo.AHierarchicalDebugDataNode> _aHierarchicalDebugDataNodeFormatter;
		public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.AHierarchicalDebugCollection value)
		{
			_aHierarchicalDebugDataNodeFormatter.Serialize(ref buffer, ref offset, value.Root);
		}
		public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.AHierarchicalDebugCollection value)
		{
			if(_versioningMap == null)
			{
				_aHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Root);
				return;
			}
			// The map can still list extra stored members as -1 entries, which are skipped around
			// the single Root read.
			for(var i = 0; i < _versioningMap.Count; i++ )
			{
				var info = _versioningMap[i];
				switch(info.RuntimeIndex)
				{
					case -1: // member doesnt exist at runtime!
						info.SkipFormatter.Skip(buffer, ref offset);
						continue;
					case 0:
					{
						_aHierarchicalDebugDataNodeFormatter.Deserialize(buffer, ref offset, ref value.Root);
						break;
					}
					default:
						throw new CerasException("Unknown field mapping ID " + info.RuntimeIndex + " for type ElveNo.AHierarchicalDebugCollection");
				}
			}
		}
		public void Skip(System.Byte[] buffer, ref System.Int32 offset)
		{
			ElveNo.AHierarchicalDebugCollection dummy = (ElveNo.AHierarchicalDebugCollection)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AHierarchicalDebugCollection));
			Deserialize(buffer, ref offset, ref dummy);
		}
		public void SetMapping(System.Collections.Generic.List<CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}

	/// <summary>
	/// Formatter for ADecisionHistory: a weighted value table, a ProductionFilter, an int turn
	/// number and three strings.
	/// </summary>
	internal class ADecisionHistoryFormatter : Formatters.IFormatter<ElveNo.ADecisionHistory>, Formatters.IGeneratedFormatter
	{
		private System.Collections.Generic.List<CPG.CpgVersioningMapEntry> _versioningMap;
		private Formatters.IFormatter<ElveNo.AWeightedValueTable<System.String>> _aWeightedValueTable_stringFormatter;
		private Formatters.IFormatter<ElveNo.ProductionFilter> _productionFilterFormatter;
		private Formatters.IFormatter<System.Int32> _intFormatter;
		private Formatters.IFormatter<System.String> _stringFormatter;
		/// <summary>
		/// The write order DecisionWVT, DecisionType, TurnNum, DecisionChoice, DecisionTarget, Note
		/// gives indices 0 to 5.
		/// </summary>
		public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.ADecisionHistory value)
		{
			_aWeightedValueTable_stringFormatter.Serialize(ref buffer, ref offset, value.DecisionWVT);
			_productionFilterFormatter.Serialize(ref buffer, ref offset, value.DecisionType);
			_intFormatter.Serialize(ref buffer, ref offset, value.TurnNum);
			_stringFormatter.Serialize(ref buffer, ref offset, value.DecisionChoice);
			_stringFormatter.Serialize(ref buffer, ref offset, value.DecisionTarget);
			_stringFormatter.Serialize(ref buffer, ref offset, value.Note);
		}
		public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.ADecisionHistory value)
		{
			if(_versioningMap == null)
			{
				_aWeightedValueTable_stringFormatter.Deserialize(buffer, ref offset, ref value.DecisionWVT);
				_productionFilterFormatter.Deserialize(buffer, ref offset, ref value.DecisionType);
				_intFormatter.Deserialize(buffer, ref offset, ref value.TurnNum);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.DecisionChoice);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.DecisionTarget);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.Note);
				return;
			}
			for(var i = 0; i < _versioningMap.Count; i++ )
			{
				var info = _versioningMap[i];
				switch(info.RuntimeIndex)
				{
					case -1: // member doesnt exist at runtime!
						info.SkipFormatter.Skip(buffer, ref offset);
						continue;
					case 0:
					{
						_aWeightedValueTable_stringFormatter.Deserialize(buffer, ref offset, ref value.DecisionWVT);
						break;
					}
					case 1:
					{
						_productionFilterFormatter.Deserialize(buffer, ref offset, ref value.DecisionType);
						break;
					}
					case 2:
					{
						_intFormatter.Deserialize(buffer, ref offset, ref value.TurnNum);
						break;
					}
					// Cases 3, 4 and 5 all use the string formatter. A map that points a stored
					// string at the wrong one of them raises no error; it only fills the wrong
					// field.
					case 3:
					{
						_stringFormatter.Deserialize(buffer, ref offset, ref value.DecisionChoice);
						break;
					}
					case 4:
					{
						_stringFormatter.Deserialize(buffer, ref offset, ref value.DecisionTarget);
						break;
					}
					case 5:
					{
						_stringFormatter.Deserialize(buffer, ref offset, ref value.Note);
						break;
					}
					default:
						throw new CerasException("Unknown field mapping ID " + info.RuntimeIndex + " for type ElveNo.ADecisionHistory");
				}
			}
		}
		public void Skip(System.Byte[] buffer, ref System.Int32 offset)
		{
			var dummy = (ElveNo.ADecisionHistory)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.ADecisionHistory));
			Deserialize(buffer, ref offset, ref dummy);
		}
		public void SetMapping(System.Collections.Generic.List<CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}

	/// <summary>
	/// Formatter for AWeightedValueTable&lt;string&gt;, which has no members to write or read here.
	/// </summary>
	internal class AWeightedValueTable_stringFormatter : Formatters.IFormatter<ElveNo.AWeightedValueTable<System.String>>, Formatters.IGeneratedFormatter
	{
		private System.Collections.Generic.List<CPG.CpgVersioningMapEntry> _versioningMap;
		/// <summary>
		/// Writes nothing, so a value of this type takes no bytes here. This matches the read path
		/// below, which consumes none when no map is set.
		/// </summary>
		public void Serialize(ref System.Byte[] buffer, ref System.Int32 offset, ElveNo.AWeightedValueTable<System.String> value)
		{
		}
		public void Deserialize(System.Byte[] buffer, ref System.Int32 offset, ref ElveNo.AWeightedValueTable<System.String> value)
		{
			// Only a map can make this method read anything. Every entry must be -1 and is
			// skipped, since no member can receive it; any other index throws.
			if(_versioningMap != null)
			{
				for(var i = 0; i < _versioningMap.Count; i++ )
				{
					var info = _versioningMap[i];
					switch(info.RuntimeIndex)
					{
						case -1: // member doesnt exist at runtime!
							info.SkipFormatter.Skip(buffer, ref offset);
							continue;
						default:
							throw new CerasException("Unknown field mapping ID " + info.RuntimeIndex + " for type ElveNo.AWeightedValueTable<string>");
					}
				}
			}
		}
		/// <summary>
		/// Uses the same throwaway instance as the other Skip methods. With no map set, it moves
		/// offset by nothing.
		/// </summary>
		public void Skip(System.Byte[] buffer, ref System.Int32 offset)
		{
			ElveNo.AWeightedValueTable<System.String> dummy = (ElveNo.AWeightedValueTable<System.String>)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ElveNo.AWeightedValueTable<System.String>));
			Deserialize(buffer, ref offset, ref dummy);
		}
		/// <summary>
		/// A map for this type only serves to step over stored members that the current type does
		/// not have.
		/// </summary>
		public void SetMapping(System.Collections.Generic.List<CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}
}
