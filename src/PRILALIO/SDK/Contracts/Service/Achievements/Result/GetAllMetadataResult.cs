/*
 * Result holding achievement metadata in a dictionary; the map is null until assigned, so check it
 * before reading.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Result
{
	[Preserve]
	public class GetAllMetadataResult : Contracts.Result
	{
		[PRILALIO.SDK.Contracts.Attributes.Preserve]
		public Dictionary<string, AchievementsMetadata> Metadata { get; set; }          //key of the dictionary is the achievement name
	}
}
