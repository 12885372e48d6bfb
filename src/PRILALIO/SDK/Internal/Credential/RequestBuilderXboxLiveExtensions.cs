/*
 * Adds Xbox Live XSTS credentials to a RequestBuilder as headers or as a body. Both the token and
 * the signature must be non-empty; if either is missing, the provider error is logged at error
 * level and stored on the builder.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Credential
{
	internal static class RequestBuilderXboxLiveExtensions
	{
		internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, XboxLiveCredential credential)
		{
			if (!string.IsNullOrEmpty(credential.Token) && !string.IsNullOrEmpty(credential.Signature))
			{
				// The raw token goes into the auth header without a JSON wrapper, unlike the other
				// providers, and the signature travels in a separate Signature header.
				_ = builder.SetAuthHeader(credential.Token);
				_ = builder.AddHeader("Signature", credential.Signature);
			}
			else
			{
				ThirdPartyErrorMatcher.Match(Provider.XboxLive, out string error);
				builder._context.Log(error, LogLevel.L3_Error);
				_ = builder.SetError(error);
			}

			return builder;
		}

		internal static RequestBuilder SetBody(this RequestBuilder builder, XboxLiveCredential credential)
		{
			if (!string.IsNullOrEmpty(credential.Token) && !string.IsNullOrEmpty(credential.Signature))
			{
				// The body pairs the two values under the keys xsts_token and xsts_signature.
				_ = builder
					.SetBody(new Dictionary<string, string>
				{
					{ "xsts_token",     credential.Token},
					{ "xsts_signature", credential.Signature}
				});
			}
			else
			{
				ThirdPartyErrorMatcher.Match(Provider.XboxLive, out string error);
				builder._context.Log(error, LogLevel.L3_Error);
				_ = builder.SetError(error);
			}

			return builder;
		}
	}
}
