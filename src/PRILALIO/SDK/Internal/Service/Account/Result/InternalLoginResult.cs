/*
 * Login outcome extending Result with session data. Unlike SessionResponse, the trust level is
 * typed as TrustLevel and the timestamp as a nullable DateTime.
 */
using System;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Internal.Service.Account.Result;

[Preserve]
internal class InternalLoginResult : Contracts.Result
{
	[Preserve]
	public string UserId { get; set; }

	[Preserve]
	public TrustLevel TrustLevel { get; set; }

	[Preserve]
	public string Namespace { get; set; }

	[Preserve]
	public string Token { get; set; }

	/// <summary>
	/// Nullable, so the value stays null unless a time is set.
	/// </summary>
	[Preserve]
	public DateTime? Timestamp { get; set; }

	[Preserve]
	public string RefreshToken { get; set; }
}
