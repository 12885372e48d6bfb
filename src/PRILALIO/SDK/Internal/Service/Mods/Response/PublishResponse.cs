/*
 * Response body giving the published mod's integer id and a state string, which is not mapped to
 * an enum here.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class PublishResponse : HTTPBodyBase
{
    [Preserve] public int modId { get; internal set; }
    [Preserve] public string state { get; internal set; }
}
