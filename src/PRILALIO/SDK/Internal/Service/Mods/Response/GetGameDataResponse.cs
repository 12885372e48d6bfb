/*
 * Wraps one GameDataResponse under game. Unlike its sibling wrappers, it has no HTTPBodyBase base.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class GetGameDataResponse
{
    [Preserve] public GameDataResponse game { get; internal set; }
}
