/*
 * Wraps a Nintendo account token as nintendo.token, the shape that is serialized into the auth
 * header.
 */
namespace PRILALIO.SDK.Internal.Credential.Models
{
	internal class NintendoAccountAuthModel
	{
		public NintendoAccountTokenModel nintendo;

		public NintendoAccountAuthModel(string token) { nintendo = new NintendoAccountTokenModel {token = token}; }
	}

	internal class NintendoAccountTokenModel { public string token; }
}
