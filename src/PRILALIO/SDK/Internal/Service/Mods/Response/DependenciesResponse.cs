/*
 * Response body wrapping an array of DependencyResponse entries. The array is null until it is
 * set.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class DependenciesResponse : HTTPBodyBase
{
    [Preserve] public DependencyResponse[] mods { get; internal set; }
}
