using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Achievements.Models;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Result
{
	/// <summary>
	/// Progress only; pair it with GetAllMetadataResult through the shared achievement-name key.
	/// </summary>
	[Preserve]
	public class GetAllProgressResult : Contracts.Result
	{
		[PRILALIO.SDK.Contracts.Attributes.Preserve]
		public Dictionary<string, ProgressModel> Progress { get; set; }          //key of the dictionary is the achievement name
	}
}
