/*
 * Extends HTTPBodyBase with two lists: CampaignResponse entries, which nest rules and rewards, and
 * ThreasholdReachedResponse entries grouped by point type.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Loyalty.Response
{
	[Preserve]
	internal class UserStatusResponse: HTTPBodyBase
	{
		[Preserve]
		public List<CampaignResponse> campaigns { get; set; }

		[Preserve]
		public List<ThreasholdReachedResponse> userThresholdsReached { get; set; }
	}
}
