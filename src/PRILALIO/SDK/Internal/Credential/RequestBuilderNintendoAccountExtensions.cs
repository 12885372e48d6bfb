/*
 * Adds Nintendo account credentials to a RequestBuilder, either as a JSON auth header or as a body
 * with a token entry. A null or empty token makes the builder look up the provider error, log it
 * at error level and store it on the builder instead.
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
	internal static class RequestBuilderNintendoAccountExtensions
	{
		internal static RequestBuilder SetAuthHeader(this RequestBuilder builder,
			NintendoAccountCredential credential)
		{
			// Logs only whether a token exists, as a true or false value, never the token itself,
			// and does so at info level before the check.
			builder._context.Log($"SetAuthHeader for NintendoAccount, has token {!string.IsNullOrEmpty(credential.Token)}",
				LogLevel.L0_Info);

			if (!string.IsNullOrEmpty(credential.Token))
			{
				_ = builder.SetAuthHeader(
					JSONWriter.ToJson(new NintendoAccountAuthModel(credential.Token)));
			}
			else
			{
				ThirdPartyErrorMatcher.Match(Provider.NintendoAccount, out string error);
				builder._context.Log(error, LogLevel.L3_Error);
				_ = builder.SetError(error);
			}

			return builder;
		}

		internal static RequestBuilder SetBody(this RequestBuilder builder, NintendoAccountCredential credential)
		{
			// The dictionary is created up front but passed to SetBody only when the token is
			// present; on the error path it is discarded unused.
			var body = new Dictionary<string, string>();

			if (!string.IsNullOrEmpty(credential.Token))
			{
				body.Add("token", credential.Token);
				_                              = builder.SetBody(body);
			}
			else
			{
				ThirdPartyErrorMatcher.Match(Provider.NintendoAccount, out string error);
				builder._context.Log(error, LogLevel.L3_Error);
				_ = builder.SetError(error);
			}

			return builder;
		}
	}
}
