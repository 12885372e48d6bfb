/*
 * Extends HTTPBodyBase with a single point total for one account: account id, namespace, point
 * type and integer sum.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
	[Preserve]
	internal class UserPointResponse: HTTPBodyBase
	{
		[Preserve]
		public string accountId { get; set; }

		[Preserve]
		public string @namespace { get; set; }

		[Preserve]
		public string pointType { get; set; }

		[Preserve]
		public int sum { get; set; }
	}
}
