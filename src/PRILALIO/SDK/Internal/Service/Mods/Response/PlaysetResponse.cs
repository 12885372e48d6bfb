/*
 * One activation set a mod is installed in, as used by ModDetailsResponse. The installed and
 * preferredVersion values are kept as strings.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class PlaysetResponse
{
    [Preserve] public int id { get; internal set; }
    [Preserve] public string installed { get; internal set; }
    [Preserve] public string preferredVersion { get; internal set; }
    [Preserve] public bool enabled { get; internal set; }
}
