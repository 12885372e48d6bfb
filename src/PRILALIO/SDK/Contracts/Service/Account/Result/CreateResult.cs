/*
 * Login result subtype with no fields of its own; its copy constructor takes every value from an
 * existing LoginResult.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
	[Preserve]
	public class CreateResult : LoginResult
	{
		[PRILALIO.SDK.Contracts.Attributes.Preserve]
		public CreateResult() : base()
		{
		}

		[Preserve]
		public CreateResult(LoginResult login) : base(login)
		{
		}
	}
}
