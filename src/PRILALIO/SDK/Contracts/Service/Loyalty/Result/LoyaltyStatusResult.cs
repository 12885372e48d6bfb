/*
 * Result combining a list of loyalty campaigns with the thresholds reached for each point type;
 * both lists are null until assigned.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Loyalty.Models;
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Loyalty.Result
{
	[Preserve]
	public class LoyaltyStatusResult : PRILALIO.SDK.Contracts.Result
	{
		[Preserve]
		public List<Campaign> Campaigns { get; set; }

		[Preserve]
		public List<ThresholdReached> ThresholdsReached { get; set;}
	}
}
