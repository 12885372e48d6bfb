/*
 * Response body giving an integer mod version and a state string, with no mod id included.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class PublishUpdateResponse : HTTPBodyBase
{
    [Preserve] public int modVersion { get; internal set; }
    [Preserve] public string state { get; internal set; }
}
