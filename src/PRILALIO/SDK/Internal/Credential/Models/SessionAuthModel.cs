/*
 * Wraps a session token as session.token, a nested object with one string field.
 */
namespace PRILALIO.SDK.Internal.Credential.Models
{
	internal class SessionAuthModel
	{
		public SessionTokenModel session;

		public SessionAuthModel(string token) { session = new SessionTokenModel {token = token}; }
	}

	internal class SessionTokenModel { public string token; }
}
