/*
 * Extends HTTPBodyBase with an account id and a namespace, plus a list of PointResponse entries
 * that each pair a type with a sum.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
	[Preserve]
	internal class UserPointsResponse : HTTPBodyBase
	{
		[Preserve]
		public string accountId { get; set; }

		[Preserve]
		public string @namespace { get; set; }

		[Preserve]
		public List<PointResponse> points { get; set; }
	}
}
