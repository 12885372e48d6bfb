/*
 * Response body for a mod search, holding the matching SearchModResponse entries and an integer
 * totalCount that is a separate field from the array length.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class SearchResponse : HTTPBodyBase
{
    [Preserve] public SearchModResponse[] mods { get; internal set; }
    [Preserve] public int totalCount { get; internal set; }
}
