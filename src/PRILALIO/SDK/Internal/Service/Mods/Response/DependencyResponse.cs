/*
 * One mod in a dependency list, with an integer mod id, an activation order, an unsigned size and
 * an install flag. Its state stays a free-form string.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class DependencyResponse
{
    [Preserve] public int modId { get; internal set; }
    [Preserve] public string displayName { get; internal set; }
    [Preserve] public int activationOrder { get; internal set; }
    [Preserve] public ulong size { get; internal set; }
    [Preserve] public bool installed { get; internal set; }
    [Preserve] public string state { get; internal set; }
}
