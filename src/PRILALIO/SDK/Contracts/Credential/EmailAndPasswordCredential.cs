/*
 * Credential carrying an email and a password, both passed to its only constructor and stored
 * unchanged.
 */
namespace PRILALIO.SDK.Contracts.Credential
{
	public class EmailAndPasswordCredential : ICredential
	{
		public EmailAndPasswordCredential(string email, string password)
		{
			Email = email;
			Password = password;
		}

		public string Email { get; set;}
		public string Password { get; set; }
	}
}
