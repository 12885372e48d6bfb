/*
 * Response body carrying a single integer rating, which is 0 when the value was never set.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class RatingResponse : HTTPBodyBase
{
    [Preserve] public int rating { get; internal set; }
}
