/*
 * Credential pairing a PSN auth code with an integer issuer id; the parameterless constructor
 * leaves them null and 0.
 */
namespace PRILALIO.SDK.Contracts.Credential
{
	public class PsnCredential : ICredential
	{
		public string AuthCode { get; set; }

		public int IssuerId { get; set; }

		public PsnCredential()
		{
		}

		public PsnCredential(string authCode, int issuerId)
		{
			AuthCode = authCode;
			IssuerId = issuerId;
		}
	}
}
