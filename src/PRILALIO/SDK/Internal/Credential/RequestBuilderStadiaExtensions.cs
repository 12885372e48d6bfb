/*
 * Adds Stadia credentials to a RequestBuilder, either as a JSON auth header or as a body keyed
 * id_token. A null or empty IdToken makes the builder look up the provider error, log it at error
 * level and store it on the builder.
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
	internal static class RequestBuilderStadiaExtensions
	{
		internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, StadiaCredential credential)
		{
			if (!string.IsNullOrEmpty(credential.IdToken))
			{
				// The header carries the JSON of {stadia:{id_token}}, while SetBody sends only the
				// flat id_token entry.
				_ = builder.SetAuthHeader(JSONWriter.ToJson(new StadiaAuthModel(credential.IdToken)));
			}
			else
			{
				ThirdPartyErrorMatcher.Match(Provider.Stadia, out string error);
				builder._context.Log(error, LogLevel.L3_Error);
				_ = builder.SetError(error);
			}

			return builder;
		}

		internal static RequestBuilder SetBody(this RequestBuilder builder, StadiaCredential credential)
		{
			// Uses the same guard as SetAuthHeader, so the header and body paths reject the same
			// inputs.
			if (!string.IsNullOrEmpty(credential.IdToken))
			{
				_ = builder.SetBody(new Dictionary<string, string>
				{
					{"id_token", credential.IdToken}
				});
			}
			else
			{
				ThirdPartyErrorMatcher.Match(Provider.Stadia, out string error);
				builder._context.Log(error, LogLevel.L3_Error);
				_ = builder.SetError(error);
			}

			return builder;
		}
	}
}
