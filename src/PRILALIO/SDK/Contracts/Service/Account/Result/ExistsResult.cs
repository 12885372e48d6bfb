/*
 * Result that adds one flag saying whether an account exists.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Account.Result
{
	[Preserve]
	public class ExistsResult : Contracts.Result
	{
		[Preserve]
		public bool AccountExists { get; set; }
	}
}
