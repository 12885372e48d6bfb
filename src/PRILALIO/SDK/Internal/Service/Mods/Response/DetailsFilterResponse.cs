/*
 * Response body whose only content is one ModDetailsResponse, reached through modDetail.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class DetailsFilterResponse : HTTPBodyBase
{
    [Preserve] public ModDetailsResponse modDetail { get; internal set; }
}
