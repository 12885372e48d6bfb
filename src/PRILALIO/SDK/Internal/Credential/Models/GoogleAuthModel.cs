/*
 * Wraps a Google identity token as google.id_token for serialization.
 */
namespace PRILALIO.SDK.Internal.Credential.Models
{
	internal class GoogleAuthModel
	{
		public IdTokenModel google;

		public GoogleAuthModel(string id_token) { google = new IdTokenModel {id_token = id_token}; }
	}
}
