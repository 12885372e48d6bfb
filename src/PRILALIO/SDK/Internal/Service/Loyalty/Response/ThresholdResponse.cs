/*
 * Holds a threshold as an integer id and an integer limit, plus the RewardResponse entries
 * attached to it.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
	[Preserve]
	class ThresholdResponse
	{
		[Preserve]
		public int id { get; set; }

		[Preserve]
		public int limit {get; set;}

		[Preserve]
		public List<RewardResponse> rewards { get; set;}
	}
}
