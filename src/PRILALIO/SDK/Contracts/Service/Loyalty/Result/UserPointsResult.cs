/*
 * Result mapping string keys to integer point values; the dictionary is null until assigned.
 */
using PRILALIO.SDK.Contracts.Attributes;
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Result
{
	[Preserve]
	public class UserPointsResult : PRILALIO.SDK.Contracts.Result
	{
		[Preserve]
		public Dictionary<string, int> Points { get; set; }
	}
}
