/*
 * Wraps a renewal token as renewal.token, a nested object with one string field.
 */
namespace PRILALIO.SDK.Internal.Credential.Models
{
	internal class RenewalAuthModel
	{
		public RenewalTokenModel renewal;

		public RenewalAuthModel(string token) { renewal = new RenewalTokenModel {token = token}; }
	}

	internal class RenewalTokenModel { public string token; }
}
