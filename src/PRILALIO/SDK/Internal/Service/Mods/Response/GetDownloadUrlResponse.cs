/*
 * Response body giving prepend and append strings and a ttl. The ttl is kept as text rather than
 * as a number or time span.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class GetDownloadUrlResponse : HTTPBodyBase
{
    [Preserve] public string prepend { get; internal set; }
    [Preserve] public string append { get; internal set; }
    [Preserve] public string ttl { get; internal set; }
}
