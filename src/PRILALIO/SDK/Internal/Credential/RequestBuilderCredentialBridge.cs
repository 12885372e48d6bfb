/*
 * Turns a credential into request content. Session and refresh tokens are serialized here as JSON
 * auth models for the header. The email-and-password credential goes to its own header extension,
 * and platform credentials go to their extensions for both header and body. Any other type, or
 * null, leaves the builder carrying an error instead of content.
 */
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Credential
{
	/// <summary>
	/// Dispatches a credential of unknown concrete type to the typed RequestBuilder extension
	/// for it. A credential with no header or body form sets an InvalidInput error on the
	/// builder, so the later Send fails without a network call.
	/// </summary>
	internal class RequestBuilderCredentialBridge : IRequestBuilderCredentialBridge
	{
		/// <summary>
		/// Cases are tested in order and the first matching type wins, so a type deriving from a
		/// listed one takes the earlier branch.
		/// </summary>
		public RequestBuilder SetAuthHeader(RequestBuilder builder, ICredential credential)
		{
			// Type patterns never match null, so a null credential reaches default, and the
			// message names it "null".
			switch (credential)
			{
				case EmailAndPasswordCredential emailAndPassword:
					return RequestBuilderEmailPasswordExtensions.SetAuthHeader(builder, emailAndPassword);
				case SessionToken session:
					return builder.SetAuthHeader(JSONWriter.ToJson(new SessionAuthModel(session.Session)));
				case RefreshToken refresh:
					return builder.SetAuthHeader(JSONWriter.ToJson(new RenewalAuthModel(refresh.Refresh)));
				case PsnCredential psn:
					return RequestBuilderPsnExtensions.SetAuthHeader(builder, psn);
				case XboxLiveCredential xbox:
					return RequestBuilderXboxLiveExtensions.SetAuthHeader(builder, xbox);
				case NintendoAccountCredential nintendo:
					return RequestBuilderNintendoAccountExtensions.SetAuthHeader(builder, nintendo);
				case AppleSignInCredential apple:
					return RequestBuilderAppleSignInExtensions.SetAuthHeader(builder, apple);
				case GoogleCredential google:
					return RequestBuilderGoogleExtensions.SetAuthHeader(builder, google);
				case StadiaCredential stadia:
					return RequestBuilderStadiaExtensions.SetAuthHeader(builder, stadia);
				default:
					// A failed header reports AuthMissing.
					return builder.SetError(InvalidInput.AuthMissing.GenerateErrorBody(
						"Unsupported credential type: " + (credential?.GetType().Name ?? "null")));
			}
		}

		public RequestBuilder SetBody(RequestBuilder builder, ICredential credential)
		{
			switch (credential)
			{
				case PsnCredential psn:
					return RequestBuilderPsnExtensions.SetBody(builder, psn);
				case XboxLiveCredential xbox:
					return RequestBuilderXboxLiveExtensions.SetBody(builder, xbox);
				case NintendoAccountCredential nintendo:
					return RequestBuilderNintendoAccountExtensions.SetBody(builder, nintendo);
				case AppleSignInCredential apple:
					return RequestBuilderAppleSignInExtensions.SetBody(builder, apple);
				case GoogleCredential google:
					return RequestBuilderGoogleExtensions.SetBody(builder, google);
				case StadiaCredential stadia:
					return RequestBuilderStadiaExtensions.SetBody(builder, stadia);
				// Email-and-password, session and refresh credentials have no body form and end up
				// here with InvalidType.
				default:
					return builder.SetError(InvalidInput.InvalidType.GenerateErrorBody(
						"Credential type cannot be sent as a body: " + (credential?.GetType().Name ?? "null")));
			}
		}
	}
}
