/*
 * Holds two PSN payload shapes: v1 nests the code under psn, and v2 nests authorization_code under
 * psnv2. Both add the same fixed redirect URI and store the issuer as text.
 */
namespace PRILALIO.SDK.Internal.Credential.Models
{
	internal class PsnAuthModel
	{
		public PsnDataModel psn;

		public PsnAuthModel(string code, int issuer) { psn = new PsnDataModel {code = code, redirect_uri = "orbis://games", issuer = issuer.ToString()}; }
	}

	internal class PsnAuthV2Model
	{
		public Psnv2DataModel psnv2;

		public PsnAuthV2Model(string code, int issuer)
		{
			psnv2 = new Psnv2DataModel
			{
				authorization_code = code, redirect_uri = "orbis://games", issuer = issuer.ToString()
			};
		}
	}

	public class PsnDataModel
	{
		public string code;
		public string redirect_uri;
		public string issuer;
	}

	internal class Psnv2DataModel
	{
		public string authorization_code;
		public string redirect_uri;
		public string issuer;
	}
}
