/*
 * Credential carrying a Stadia ID token; its setter is private, so only the constructor sets it.
 */
namespace PRILALIO.SDK.Contracts.Credential
{
	public class StadiaCredential : ICredential
	{
		public string IdToken { get; private set; }

		public StadiaCredential()
		{
		}

		public StadiaCredential(string idToken)
		{
			IdToken = idToken;
		}
	}
}
