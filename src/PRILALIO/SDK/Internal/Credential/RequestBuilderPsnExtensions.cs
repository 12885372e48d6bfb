/*
 * Adds a PSN auth code and issuer to a RequestBuilder, either as a JSON psn header or as a body. A
 * null or empty AuthCode makes the builder log and store the provider error.
 */
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.ThirdParty.Enums;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Credential
{
	internal static class RequestBuilderPsnExtensions
	{
		internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, PsnCredential credential)
		{
			if (!string.IsNullOrEmpty(credential.AuthCode))
				return builder.SetAuthHeader(JSONWriter.ToJson(new PsnAuthModel(credential.AuthCode, credential.IssuerId)));

			ThirdPartyErrorMatcher.Match(Provider.PSN, out string error);
			builder._context.Log(error, LogLevel.L3_Error);
			_ = builder.SetError(error);

			return builder;
		}


		internal static RequestBuilder SetBody(this RequestBuilder builder, PsnCredential credential)
		{
			// The body is the inner psn object (code, redirect_uri, issuer), not the psn wrapper
			// that the header uses.
			if (!string.IsNullOrEmpty(credential.AuthCode))
				return builder.SetBody(new PsnAuthModel(
					credential.AuthCode,
					credential.IssuerId).psn);

			ThirdPartyErrorMatcher.Match(Provider.PSN, out string error);
			builder._context.Log(error, LogLevel.L3_Error);
			_ = builder.SetError(error);

			return builder;
		}
	}
}
