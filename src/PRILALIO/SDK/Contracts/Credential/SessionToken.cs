/*
 * Credential wrapping a session token string, which is null when built without arguments.
 */
namespace PRILALIO.SDK.Contracts.Credential
{
	public class SessionToken : ICredential
	{
		public SessionToken()
		{
		}

		public SessionToken(string sessionToken)
		{
			Session = sessionToken;
		}

		public string Session { get; set; }
	}
}
