/*
 * Response body wrapping the playsets as an array of ListPlaysetResponse entries under sets.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ListAllPlaysetsResponse : HTTPBodyBase
{
    [Preserve] public ListPlaysetResponse[] sets { get; internal set; }
}
