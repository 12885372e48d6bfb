/*
 * Response body for a created playset, giving its numeric id, name and game. RenamePlaysetResponse
 * carries the same three fields.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class CreatePlaysetResponse : HTTPBodyBase
{
    [Preserve] public int id { get; internal set; }
    [Preserve] public string name { get; internal set; }
    [Preserve] public string game { get; internal set; }
}
