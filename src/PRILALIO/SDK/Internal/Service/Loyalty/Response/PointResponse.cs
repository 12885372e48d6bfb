/*
 * Pairs a point type string with its integer sum.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
	[Preserve]
	internal class PointResponse
	{
		[Preserve]
		public string pointType { get; set; }

		[Preserve]
		public int sum { get; set; }
	}
}
