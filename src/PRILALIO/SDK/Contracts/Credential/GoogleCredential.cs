/*
 * Credential carrying a Google ID token, which is null when built without arguments.
 */
namespace PRILALIO.SDK.Contracts.Credential
{
	public class GoogleCredential : ICredential
	{
		public string IdToken { get; set; }

		public GoogleCredential()
		{
		}

		public GoogleCredential(string idToken)
		{
			IdToken = idToken;
		}
	}
}
