/*
 * Password reset body: the target email and the template name.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Request;

[Preserve]
internal class PasswordResetRequest
{
	[Preserve]
	public string email;

	[Preserve]
	public string emailTemplate;
}
