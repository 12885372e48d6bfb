/*
 * Groups a list of ThresholdResponse entries under one point type string. UserStatusResponse holds
 * a list of these.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
	[Preserve]
	class ThreasholdReachedResponse
	{
		[Preserve]
		public string pointType { get; set; }

		[Preserve]
		public List<ThresholdResponse> thresholds { get; set; }
	}
}
