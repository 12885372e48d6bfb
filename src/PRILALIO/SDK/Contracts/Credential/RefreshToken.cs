/*
 * Credential wrapping a refresh token string, which is null when built without arguments.
 */
namespace PRILALIO.SDK.Contracts.Credential
{
	public class RefreshToken : ICredential
	{
		public RefreshToken()
		{
		}

		public RefreshToken(string refreshToken)
		{
			Refresh = refreshToken;
		}

		public string Refresh {get; set;}
	}
}
