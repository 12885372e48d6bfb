/*
 * Translates between mod-service enums and their string forms, and converts both ways for mod
 * states and local types. Unlisted enum values mostly become an empty string, while unmatched
 * strings become Unknown or Subscribed. The static lookup dictionaries are built once and are only
 * read.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Internal.Service.Mods.Enums;
using FileType = PRILALIO.SDK.Internal.Service.Mods.Enums.FileType;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
	internal static class EnumConversionExtensions
	{
		internal static string GetFileType(this FileType type)
		{
			switch(type)
			{
				case FileType.Thumbnail: return "thumbnail";
				case FileType.DescriptionImage: return "descriptionImage";
				case FileType.Screenshot: return "screenshot";
				case FileType.Content: return "content";
			}

			// Values outside the listed types yield an empty string, not an exception.
			return "";
		}

		/// <summary>
		/// Maps each SortMethod to its string. GetSortString looks values up here and returns ""
		/// for any method not listed.
		/// </summary>
		private static Dictionary<SortMethod, string> sortKVs = new Dictionary<SortMethod, string>
		{
			{SortMethod.DisplayName, "displayName"},
			{SortMethod.Created, "created"},
			{SortMethod.Updated, "updated"},
			{SortMethod.Rating, "rating"},
			{SortMethod.Popularity, "popularity"},
			{SortMethod.ActivationOrder, "activationOrder"},
		};

		internal static string GetSortString(this SortMethod method) => sortKVs.ContainsKey(method) ? sortKVs[method] : "";

		internal static string GetSearchOrderString(this SearchOrder order)
		{
			switch(order)
			{
				case SearchOrder.Ascending: return "asc";
				case SearchOrder.Descending: return "desc";
			}

			return "";
		}

		/// <summary>
		/// Several keys differ from the enum names. For example, "rejectedVirus" maps to Rejected
		/// and "removedByUser" maps to Removed.
		/// </summary>
		private static Dictionary<string, ModState> statesKVs = new Dictionary<string, ModState>
		{
			{"published", ModState.Published},
			{"publishing", ModState.Publishing},
			{"disabledByManager", ModState.Disabled},
			{"removedByUser", ModState.Removed},
			{"rejectedVirus", ModState.Rejected},
			{"autoBlocked", ModState.AutoBlocked},
		};

		/// <summary>
		/// A null or unlisted string, such as "draft", yields ModState.Unknown rather than
		/// throwing.
		/// </summary>
		internal static ModState GetModState(this string state) =>
			state == null
			? ModState.Unknown
			: statesKVs.ContainsKey(state)
				? statesKVs[state]
				: ModState.Unknown;

		/// <summary>
		/// Scans statesKVs in reverse. No entry maps to Unknown, so an unmatched state such as
		/// Unknown returns "published".
		/// </summary>
		internal static string GetModState(this ModState state)
		{
			string firstKey = "published";

			foreach(KeyValuePair<string, ModState> kv in statesKVs)
			{
				if(kv.Value == state)
				{
					return kv.Key;
				}

				if(kv.Value == ModState.Unknown)
				{
					firstKey = kv.Key;
				}
			}

			return firstKey;
		}

		private static Dictionary<string, LocalType> localtypeKVs = new Dictionary<string, LocalType>
		{
			{"Subscribed", LocalType.Subscribed},
			{"WorkInProgress", LocalType.WorkInProgress},
			{"Unmanaged", LocalType.Unmanaged},
		};

		/// <summary>
		/// A null or unlisted string falls back to Subscribed. Keys are case-sensitive, so
		/// "unmanaged" yields Subscribed, not Unmanaged.
		/// </summary>
		public static LocalType GetLocalType(this string type) => type == null || !localtypeKVs.ContainsKey(type) ? LocalType.Subscribed : localtypeKVs[type];

		public static string GetLocalType(this LocalType type)
		{
			foreach(KeyValuePair<string, LocalType> kv in localtypeKVs)
			{
				if(kv.Value == type)
				{
					return kv.Key;
				}
			}

			return "Subscribed";
		}

		/// <summary>
		/// The comparison ignores case, so "dlc" and "Dlc" both give Dlc. The type must be non-null
		/// because Equals is called on it.
		/// </summary>
		public static DependencyType GetDependencyType(this string type)
		{
			if(type.Equals("DLC", StringComparison.OrdinalIgnoreCase)) return DependencyType.Dlc;
			if(type.Equals("MOD", StringComparison.OrdinalIgnoreCase)) return DependencyType.Mod;

			return DependencyType.Unknown;
		}

		/// <summary>
		/// DoesNotWork maps to the all-lowercase "doesnotwork", and unlisted reasons give "".
		/// </summary>
		internal static string GetReportReason(this ReportReason reason)
		{
			switch(reason)
			{
				case ReportReason.Copyright: return "copyright";
				case ReportReason.Nudity: return "nudity";
				case ReportReason.Violence: return "violence";
				case ReportReason.Harassment: return "harassment";
				case ReportReason.Spam: return "spam";
				case ReportReason.Hate: return "hate";
				case ReportReason.DoesNotWork: return "doesnotwork";
				case ReportReason.Other: return "other";
			}

			return "";
		}
	}
}
