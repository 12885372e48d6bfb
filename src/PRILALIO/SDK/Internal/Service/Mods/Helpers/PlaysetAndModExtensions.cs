/*
 * Builds string keys for mods and playsets and adjusts playset totals when mods are added or
 * removed. Most mod keys reduce to "id_version"; work-in-progress mods use Id, unmanaged mods use
 * Path, and playsets use their id or a padded local key.
 */
using System;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
	public static class PlaysetAndModExtensions
	{
		/// <summary>
		/// A mod with a positive id that is subscribed or has no LocalData is keyed by id and
		/// version, so id 7 with version "1.2" gives "7_1.2". Any other mod is keyed by its Name.
		/// </summary>
		public static string GetKey(this IMod mod)
		{
			return mod.Id > 0 && (mod.LocalData == null || mod.LocalData.LocalType == LocalType.Subscribed)
				           ? mod.Id.GetKey(mod.Version)
				           : mod.Name;
		}
        public static string GetKey(this ModDetails mod)
        {
            return mod.Id.GetKey(mod.Version);
        }

		public static string GetModKey(this int id, string version)
		{
			return id.GetKey(version);
		}

		public static string GetKey(this PlaysetSubscribedModMetaData playsetSubscribedMod)
		{
			return playsetSubscribedMod.Id.GetKey(playsetSubscribedMod.Version);
		}

		public static string GetKey(this PlaysetWipModMetaData playsetWipMod)
		{
			return playsetWipMod.Id;
		}

		public static string GetKey(this PlaysetUnmanagedModMetaData playsetUnmanagedMod)
		{
			return playsetUnmanagedMod.Path;
		}

		/// <summary>
		/// A null or empty version becomes "-", so id 7 with no version gives "7_-".
		/// </summary>
		internal static string GetKey(this int id, string version)
		{
			return $"{id}_{(string.IsNullOrEmpty(version) ? "-" : version)}";
		}

		internal static string GetKey(this PlaysetSubscribedMod playsetSubscribedMod)
		{
			return playsetSubscribedMod.Id.GetKey(playsetSubscribedMod.Version.ToString());
		}

		internal static string GetKey(this CachedPlaysetMetaData cachedPlaysetMetaData)
		{
			return cachedPlaysetMetaData.GeneralDataTracked.TrackedObject.GetKey();
		}

		/// <summary>
		/// A playset never synced with the backend has a null UpdatedSyncedWithBackend and gets the
		/// padded local key; a synced playset uses its plain id.
		/// </summary>
		internal static string GetKey(this PlaysetGeneralMetaData playsetGeneralMetaData)
		{
			return playsetGeneralMetaData.UpdatedSyncedWithBackend is null
				       ? playsetGeneralMetaData.Id.GetLocalPlaysetKey()
				       : playsetGeneralMetaData.Id.ToString();
		}

		/// <summary>
		/// Pass the same modSize that UpdateMetaFromAddedMod added for this mod so the totals stay
		/// consistent. Both methods stamp Updated with local time.
		/// </summary>
		internal static void UpdateMetaFromRemovedMod(this PlaysetGeneralMetaData playsetGeneralMetaData, ulong modSize)
		{
			playsetGeneralMetaData.ModsCount -= 1;
			playsetGeneralMetaData.ModsSize -= modSize;
			playsetGeneralMetaData.Updated = DateTime.Now;
		}

		internal static void UpdateMetaFromAddedMod(this PlaysetGeneralMetaData playsetGeneralMetaData, ulong modSize)
		{
			playsetGeneralMetaData.ModsCount += 1;
			playsetGeneralMetaData.ModsSize += modSize;
			playsetGeneralMetaData.Updated = DateTime.Now;
		}

		/// <summary>
		/// A mod without LocalData counts as not subscribed here, unlike GetKey, which keys it by
		/// id and version.
		/// </summary>
		internal static bool IsSubscribedMod(this IMod mod)
		{
			return mod.LocalData != null && mod.LocalData.LocalType == LocalType.Subscribed;
		}

		internal static bool IsSubscribedMod(this IPlaysetMod mod)
		{
			return mod.LocalData != null && mod.LocalData.LocalType == LocalType.Subscribed;
		}
	}
}
