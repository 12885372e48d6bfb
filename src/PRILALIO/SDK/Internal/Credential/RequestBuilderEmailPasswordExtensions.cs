/*
 * Builds a hawk auth header from the email and a SHA-256 hex digest of the password followed by a
 * fixed suffix.
 */
using System.Security.Cryptography;
using System.Text;
using PRILALIO.SDK.Contracts.Credential;
using PRILALIO.SDK.Contracts.StandardConstantValues;
using PRILALIO.SDK.Internal.Credential.Models;
using PRILALIO.SDK.Internal.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Credential
{
	internal static class RequestBuilderEmailPasswordExtensions
	{
		internal static RequestBuilder SetAuthHeader(this RequestBuilder builder, EmailAndPasswordCredential credential)
		{
			using (var sha256 = SHA256.Create())
			{
				var value = Encoding.UTF8.GetBytes(
					$"{credential.Password}<SALT_KEY>");

				var values = sha256.ComputeHash(value);

				var sha256Builder = new StringBuilder();

				// Each of the 32 digest bytes becomes two lowercase hex digits, so 0x0A gives "0a"
				// and the hash is always 64 characters long.
				foreach (var byte2 in values)
					_ = sha256Builder.Append(byte2.ToString("x2", Defaults.Culture));

				_ = builder.SetAuthHeader(JSONWriter.ToJson(new HawkAuthModel(credential.Email, sha256Builder.ToString())));
			}

			return builder;
		}
	}
}
