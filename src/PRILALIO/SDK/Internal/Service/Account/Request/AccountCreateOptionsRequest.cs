/*
 * Sign-up options: email template, landing URL, referring account, and a marketing flag defaulting
 * to false.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Request;

[Preserve]
internal class AccountCreateOptionsRequest
{
	[Preserve]
	public string emailTemplate;

	[Preserve]
	public string landingUrl;

	[Preserve]
	public string refererAccount;

	[Preserve]
	public bool marketingPermission;
}
