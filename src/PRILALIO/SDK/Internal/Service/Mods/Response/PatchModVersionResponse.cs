/*
 * Response body holding a mod id and an integer version number, both defaulting to 0 when unset.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class PatchModVersionResponse : HTTPBodyBase
{
    [Preserve] public int modId { get; internal set; }
    [Preserve] public int version { get; internal set; }
}
