/*
 * Describes a rule by id, event, type and description, with metadata kept as one raw string, and
 * lists the RewardResponse entries attached to it.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
	[Preserve]
	internal class RuleResponse
	{
		[Preserve]
		public int id { get; set; }

		[Preserve]
		public string @event { get; set; }

		[Preserve]
		public string type { get; set; }

		[Preserve]
		public string metadata { get; set; }

		[Preserve]
		public string description { get; set; }

		[Preserve]
		public List<RewardResponse> rewards { get; set; }
	}
}
