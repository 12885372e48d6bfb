using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Models;

/// <summary>
/// A mod tag as the backend sends it in game data.
/// </summary>
[Preserve]
public class InternalModTag
{
    [Preserve] public string id { get; set; }
    [Preserve] public string displayName { get; set; }
}
