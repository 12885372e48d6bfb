/*
 * Wraps a Stadia identity token as stadia.id_token for serialization.
 */
namespace PRILALIO.SDK.Internal.Credential.Models
{
	internal class StadiaAuthModel
	{
		public IdTokenModel stadia;

		public StadiaAuthModel(string id_token) { stadia = new IdTokenModel {id_token = id_token}; }
	}
}
