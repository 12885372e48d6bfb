/*
 * Holds one campaign: an id, a name, a description and start and end dates kept as raw strings,
 * plus the list of RuleResponse rules it contains.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
	[Preserve]
	internal class CampaignResponse
	{
		[Preserve]
		public int id { get; set; }

		[Preserve]
		public string name { get; set; }

		[Preserve]
		public string startDate { get; set; }

		[Preserve]
		public string endDate { get; set; }

		[Preserve]
		public string description { get; set; }

		[Preserve]
		public List<RuleResponse> rules { get; set; }
	}
}
