/*
 * Response body for a newly published version, with a mod id and an integer version. A separate
 * userNamedVersion string sits beside the integer version, along with a state string.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class PublishNewModVersionResponse : HTTPBodyBase
{
    [Preserve] public int modId { get; internal set; }
    [Preserve] public int version { get; internal set; }
    [Preserve] public string userNamedVersion { get; internal set; }
    [Preserve] public string state { get; internal set; }
}
