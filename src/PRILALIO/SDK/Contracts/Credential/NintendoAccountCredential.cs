/*
 * Credential carrying a Nintendo account token, which is null when built without arguments.
 */
namespace PRILALIO.SDK.Contracts.Credential
{
	public class NintendoAccountCredential : ICredential
	{
		public string Token { set; get; }

		public NintendoAccountCredential()
		{
		}

		public NintendoAccountCredential(string token)
		{
			Token = token;
		}
	}
}
