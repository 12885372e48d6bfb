/*
 * Encodes an ACombatCaptureRound as its event list followed by its proxy list, each handled by a
 * nested list formatter. Deserialize reads the two back in that order, or follows a versioning map
 * when SetMapping has set one. Skip decodes into a scratch instance just to move the offset.
 */
using System.Collections.Generic;
using Ceras.Formatters;
using Ceras.Helpers;
using Ceras.Exceptions;
using Ceras;
using ElveNo;
namespace Ceras.AotSerialization
{
	internal class ACombatCaptureRoundFormatter : IFormatter<ACombatCaptureRound>, IFormatter, IGeneratedFormatter
	{
		private List<global::Ceras.CPG.CpgVersioningMapEntry> _versioningMap;
		private IFormatter<List<global::ElveNo.ACombatCaptureEvent>> _list_ACombatCaptureEventFormatter;
		private IFormatter<List<global::ElveNo.ACombatProxy>> _list_ACombatProxyFormatter;

		public void Serialize(ref byte[] buffer, ref int offset, ACombatCaptureRound value)
		{
			_list_ACombatCaptureEventFormatter.Serialize(ref buffer, ref offset, value.Events);
			_list_ACombatProxyFormatter.Serialize(ref buffer, ref offset, value.Proxies);
		}

		public void Deserialize(byte[] buffer, ref int offset, ref ACombatCaptureRound value)
		{
			if (_versioningMap == null)
			{
				_list_ACombatCaptureEventFormatter.Deserialize(buffer, ref offset, ref value.Events);
				_list_ACombatProxyFormatter.Deserialize(buffer, ref offset, ref value.Proxies);
			}
			else
			{
				// With a map, index 0 means Events, 1 means Proxies and -1 means a stored item to
				// step over. A map listing only 1 leaves Events as they were.
				for (int i = 0; i < _versioningMap.Count; i++)
				{
					global::Ceras.CPG.CpgVersioningMapEntry cpgVersioningMapEntry = _versioningMap[i];
					switch (cpgVersioningMapEntry.RuntimeIndex)
					{
					case -1:
						cpgVersioningMapEntry.SkipFormatter.Skip(buffer, ref offset);
						break;
					case 0:
						_list_ACombatCaptureEventFormatter.Deserialize(buffer, ref offset, ref value.Events);
						break;
					case 1:
						_list_ACombatProxyFormatter.Deserialize(buffer, ref offset, ref value.Proxies);
						break;
					default:
						throw new CerasException(string.Format("Unknown field mapping ID {0} for type {1}", cpgVersioningMapEntry.RuntimeIndex, "ElveNo.ACombatCaptureRound"));
					}
				}
			}
		}

		public void Skip(byte[] buffer, ref int offset)
		{
			// GetUninitializedObject builds the instance without running any constructor or field
			// initializer, so every field starts at its default before Deserialize fills it.
			ACombatCaptureRound value = (ACombatCaptureRound)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ACombatCaptureRound));
			Deserialize(buffer, ref offset, ref value);
		}

		public void SetMapping(List<global::Ceras.CPG.CpgVersioningMapEntry> mapping)
		{
			_versioningMap = mapping;
		}
	}
}
