/*
 * Reads, creates and removes the links between the player's account and third-party accounts on
 * the third-party host. Links can be read in two ways: with the player's session, after checking
 * that the player is logged in, or with a third-party credential's own auth header and no login.
 * Every Link and Unlink overload goes through ChangeLink. ChangeLink maps the provider to its
 * universe name, requires a login, targets "links/{universe}" with POST or DELETE, adds the
 * credential as a JSON body when there is one, and authorises the call with the session. All
 * requests start from CreateLinksRequest.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.ThirdParty;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Models;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Result;
using PRILALIO.SDK.Internal.Service.ThirdParty.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;

namespace PRILALIO.SDK.Internal.Service.ThirdParty
{
	/// <summary>
	/// Links between the PRILALIO account and third-party accounts (PSN, Xbox, Nintendo, Apple,
	/// Google, Stadia). A link is made by sending the third-party credential as the body of a
	/// call authorised with the player's session; links are addressed by the provider's
	/// universe name ("psn", "xbox", ...).
	/// </summary>
	[Preserve]
	internal class ThirdPartyService : InternalService, IThirdPartyService
	{
		[Preserve]
		public ThirdPartyService(Context context) : base("ThirdParty", context)
		{
			// The Nintendo Switch sub-service is created once and shares this service's context.
			NintendoSwitch = new NintendoSwitchService(context);
		}

		public INintendoSwitchService NintendoSwitch { get; }

		public async Task<GetAccountLinksResult> GetAccountLinks()
		{
			var fd = new FlowData();
			// The login check comes before any request is built, so a logged-out call never
			// touches the network.
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<GetAccountLinksResult>("get the account links");
			}

			// A null universe targets the plain "links" path, which lists all links. The session
			// auth header must be set, and awaited, before sending.
			RequestBuilder builder = await CreateLinksRequest(fd, RESTMethod.GET, null).SetSessionAuthHeader().ConfigureAwait(false);
			return await SendForLinks(builder, fd).ConfigureAwait(false);
		}

		/// <summary>
		/// The links of the account the third-party credential belongs to; no login is needed.
		/// </summary>
		public Task<GetAccountLinksResult> GetAccountLinks(ICredential credential)
		{
			var fd = new FlowData();
			RequestBuilder builder = CreateLinksRequest(fd, RESTMethod.GET, null);
			// The credential bridge supplies the auth header instead of the session, which is why
			// no login check is made.
			_context.RequestBuilderCredentialBridge.SetAuthHeader(builder, credential);
			return SendForLinks(builder, fd);
		}

		public Task<Contracts.Result> Link(AppleSignInCredential credential) => ChangeLink(RESTMethod.POST, Provider.AppleSignIn, credential);
		public Task<Contracts.Result> Link(GoogleCredential credential) => ChangeLink(RESTMethod.POST, Provider.Google, credential);
		public Task<Contracts.Result> Link(StadiaCredential credential) => ChangeLink(RESTMethod.POST, Provider.Stadia, credential);
		public Task<Contracts.Result> Link(NintendoAccountCredential credential) => ChangeLink(RESTMethod.POST, Provider.NintendoAccount, credential);
		public Task<Contracts.Result> Link(PsnCredential credential) => ChangeLink(RESTMethod.POST, Provider.PSN, credential);
		public Task<Contracts.Result> Link(XboxLiveCredential credential) => ChangeLink(RESTMethod.POST, Provider.XboxLive, credential);

		public Task<Contracts.Result> Unlink(AppleSignInCredential credential) => ChangeLink(RESTMethod.DELETE, Provider.AppleSignIn, credential);
		public Task<Contracts.Result> Unlink(GoogleCredential credential) => ChangeLink(RESTMethod.DELETE, Provider.Google, credential);
		public Task<Contracts.Result> Unlink(StadiaCredential credential) => ChangeLink(RESTMethod.DELETE, Provider.Stadia, credential);
		public Task<Contracts.Result> Unlink(NintendoAccountCredential credential) => ChangeLink(RESTMethod.DELETE, Provider.NintendoAccount, credential);
		public Task<Contracts.Result> Unlink(PsnCredential credential) => ChangeLink(RESTMethod.DELETE, Provider.PSN, credential);
		public Task<Contracts.Result> Unlink(XboxLiveCredential credential) => ChangeLink(RESTMethod.DELETE, Provider.XboxLive, credential);
		/// <summary>
		/// Unlinking by provider alone sends DELETE with no body and no content type.
		/// </summary>
		public Task<Contracts.Result> Unlink(Provider provider) => ChangeLink(RESTMethod.DELETE, provider, null);

		public async Task SetAutoLoginPromptState(AutoLoginPromptState autoLoginPromptState)
		{
			await _context.StateCache.Player.SetThirdPartyAutoLoginPromptState(autoLoginPromptState).ConfigureAwait(false);
		}

		private async Task<Contracts.Result> ChangeLink(RESTMethod method, Provider provider, ICredential credential)
		{
			var fd = new FlowData();
			// The provider is resolved before the login check, so an unknown provider reports
			// InvalidType even when the player is logged out.
			string universe = GetUniverse(provider);
			if (universe == null)
			{
				return new Contracts.Result
				{
					Success = false,
					Error = new Contracts.Error(InvalidInput.InvalidType, "Unknown provider " + provider)
				};
			}

			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn(method == RESTMethod.POST ? "link an account" : "unlink an account");
			}

			RequestBuilder builder = CreateLinksRequest(fd, method, universe);
			// The content type is set only when a body is attached, which keeps credential-less
			// DELETEs bodyless.
			if (credential != null)
			{
				builder.SetContentType(ContentType.JSON);
				_context.RequestBuilderCredentialBridge.SetBody(builder, credential);
			}

			// The auth header is added after the body and just before Send.
			await builder.SetSessionAuthHeader().ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			return CreateResponseParser(response, fd).GetResultObject();
		}

		private RequestBuilder CreateLinksRequest(FlowData fd, RESTMethod method, string universe)
		{
			return CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.ThirdParty)
				.SetPath(universe == null ? "links" : "links/" + universe)
				.SetMethod(method);
		}

		private async Task<GetAccountLinksResult> SendForLinks(RequestBuilder builder, FlowData fd)
		{
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			PRILALIOResponseParser<GetAccountLinksResponse> parser = CreateResponseParser<GetAccountLinksResponse>(response, fd);
			GetAccountLinksResult result = parser.GetResultObject<GetAccountLinksResult>();
			if (result.Success)
			{
				// A missing connections array becomes an empty list, so a successful result never
				// has null AccountLinks. Each link's provider is mapped back from its universe
				// name.
				result.AccountLinks = (parser.GetResponse().connections ?? new AccountLinkResponse[0]).Select(c => new AccountLink
				{
					ParadoxUserId = c.accountId,
					ThirdPartyUserId = c.userid,
					Provider = c.universe.GetProvider()
				}).ToList();
			}

			return result;
		}

		private static string GetUniverse(Provider provider)
		{
			// This is a reverse lookup over the provider table. If several names map to the same
			// provider, the first one enumerated wins; a provider with no entry yields null, which
			// ChangeLink reports as unknown.
			foreach (KeyValuePair<string, Provider> entry in ProviderExtensions.providers)
			{
				if (entry.Value == provider)
				{
					return entry.Key;
				}
			}

			return null;
		}
	}
}
