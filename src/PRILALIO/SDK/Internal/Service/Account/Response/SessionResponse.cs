/*
 * Session block of a login reply. Its timestamp and trust level arrive as text, whereas
 * InternalLoginResult types them.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Account.Response;

[Preserve]
internal class SessionResponse
{
	[Preserve]
	public string userid { get; set; }

	/// <summary>
	/// The @ lets the C# keyword serve as the member name.
	/// </summary>
	[Preserve]
	public string @namespace { get; set; }

	[Preserve]
	public string token { get; set; }

	[Preserve]
	public string timestamp { get; set; }

	[Preserve]
	public TrustLevelResponse trustLevel { get; set; }

	[Preserve]
	public string refresh_token { get; set; }
}
