using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Util
{
	/// <summary>
	/// The backend host a request goes to. Each service has its own path prefix under the
	/// configured base address; None means the request path is already an absolute URL (signed
	/// download and upload links).
	/// </summary>
	internal static class HostTypes
	{
		internal enum HostType
		{
			None,
			Account,
			Profile,
			Legal,
			CloudSave,
			KeyValue,
			Telemetry,
			Achievements,
			Loyalty,
			Inventory,
			ThirdParty,
			Mods,
			Platypatch
		}

		private static readonly Dictionary<HostType, string> Prefixes = new Dictionary<HostType, string>
		{
			{ HostType.None, "" },
			{ HostType.Account, "accounts" },
			{ HostType.Profile, "profile" },
			{ HostType.Legal, "legal" },
			{ HostType.CloudSave, "cloud" },
			{ HostType.KeyValue, "keyvalue" },
			{ HostType.Telemetry, "telemetry" },
			{ HostType.Achievements, "achievements" },
			{ HostType.Loyalty, "loyalty" },
			{ HostType.Inventory, "inventory" },
			{ HostType.ThirdParty, "thirdparty" },
			{ HostType.Mods, "mods" },
			{ HostType.Platypatch, "platypatch" }
		};

		/// <summary>
		/// The path prefix of a host type, e.g. "accounts" for Account; empty for None.
		/// </summary>
		internal static string GetPrefix(HostType hostType)
		{
			return Prefixes.TryGetValue(hostType, out string prefix) ? prefix : "";
		}
	}
}
