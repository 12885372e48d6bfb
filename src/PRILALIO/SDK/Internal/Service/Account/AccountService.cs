/*
 * Account operations against the backend's Account host. Each public method creates a FlowData
 * that tags its log lines. It then builds a request with CreateRequestBuilder, sends it and turns
 * the reply into a result with CreateResponseParser. Create, Login and Startup all end in
 * HandleLoginResponse, which is the only place here that calls SetLoggedIn and fetches unviewed
 * legal documents. Methods that need a session check GetLoggedIn first and return NotLoggedIn
 * without sending anything. Logout always clears the local session. Startup clears it only when
 * the refresh token is refused.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Account;
using PRILALIO.SDK.Contracts.Service.Account.Result;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Contracts.Service.Legal.Result;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Account.Models;
using PRILALIO.SDK.Internal.Service.Account.Request;
using PRILALIO.SDK.Internal.Service.Account.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Service.Account
{
	/// <summary>
	/// Account creation, login (by credential or, at startup, by the cached refresh token),
	/// logout and account details. A successful login is stored in the state cache through
	/// Context.SetLoggedIn and fetches the legal documents the player has not viewed yet.
	/// </summary>
	[Preserve]
	internal class AccountService : InternalService, IAccountService
	{
		[Preserve]
		public AccountService(Context context) : base("Account", context)
		{
		}

		public Task<CreateResult> Create(EmailAndPasswordCredential emailAndPassword, Language language, Country country, DateTime dateOfBirth)
		{
			// Sends every optional field as null and marketingPermission as false; only source is
			// passed explicitly.
			return Create(emailAndPassword, language, country, dateOfBirth, null);
		}

		public async Task<CreateResult> Create(EmailAndPasswordCredential emailAndPassword, Language language, Country country,
			DateTime dateOfBirth, string source = null, string referer = null, string sourceService = null, string campaign = null,
			string medium = null, string channel = null, string firstName = null, string lastName = null, string addressLine1 = null,
			string addressLine2 = null, string city = null, string state = null, string zipCode = null, string emailTemplate = null,
			string landingUrl = null, string refererAccount = null, bool marketingPermission = false)
		{
			var fd = new FlowData();
			Log("Account.Create", LogLevel.L0_Info, fd);

			// Checked before any network call, so this failure carries no RequestId.
			if (emailAndPassword == null || string.IsNullOrEmpty(emailAndPassword.Email) || string.IsNullOrEmpty(emailAndPassword.Password))
			{
				return new CreateResult
				{
					Success = false,
					Error = new Error(InvalidInput.MissingParameter, "An email and a password are required")
				};
			}

			var input = new CreateAccountInputData
			{
				EmailAndPassword = emailAndPassword,
				Language = language,
				Country = country,
				DateOfBirth = dateOfBirth,
				Source = source,
				Referer = referer,
				SourceService = sourceService,
				Campaign = campaign,
				Medium = medium,
				Channel = channel,
				FirstName = firstName,
				LastName = lastName,
				AddressLine1 = addressLine1,
				AddressLine2 = addressLine2,
				City = city,
				State = state,
				ZipCode = zipCode,
				EmailTemplate = emailTemplate,
				LandingUrl = landingUrl,
				RefererAccount = refererAccount,
				MarketingPermission = marketingPermission
			};

			// No auth header is set on this request, unlike UpdateDetails and GetDetails.
			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Account)
				.SetMethod(RESTMethod.POST)
				.SetContentType(ContentType.JSON)
				.SetBody(input.ToAccountCreateDescRequest())
				.Send()
				.ConfigureAwait(false);

			// The create reply is parsed as a login reply. A successful create therefore also
			// stores the session and loads legal documents, and CreateResult is built from that
			// LoginResult.
			LoginResult login = await HandleLoginResponse(response, fd).ConfigureAwait(false);
			return new CreateResult(login);
		}

		public async Task<Contracts.Result> UpdateDetails(Language? language = null, Country? country = null, DateTime? dateOfBirth = null,
			string firstName = null, string lastName = null, string addressLine1 = null, string addressLine2 = null,
			string city = null, string state = null, string zipCode = null)
		{
			var fd = new FlowData();
			// The login check comes before the request is built, so a logged-out caller gets
			// NotLoggedIn with no traffic.
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn("update the account details");
			}

			var input = new UpdateAccountDetailsInputData
			{
				Language = language,
				Country = country,
				DateOfBirth = dateOfBirth,
				FirstName = firstName,
				LastName = lastName,
				AddressLine1 = addressLine1,
				AddressLine2 = addressLine2,
				City = city,
				State = state,
				ZipCode = zipCode
			};

			// SetSessionAuthHeader returns a task, so the builder chain is awaited here and sent
			// on the next line. Calls without a session header send directly in one chain.
			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Account)
				.SetPath("details")
				.SetMethod(RESTMethod.PATCH)
				.SetContentType(ContentType.JSON)
				.SetBody(input.ToAccountCreateDetailsRequest())
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			// Only success, error and request id come back; the reply body is not read.
			return CreateResponseParser(response, fd).GetResultObject();
		}

		public async Task<GetDetailsResult> GetDetails()
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<GetDetailsResult>("get the account details");
			}

			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Account)
				.SetPath("details")
				.SetMethod(RESTMethod.GET)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);

			PRILALIOResponseParser<GetDetailsResponse> parser = CreateResponseParser<GetDetailsResponse>(response, fd);
			GetDetailsResult result = parser.GetResultObject<GetDetailsResult>();
			// The details are mapped only on success, so a failed result keeps the default detail
			// values.
			if (result.Success)
			{
				result.FromGetDetailsResponse(parser.GetResponse(), _context.Logger, fd);
			}

			return result;
		}

		/// <summary>
		/// Asks the backend whether an account exists for the credential; a NotFound answer is a
		/// successful call with AccountExists false.
		/// </summary>
		public async Task<ExistsResult> Exists(ICredential credential)
		{
			var fd = new FlowData();
			RequestBuilder builder = CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Account)
				.SetPath("exists")
				.SetMethod(RESTMethod.GET);
			// The header comes from the given credential, not from a stored session, so this works
			// while logged out.
			_context.RequestBuilderCredentialBridge.SetAuthHeader(builder, credential);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);

			ExistsResult result = CreateResponseParser(response, fd).GetResultObject<ExistsResult>();
			if (result.Success)
			{
				// A success reply means the account exists. A NotFound error becomes Success true
				// with AccountExists false. Any other error is returned unchanged and
				// AccountExists keeps its default.
				result.AccountExists = true;
			}
			else if (result.Error != null && result.Error.Category == BaseCategory.NotFound)
			{
				result.Success = true;
				result.Error = null;
				result.AccountExists = false;
			}

			return result;
		}

		public async Task<LoginResult> Login(ICredential credential)
		{
			var fd = new FlowData();
			Log("Account.Login", LogLevel.L0_Info, fd);

			RequestBuilder builder = CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Account)
				.SetPath("sessions")
				.SetMethod(RESTMethod.POST);
			// There is no GetLoggedIn check. A new login replaces whatever SetLoggedIn stored
			// before.
			_context.RequestBuilderCredentialBridge.SetAuthHeader(builder, credential);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);

			return await HandleLoginResponse(response, fd).ConfigureAwait(false);
		}

		/// <summary>
		/// Ends the session on the backend and forgets it locally; the local state is cleared even
		/// when the backend call fails.
		/// </summary>
		public async Task<Contracts.Result> Logout()
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn("log out");
			}

			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Account)
				.SetPath("sessions")
				.SetMethod(RESTMethod.DELETE)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			// The reply is parsed before the local session is cleared, so the RequestId and error
			// are still available.
			Contracts.Result result = CreateResponseParser(response, fd).GetResultObject();

			// Runs whether or not the backend accepted the logout.
			await _context.ClearLoginSession(true).ConfigureAwait(false);

			if (!result.Success)
			{
				Log("Remote logout failed; the local session was cleared", LogLevel.L2_Warning, fd);
				// The backend's error details and raw text are carried over into a
				// RemoteLogoutFailed error, with empty strings when there is no error. The
				// RequestId is kept.
				return new Contracts.Result
				{
					Success = false,
					RequestId = result.RequestId,
					Error = new Error(InternalError.RemoteLogoutFailed, result.Error?.Details ?? "", result.Error?.Raw ?? "")
				};
			}

			return result;
		}

		public async Task<Contracts.Result> ResetPassword(string email)
		{
			var fd = new FlowData();
			// Both null and empty email are refused before any request.
			if (string.IsNullOrEmpty(email))
			{
				return new Contracts.Result
				{
					Success = false,
					Error = new Error(InvalidInput.MissingParameter, "An email is required")
				};
			}

			// Sent without any auth header, so it works while logged out.
			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Account)
				.SetPath("password-reset")
				.SetMethod(RESTMethod.POST)
				.SetContentType(ContentType.JSON)
				.SetBody(new PasswordResetRequest { email = email })
				.Send()
				.ConfigureAwait(false);
			return CreateResponseParser(response, fd).GetResultObject();
		}

		/// <summary>
		/// Logs in again with the cached refresh token, if there is one. Without one, or when the
		/// backend refuses it, the result is a successful call with IsLoggedIn false.
		/// </summary>
		public async Task<StartupResult> Startup()
		{
			var fd = new FlowData();
			// Both are read before the token check, since the player's auto-login prompt state
			// goes into the result on either path.
			ISessionData session = await _context.StateCache.GetSessionData().ConfigureAwait(false);
			PlayerData player = await _context.StateCache.GetPlayerData().ConfigureAwait(false);

			// With no cached refresh token nothing is sent and the result is a successful start
			// that is not logged in.
			if (string.IsNullOrEmpty(session.RefreshToken))
			{
				return new StartupResult
				{
					Success = true,
					IsLoggedIn = false,
					AutoLoginPromptState = player.ThirdPartyAutoLoginPromptState
				};
			}

			// The refresh token goes into the auth header as the JSON form of a RenewalAuthModel,
			// not as a session header.
			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Account)
				.SetPath("sessions/renew")
				.SetMethod(RESTMethod.POST)
				.SetAuthHeader(new RenewalAuthModel(session.RefreshToken).ToJson())
				.Send()
				.ConfigureAwait(false);

			LoginResult login = await HandleLoginResponse(response, fd).ConfigureAwait(false);
			// Only a NotAuthorized error clears the session. Any other failure keeps the refresh
			// token, so a later Startup sends it again.
			if (!login.Success && login.Error != null && login.Error.Category == BaseCategory.NotAuthorized)
			{
				// The refresh token is no longer accepted: forget it, so the next start does not
				// try it again.
				await _context.ClearLoginSession(true).ConfigureAwait(false);
			}

			// On failure the StartupResult is built from the failed login, so its Success follows
			// the renewal; only the no-token path above reports success without logging in.
			return new StartupResult(login, player.ThirdPartyAutoLoginPromptState);
		}

		/// <summary>
		/// Turns a session reply into a LoginResult, stores the session and reads the unviewed
		/// legal documents.
		/// </summary>
		private async Task<LoginResult> HandleLoginResponse(Network.Models.Response response, FlowData fd)
		{
			PRILALIOResponseParser<AccountLoginResponse> parser = CreateResponseParser<AccountLoginResponse>(response, fd);
			LoginResult result = parser.GetResultObject<LoginResult>();
			// A failed parse is returned as is, and no local state changes.
			if (!result.Success)
			{
				return result;
			}

			SessionResponse session = parser.GetResponse().session;
			// A success reply with no session or an empty token becomes an UnexpectedResponseError
			// failure. This keeps SetLoggedIn from ever storing an empty token, and the RequestId
			// is kept.
			if (session == null || string.IsNullOrEmpty(session.token))
			{
				return new LoginResult
				{
					Success = false,
					RequestId = result.RequestId,
					Error = new Error(InvalidNetworkResponse.UnexpectedResponseError, "The reply holds no session")
				};
			}

			// Passes null when the reply has no trust level.
			TrustLevel trustLevel = TrustLevelHelper.GetTrustLevel(session.trustLevel?.name);
			// The reply's namespace is used when present; otherwise the context's current
			// Namespace is stored.
			await _context.SetLoggedIn(session.userid, session.token, session.refresh_token, trustLevel,
				session.@namespace ?? _context.Namespace, fd).ConfigureAwait(false);

			result.UserId = session.userid;
			result.SessionToken = session.token;
			result.TrustLevel = trustLevel;
			// Starts as an empty list so callers never get null, even when the legal call fails.
			result.LegalDocuments = new List<Document>();

			// Runs only after SetLoggedIn has stored the new session.
			ListUnviewedResult unviewed = await _context.Legal.ListUnviewed().ConfigureAwait(false);
			if (unviewed.Success && unviewed.Documents != null)
			{
				result.LegalDocuments = unviewed.Documents;
			}
			else
			{
				// A legal lookup failure only logs a warning; the login still returns Success with
				// an empty document list.
				Log("Could not read the unviewed legal documents after login", LogLevel.L2_Warning, fd);
			}

			return result;
		}
	}
}
