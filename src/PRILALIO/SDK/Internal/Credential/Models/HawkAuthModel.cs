/*
 * Email and password-hash pair nested under hawk; the hash field carries a DataMember name for
 * serialization.
 */
using System.Runtime.Serialization;

namespace PRILALIO.SDK.Internal.Credential.Models
{
	internal class HawkAuthModel
	{
		public HawkDataModal hawk;

		public HawkAuthModel(string email, string hash)
		{
			hawk       = new HawkDataModal();
			hawk.email = email;
			hawk.hash  = hash;
		}
	}

	public class HawkDataModal
	{
		public string email;

		[DataMember(Name = "sha256(password+salt)")]
		public string hash;
	}
}
