using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Result
{
	/// <summary>
	/// Each value bundles metadata and progress, so one lookup gives both.
	/// </summary>
	[Preserve]
	public class ListResult : Contracts.Result
	{
		[PRILALIO.SDK.Contracts.Attributes.Preserve]
		public Dictionary<string, Achievement> Achievements { get; set; }          //key of the dictionary is the achievement name
	}
}
