/*
 * Details reply body: the HTTPBodyBase members plus account and personal-details blocks, which
 * stay null unless filled.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Account.Response;

[Preserve]
internal class GetDetailsResponse : HTTPBodyBase
{
	[Preserve]
	public AccountResponse account { get; set; }

	[Preserve]
	public AccountDetailsResponse accountDetails { get; set; }
}
