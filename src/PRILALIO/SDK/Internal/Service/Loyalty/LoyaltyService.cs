/*
 * Reads the signed-in player's loyalty point totals, reads the running campaigns and reached
 * thresholds, and registers loyalty events, all against the Loyalty host. Each method creates its
 * own flow data, checks the login state, builds a request with the session auth header and sends
 * it. It then reads the reply into a response DTO and maps it onto a result only when the parser
 * reports success. Reward lists from both campaign rules and reached thresholds share one
 * converter, ToRewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Loyalty;
using PRILALIO.SDK.Contracts.Service.Loyalty.Enums;
using PRILALIO.SDK.Contracts.Service.Loyalty.Models;
using PRILALIO.SDK.Contracts.Service.Loyalty.Result;
using PRILALIO.SDK.Internal.Service.Loyalty.Request;
using PRILALIO.SDK.Internal.Service.Loyalty.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;

namespace PRILALIO.SDK.Internal.Service.Loyalty
{
	/// <summary>
	/// The player's loyalty points per point type, the running campaigns with the thresholds the
	/// player has reached, and registration of loyalty events for this game.
	/// </summary>
	[Preserve]
	internal class LoyaltyService : InternalService, ILoyaltyService
	{
		[Preserve]
		public LoyaltyService(Context context) : base("Loyalty", context)
		{
		}

		public async Task<UserPointsResult> GetPoints(string pointType = null)
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<UserPointsResult>("get the loyalty points");
			}

			// A null or empty pointType asks for all point types at "points". Otherwise the type
			// is URL-escaped into the path, so "gold coins" becomes "points/gold%20coins".
			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Loyalty)
				.SetPath(string.IsNullOrEmpty(pointType) ? "points" : "points/" + Uri.EscapeDataString(pointType))
				.SetMethod(RESTMethod.GET)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);

			// The two paths return different reply shapes, a list for all types and a single entry
			// for one type, so each gets its own parser type.
			if (string.IsNullOrEmpty(pointType))
			{
				PRILALIOResponseParser<UserPointsResponse> parser = CreateResponseParser<UserPointsResponse>(response, fd);
				UserPointsResult result = parser.GetResultObject<UserPointsResult>();
				if (result.Success)
				{
					result.Points = new Dictionary<string, int>();
					// A missing list gives an empty dictionary. If a point type appears twice, the
					// later sum overwrites the earlier one.
					foreach (PointResponse point in parser.GetResponse().points ?? new List<PointResponse>())
					{
						result.Points[point.pointType] = point.sum;
					}
				}

				return result;
			}
			else
			{
				PRILALIOResponseParser<UserPointResponse> parser = CreateResponseParser<UserPointResponse>(response, fd);
				UserPointsResult result = parser.GetResultObject<UserPointsResult>();
				if (result.Success)
				{
					// The reply's own point type is the key, and the requested name is used only
					// when the reply leaves it out.
					result.Points = new Dictionary<string, int> { { parser.GetResponse().pointType ?? pointType, parser.GetResponse().sum } };
				}

				return result;
			}
		}

		public async Task<LoyaltyStatusResult> GetStatus(string @event = null, string type = null)
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<LoyaltyStatusResult>("get the loyalty status");
			}

			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Loyalty)
				.SetPath("status")
				.SetMethod(RESTMethod.GET)
				.AddQuery("event", @event)
				.AddQuery("type", type)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);

			PRILALIOResponseParser<UserStatusResponse> parser = CreateResponseParser<UserStatusResponse>(response, fd);
			LoyaltyStatusResult result = parser.GetResultObject<LoyaltyStatusResult>();
			if (!result.Success)
			{
				return result;
			}

			// Campaigns and reached thresholds are mapped only after the success check. Any null
			// list in the reply becomes an empty one, so the result never holds null collections.
			UserStatusResponse body = parser.GetResponse();
			result.Campaigns = (body.campaigns ?? new List<CampaignResponse>()).Select(c => new Campaign
			{
				Name = c.name,
				Start = ParseDateTime(c.startDate, nameof(GetStatus), "campaign start", fd),
				End = ParseDateTime(c.endDate, nameof(GetStatus), "campaign end", fd),
				Description = c.description,
				Rules = (c.rules ?? new List<RuleResponse>()).Select(r => new Rule
				{
					Event = r.@event,
					Type = r.type,
					Metadata = r.metadata,
					Description = r.description,
					Rewards = ToRewards(r.rewards)
				}).ToList()
			}).ToList();
			result.ThresholdsReached = (body.userThresholdsReached ?? new List<ThreasholdReachedResponse>()).Select(t => new ThresholdReached
			{
				PointType = t.pointType,
				Thresholds = (t.thresholds ?? new List<ThresholdResponse>()).Select(th => new Threshold
				{
					Limit = th.limit,
					Rewards = ToRewards(th.rewards)
				}).ToList()
			}).ToList();
			return result;
		}

		public async Task<Contracts.Result> RegisterEvent(string @event, string type)
		{
			var fd = new FlowData();
			// Input is checked before the login state, so missing arguments fail without any
			// network call, even when logged out.
			if (string.IsNullOrEmpty(@event) || string.IsNullOrEmpty(type))
			{
				return new Contracts.Result
				{
					Success = false,
					Error = new Contracts.Error(InvalidInput.MissingParameter, "An event and a type are required")
				};
			}

			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn("register a loyalty event");
			}

			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Loyalty)
				.SetPath("events")
				.SetMethod(RESTMethod.POST)
				.SetContentType(ContentType.JSON)
				.SetBody(new RegisterLoyaltyEventRequest { @namespace = _context.Namespace, @event = @event, type = type })
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			return CreateResponseParser(response, fd).GetResultObject();
		}

		private static List<Reward> ToRewards(List<RewardResponse> rewards)
		{
			// The reward type is parsed case-insensitively, so "point" matches RewardType.Point.
			// Unknown or null strings also fall back to RewardType.Point.
			return (rewards ?? new List<RewardResponse>()).Select(r => new Reward
			{
				Type = Enum.TryParse(r.type, true, out RewardType rewardType) ? rewardType : RewardType.Point,
				Received = r.received
			}).ToList();
		}
	}
}
