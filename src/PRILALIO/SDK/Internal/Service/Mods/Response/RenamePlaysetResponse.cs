/*
 * Response body with the renamed playset's id, name and game, the same shape as
 * CreatePlaysetResponse.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class RenamePlaysetResponse : HTTPBodyBase
{
    [Preserve] public int id { get; internal set; }
    [Preserve] public string name { get; internal set; }
    [Preserve] public string game { get; internal set; }
}
