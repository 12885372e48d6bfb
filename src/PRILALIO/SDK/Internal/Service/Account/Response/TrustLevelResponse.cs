/*
 * Wraps the trust level's name inside a login session.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Response;

[Preserve]
internal class TrustLevelResponse
{
	[Preserve]
	public string name { get; set; }
}
