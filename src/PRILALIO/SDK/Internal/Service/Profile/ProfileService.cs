/*
 * Reads and sets the player's display names through the Profile host, using the path social or
 * game in the same request flow. Every call first requires a logged-in context. Reading fetches
 * social and then game, and it fails only when social fails or game fails for a reason other than
 * NotFound. Setting sends the name, plus the context namespace for the game name only.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Profile;
using PRILALIO.SDK.Contracts.Service.Profile.Models;
using PRILALIO.SDK.Internal.Service.Profile.Request;
using PRILALIO.SDK.Internal.Service.Profile.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using GetProfileResult = PRILALIO.SDK.Contracts.Service.Profile.Result.GetProfileResult;

namespace PRILALIO.SDK.Internal.Service.Profile
{
	/// <summary>
	/// The player's display names: the social one (across games) and the one for this game's
	/// namespace.
	/// </summary>
	[Preserve]
	internal class ProfileService : InternalService, IProfileService
	{
		[Preserve]
		public ProfileService(Context context) : base("Profile", context)
		{
		}

		public Task<Contracts.Result> CreateGameDisplayName(string displayName)
		{
			// The game name is scoped by the context's namespace, while the social name sends a
			// null namespace.
			return CreateDisplayName("game", displayName, _context.Namespace);
		}

		public Task<Contracts.Result> CreateSocialDisplayName(string displayName)
		{
			return CreateDisplayName("social", displayName, null);
		}

		/// <summary>
		/// Reads both profiles. A game profile the backend does not have (NotFound) leaves Game
		/// null without failing the call.
		/// </summary>
		public async Task<GetProfileResult> Get()
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<GetProfileResult>("get the profile");
			}

			(Contracts.Result socialResult, UserProfile social) = await GetProfile("social", fd).ConfigureAwait(false);
			if (!socialResult.Success)
			{
				// A social failure returns before the game profile is requested.
				return socialResult.CastTo<GetProfileResult>();
			}

			(Contracts.Result gameResult, UserProfile game) = await GetProfile("game", fd).ConfigureAwait(false);
			if (!gameResult.Success && gameResult.Error?.Category != BaseCategory.NotFound)
			{
				return gameResult.CastTo<GetProfileResult>();
			}

			return new GetProfileResult
			{
				Success = true,
				RequestId = socialResult.RequestId,
				Social = social,
				Game = game
			};
		}

		private async Task<(Contracts.Result, UserProfile)> GetProfile(string kind, FlowData fd)
		{
			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Profile)
				.SetPath(kind)
				.SetMethod(RESTMethod.GET)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);

			PRILALIOResponseParser<GetProfileResponse> parser = CreateResponseParser<GetProfileResponse>(response, fd);
			Contracts.Result result = parser.GetResultObject();
			if (!result.Success)
			{
				return (result, null);
			}

			GetProfileResponse body = parser.GetResponse();
			return (result, new UserProfile
			{
				DisplayName = body.username,
				IsBanned = string.Equals(body.isBanned, "true", System.StringComparison.OrdinalIgnoreCase),
				Developer = string.Equals(body.developer, "true", System.StringComparison.OrdinalIgnoreCase)
			});
		}

		private async Task<Contracts.Result> CreateDisplayName(string kind, string displayName, string @namespace)
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn("set a display name");
			}

			// Checked after the login check, so a logged-out caller gets NotLoggedIn even when the
			// name is empty. An empty or blank name never reaches the backend.
			if (string.IsNullOrWhiteSpace(displayName))
			{
				return new Contracts.Result
				{
					Success = false,
					Error = new Error(InvalidInput.MissingParameter, "A display name is required")
				};
			}

			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Profile)
				.SetPath(kind)
				.SetMethod(RESTMethod.POST)
				.SetContentType(ContentType.JSON)
				.SetBody(new CreateSocialDisplayNameRequest { username = displayName, @namespace = @namespace })
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			return CreateResponseParser(response, fd).GetResultObject();
		}
	}
}
