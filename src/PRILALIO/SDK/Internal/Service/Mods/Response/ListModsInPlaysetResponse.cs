/*
 * Response body returning mods in a playset as a ModInPlaysetResponse array, with limit, page and
 * count as integers beside it.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ListModsInPlaysetResponse : HTTPBodyBase
{
    [Preserve] public ModInPlaysetResponse[] mods { get; internal set; }
    [Preserve] public int limit { get; internal set; }
    [Preserve] public int page { get; internal set; }
    [Preserve] public int count { get; internal set; }
}
