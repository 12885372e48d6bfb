/*
 * Login reply body: the HTTPBodyBase members plus the session block with its ids and tokens.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Account.Response;

[Preserve]
internal class AccountLoginResponse : HTTPBodyBase
{
	[Preserve]
	public SessionResponse session { get; set; }
}
