/*
 * Turns an ACombatCaptureEvent into bytes and back by passing its six members, in a fixed order,
 * to nested formatters: the event type, a float list, a string list and three strings. Reading
 * follows that same order unless SetMapping has stored a versioning map. In that case the map's
 * entries decide which member each encoded item fills, or whether the item is skipped. Skip reuses
 * Deserialize on a scratch instance only to advance the offset.
 */
using System.Collections.Generic;
using Ceras.Formatters;
using Ceras.Helpers;
using Ceras.Exceptions;
using Ceras;
using ElveNo;
namespace Ceras.AotSerialization
{
	internal class ACombatCaptureEventFormatter : IFormatter<ACombatCaptureEvent>, IFormatter, IGeneratedFormatter
	{
		/// <summary>
		/// Null means the bytes use exactly the order Serialize writes. Non-null holds one entry
		/// per encoded item, in stored order, each naming a member index from 0 to 5 or -1 for
		/// skip.
		/// </summary>
		private List<global::Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
		private IFormatter<global::ElveNo.ACombatCaptureEventType> _aCombatCaptureEventTypeFormatter;
		private IFormatter<List<float>> _list_floatFormatter;
		private IFormatter<List<string>> _list_stringFormatter;
		private IFormatter<string> _stringFormatter;

		/// <summary>
		/// The write order here defines the byte layout and the member indices 0 to 5 used in
		/// Deserialize, so reordering these calls changes both.
		/// </summary>
		public void Serialize(ref byte[] buffer, ref int offset, ACombatCaptureEvent value)
		{
			_aCombatCaptureEventTypeFormatter.Serialize(ref buffer, ref offset, value.EventType);
			_list_floatFormatter.Serialize(ref buffer, ref offset, value.EventParams);
			_list_stringFormatter.Serialize(ref buffer, ref offset, value.EventKeys);
			_stringFormatter.Serialize(ref buffer, ref offset, value.EventSourceID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.EventTargetID);
			_stringFormatter.Serialize(ref buffer, ref offset, value.LogMessage);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ACombatCaptureEvent value)
		{
			if (_versioningMap == null)
			{
				_aCombatCaptureEventTypeFormatter.Deserialize(buffer, ref offset, ref value.EventType);
				_list_floatFormatter.Deserialize(buffer, ref offset, ref value.EventParams);
				_list_stringFormatter.Deserialize(buffer, ref offset, ref value.EventKeys);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.EventSourceID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.EventTargetID);
				_stringFormatter.Deserialize(buffer, ref offset, ref value.LogMessage);
			}
			else
			{
				// Members the map never names are left as they were in value, so they keep
				// whatever the caller passed in.
				for (int i = 0; i < _versioningMap.Count; i++)
				{
					global::Ceras.CPG.CpgVersioningMapEntry cpgVersioningMapEntry = _versioningMap[i];
					switch (cpgVersioningMapEntry.RuntimeIndex)
					{
					case -1:
						cpgVersioningMapEntry.SkipFormatter.Skip(buffer, ref offset);
						break;
					case 0:
						_aCombatCaptureEventTypeFormatter.Deserialize(buffer, ref offset, ref value.EventType);
						break;
					case 1:
						_list_floatFormatter.Deserialize(buffer, ref offset, ref value.EventParams);
						break;
					case 2:
						_list_stringFormatter.Deserialize(buffer, ref offset, ref value.EventKeys);
						break;
					case 3:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.EventSourceID);
						break;
					case 4:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.EventTargetID);
						break;
					case 5:
						_stringFormatter.Deserialize(buffer, ref offset, ref value.LogMessage);
						break;
					// Any index above 5 or below -1 stops the read with an exception naming the
					// index and the type.
					default:
						throw new CerasException(string.Format("Unknown field mapping ID {0} for type {1}", cpgVersioningMapEntry.RuntimeIndex, "ElveNo.ACombatCaptureEvent"));
					}
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			ACombatCaptureEvent value = new ACombatCaptureEvent();
			Deserialize(buffer, ref offset, ref value);
		}

		public void SetMapping(List<global::Ceras.CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}
}
