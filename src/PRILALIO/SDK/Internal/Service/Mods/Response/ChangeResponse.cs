/*
 * Describes one changelog entry for a mod version. The released value stays a raw string and size
 * is an unsigned 64-bit count; neither is parsed here.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ChangeResponse
{
    [Preserve] public int modVersion { get; internal set; }
    [Preserve] public string released { get; internal set; }
    [Preserve] public string details { get; internal set; }
    [Preserve] public ulong size { get; internal set; }
    [Preserve] public string userModVersion { get; internal set; }
}
