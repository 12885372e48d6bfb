using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

/// <summary>
/// The third-party profiles (platform, display name, id) linked to the asked user ids.
/// </summary>
[Preserve]
internal class ThirdPartyProfilesResponse : HTTPBodyBase
{
    [Preserve] public ThirdPartyLinksResponse[] profiles { get; internal set; }
}
