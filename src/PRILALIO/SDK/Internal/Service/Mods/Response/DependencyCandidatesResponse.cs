/*
 * Response body wrapping an array of SimplifiedDependencyResponse entries, which stays null until
 * the property is assigned.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class DependencyCandidatesResponse : HTTPBodyBase
{
    [Preserve] public SimplifiedDependencyResponse[] mods { get; internal set; }
}
