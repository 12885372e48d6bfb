namespace PRILALIO.SDK.Contracts.Credential
{
	public class XboxLiveCredential : ICredential
	{
		public string Token { get; set; }//token is called dtoken by microsoft Backend
		public string Signature { get; set; }//signature is called mtoken by microsoft Backend

		/// <summary>
		/// Leaves Token and Signature null until they are set.
		/// </summary>
		public XboxLiveCredential()
		{
		}

		public XboxLiveCredential(string token, string signature)
		{
			Token = token;
			Signature = signature;
		}
	}
}
