/*
 * Credential carrying an Apple identity token; the parameterless constructor leaves the token
 * null.
 */
namespace PRILALIO.SDK.Contracts.Credential
{
	public class AppleSignInCredential : ICredential
	{
        public string Id_Token {get; set;}

		public AppleSignInCredential()
		{
		}

		public AppleSignInCredential(string id_token) {
            Id_Token = id_token;
        }
	}
}
