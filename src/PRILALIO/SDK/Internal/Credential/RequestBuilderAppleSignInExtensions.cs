/*
 * Adds Apple sign-in credentials to a RequestBuilder, either as a JSON auth header or as a body
 * keyed id_token. Both paths share one guard: a null or empty token makes the builder look up the
 * provider error message, log it at error level and store it on the builder.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Credential
{
	internal static class RequestBuilderAppleSignInExtensions
	{
		internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, AppleSignInCredential credential)
		{
			if (!string.IsNullOrEmpty(credential.Id_Token))
			{
				// The header value is the JSON of {apple:{id_token}}, whereas SetBody sends the
				// token as a flat id_token entry.
				_ = builder.SetAuthHeader(JSONWriter.ToJson(new AppleSignInAuthModel(credential.Id_Token)));
			}
			else
			{
				ThirdPartyErrorMatcher.Match(Provider.AppleSignIn, out string error);
				builder._context.Log(error, LogLevel.L3_Error);
				_ = builder.SetError(error);
			}

			return builder;
		}

		internal static RequestBuilder SetBody(this RequestBuilder builder, AppleSignInCredential credential)
		{
			if (!string.IsNullOrEmpty(credential.Id_Token))
			{
				_ = builder.SetBody(new Dictionary<string, string>
				{
					{ "id_token", credential.Id_Token }
				});
			}
			else
			{
				ThirdPartyErrorMatcher.Match(Provider.AppleSignIn, out string error);
				builder._context.Log(error, LogLevel.L3_Error);
				_ = builder.SetError(error);
			}

			return builder;
		}
	}
}
