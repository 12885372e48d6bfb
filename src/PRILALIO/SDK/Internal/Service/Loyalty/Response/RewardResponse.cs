/*
 * Describes a reward by an integer id, a type string and an integer received value.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
	[Preserve]
	internal class RewardResponse
	{
		[Preserve]
		public int id { get; set; }

		[Preserve]
		public string type { get; set; }

		[Preserve]
		public int received { get; set; }
	}
}
